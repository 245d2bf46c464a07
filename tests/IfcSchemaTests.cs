/*
 * Reads IFC2x2 and IFC4 sample files from the data folder through IfcImport. The tests check
 * element types, attributes, display colours and each entity's solid bounds. The last test instead
 * parses a file with StepFile and feeds the entities to Ifc2X4Converter directly, so it sees the
 * converter's element count as well as the entities it adds. Attribute requires exactly one
 * attribute with the name. Bounds measures the entity's BrepSolid under its own transform.
 * AssertBox compares the six box coordinates rounded to 6 decimals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using StruMIS.BIMReview.Interop.IFC;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Applications.StruWalker.Controls.IFC;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Utility;
using Xunit;

namespace StruWalker.Tests
{
    /// <summary>
    /// IFC2x2 and IFC4 files through IfcImport, and what the IFC4 schema classes keep of IFC2x3.
    /// </summary>
    public class IfcSchemaTests
    {
        static string Data(string name)
        {
            return Path.Combine("data", name);
        }

        static ImportResult Import(string name)
        {
            IfcImport import = new IfcImport(Data(name), false);
            // The read is passed as a lambda rather than a method group; either way Program.Run
            // performs it and returns the result.
            return Program.Run(import, () => import.AsynchronousRead());
        }

        static object Attribute(Entity entity, string name)
        {
            // Single throws if the entity has no attribute with this name or more than one.
            return entity.Attributes.Single(x => x.Key.Name == name).Value;
        }

        static Box Bounds(Entity entity)
        {
            // The cast requires the body's source solid to be a BrepSolid; any other solid type
            // throws InvalidCastException.
            return ((BrepSolid)entity.Body.SourceSolid).GetBoundingBox(entity.EntityTransform);
        }

        static void AssertBox(Box box, double x0, double y0, double z0, double x1, double y1, double z1)
        {
            // Rounding to 6 decimals absorbs floating-point noise from the transforms. The order
            // is min X, Y, Z, then max X, Y, Z.
            Assert.Equal(new[] { x0, y0, z0, x1, y1, z1 }, new[] { box.MinPoint.X, box.MinPoint.Y, box.MinPoint.Z, box.MaxPoint.X, box.MaxPoint.Y, box.MaxPoint.Z }.Select(x => Math.Round(x, 6)));
        }

        [Fact]
        public void Ifc2x2_BeamPlateAndSurfaceModel()
        {
            ImportResult result = Import("beam_ifc2x2.ifc");

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal(new[] { "IfcBeam", "IfcPlate", "IfcMember" }, model.Entities.Select(x => Attribute(x, "ElementType")).ToArray());
            Entity beam = model.Entities[0], plate = model.Entities[1], member = model.Entities[2];
            Assert.Equal("1kTvXnbbzCWw8lcMd1dR4o", Attribute(beam, "GlobalId"));
            Assert.Equal("Main beam", Attribute(beam, "Description"));
            Assert.Equal("B-1", Attribute(beam, "Tag"));
            Assert.Equal("S355", Attribute(beam, "Grade"));
            // The explicit conversion makes the expected value a Length, so the attribute must
            // hold a Length of 3000 rather than a double.
            Assert.Equal((Length)3000.0, Attribute(beam, "Span"));
            Assert.Equal(true, Attribute(beam, "LoadBearing"));
            Assert.Equal("S355", Attribute(plate, "Grade"));
            // The colour comes through an IfcSurfaceStyleRendering, the shading subtype exporters write.
            Assert.Equal(Color.Red.ToArgb(), beam.DisplayColor.ToArgb());

            AssertBox(Bounds(beam), 900, -95, 0, 1100, 95, 3000);
            // The plate's outline closes with a half circle trimmed by parameters in radians.
            AssertBox(Bounds(plate), -50, 0, 0, 50, 50, 10);
            // The stored value ends with a full stop, and it must match exactly.
            Assert.Equal("IfcShellBasedSurfaceModel.", Attribute(member, "RepresentationType"));
            AssertBox(Bounds(member), 0, 0, 500, 10, 10, 510);
            // The top face, given turned inwards, is turned out with the others.
            Vector3 centre = new Vector3(5, 5, 505);
            foreach (Face face in ((BrepSolid)member.Body.SourceSolid).FaceList)
            {
                Vector3 onFace = face.LoopList[0].CoedgeList[0].StartVertex.Position;
                // Each face's plane normal, combined by the Vector3 % operator with the offset
                // from the centre to a vertex of the face's first loop, must give a positive
                // value.
                Assert.True(((Plane)face.Surface).Normal % (onFace - centre) > 0);
            }
        }

        [Fact]
        public void Ifc4_BeamInMetresColouredStraightBySurfaceStyle_AndBoltWithItsAttributes()
        {
            ImportResult result = Import("beam_ifc4.ifc");

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal(new[] { "IfcBeam", "IfcMechanicalFastener" }, model.Entities.Select(x => Attribute(x, "ElementType")).ToArray());
            Entity beam = model.Entities[0], bolt = model.Entities[1];
            Assert.Equal("IPE300", Attribute(beam, "ProfileDefName"));
            Assert.Equal("IPE300", Attribute(beam, "Reference"));
            Assert.Equal((Length)6000.0, Attribute(beam, "Span"));
            // Slope is read as a double and compared to 9 decimal places.
            Assert.Equal(5.0, (double)Attribute(beam, "Slope"), 9);
            // IFC4's styled item names the IfcSurfaceStyle without an IfcPresentationStyleAssignment.
            Assert.Equal(Color.Blue.ToArgb(), beam.DisplayColor.ToArgb());
            // The file's lengths are in metres, yet the box is in millimetres, from 0 to 6000
            // along the beam.
            AssertBox(Bounds(beam), 0, -75, 2850, 6000, 75, 3150);

            // The bolt's own attributes, after the IfcFastener slot its PredefinedType takes over.
            Assert.Equal((Length)20.0, Attribute(bolt, "NominalDiameter"));
            Assert.Equal((Length)60.0, Attribute(bolt, "NominalLength"));
            Assert.Equal("BOLT", Attribute(bolt, "PredefinedType"));
            AssertBox(Bounds(bolt), 0, -10, 2990, 60, 10, 3010);
        }

        [Fact]
        public void Ifc4_MechanicalFastenerStaysAFastener_SoExcludedBoltsAreLeftOut()
        {
            // StepFile parses the whole file into entities without going through IfcImport.
            List<StepEntity> entities = new StepFile(Data("beam_ifc4.ifc")).ReadEntities();
            StruWalkerModel model = new StruWalkerModel(StruWalkerModel.ModelSource.Physical);
            int elementCount = 0;

            new Ifc2X4Converter(model, true, false).ConvertIfcList(entities, ref elementCount);

            // The count reaches 2 while only the beam is added to the model, so the fastener is
            // counted but, with these constructor flags, not converted.
            Assert.Equal(2, elementCount);
            Assert.Equal("IfcBeam", Attribute(Assert.Single(model.Entities), "ElementType"));
        }
    }
}
