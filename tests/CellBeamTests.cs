using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Applications.StruWalker.Controls.Cell_Beam;
using TALLENEX.DSTV;
using TALLENEX.Shared.Geometry;
using TALLENEX.StruCam;
using Xunit;

namespace StruWalker.Tests
{
    public class CellBeamTests
    {
        /// <summary>
        /// A model with the definitions the importers make for CAM files, part IDs and main parts.
        /// </summary>
        static StruWalkerModel NewModel(StruWalkerDocument document)
        {
            StruWalkerModel model = new StruWalkerModel(StruWalkerModel.ModelSource.SDSTwo);
            model.AddAttributeDefinition("CamFile", typeof(string));
            model.AddAttributeDefinition("ID", typeof(int));
            model.AddAttributeDefinition("Main", typeof(bool));
            document.Models.Add(model);
            return model;
        }

        /// <summary>
        /// A part whose CAM file is attached as the importers attach it: the body's "CamFile" and the model's CAM files.
        /// </summary>
        static Entity AddPart(StruWalkerModel model, string camFile, Body.BodyType type, int id, Matrix4 transform)
        {
            Body body = new Body(model, null, false, type);
            body.SetAttribute("CamFile", camFile);
            model.CamFileContainer.AddCamFile(Path.GetFullPath("data"), camFile);
            Entity entity = new Entity(model, body, transform);
            entity.SetAttribute("ID", id);
            model.AddEntity(entity);
            return entity;
        }

        static float Value(Entity entity, string key)
        {
            float value;
            Assert.True(entity.GetAttribute(key, out value), key);
            return value;
        }

        /// <summary>
        /// The SDS2 set of the import tests with the cellular beam's NC1 as its part's CAM file, read as the start reads
        /// it, then run through CellBeam as --cell-beams runs it.
        /// </summary>
        [Fact]
        public void Sds2SetWithACellularBeamThroughTheStart()
        {
            string folder = Path.Combine(Path.GetTempPath(), "StruWalkerCellBeamSet");
            Directory.CreateDirectory(Path.Combine(folder, "CNC"));
            foreach (string file in new[] { "Job_SDS2DataTransfer.xml", "m.ifc" })
            {
                File.Copy(Path.Combine("data", "sds2", file), Path.Combine(folder, file), true);
            }
            File.Copy(Path.Combine("data", "cellbeam.nc1"), Path.Combine(folder, "CNC", "p1.nc1"), true);
            SDS2Import import = new SDS2Import(false);
            ImportResult result = Program.Run(import, () => import.AsynchronousReadFiles(Path.Combine(folder, "Job_SDS2DataTransfer.xml")));
            StruWalkerModel model = result.Document.Models.Single();
            Entity beam = model.Entities.Single();

            Program.RunCellBeams(result.Document);

            Assert.Equal(300, Value(beam, "Dalrezo Cell Diameter"));
            Assert.Equal(600, Value(beam, "Dalrezo Cell Pitch"));
            Assert.Equal(600, Value(beam, "Dalrezo Distance to First Cell"));
            Assert.Equal(0, Value(beam, "Dalrezo Cell Offset"));
            Assert.Equal(600, Value(beam, "Dalrezo Height"));
            Assert.Equal(300, Value(beam, "Dalrezo Top Tee Height"));
            Assert.Equal(300, Value(beam, "Dalrezo Bottom Tee Height"));
            Dictionary<int, InfillType> infills;
            Assert.True(beam.GetAttribute("Dalrezo Infills", out infills));
            Assert.Empty(infills);
            bool valid;
            Assert.True(beam.GetAttribute("Dalrezo Beam Valid", out valid) && valid);
            Assert.NotEqual(Path.Combine(folder, "CNC"), Path.GetDirectoryName(beam.GetCamFileName()));
        }

        [Fact]
        public void CellBeamWithAnInfill()
        {
            StruWalkerDocument document = new StruWalkerDocument();
            StruWalkerModel model = NewModel(document);
            // The infill disc's DSTV x runs along the beam and its y up the web; its corner sits at 1050 along the
            // beam, 150 above the bottom (the beam's local origin is at mid height).
            Entity infill = AddPart(model, "infill.nc1", Body.BodyType.Plate, 2,
                Matrix4.ComposeMatrix(Matrix3.AxesRotation(Vector3.ZAxis, Vector3.YAxis, -Vector3.XAxis), Vector3.One, new Vector3(0, -150, 1050)));
            Entity beam = AddPart(model, "cellbeam.nc1", Body.BodyType.Member, 1, Matrix4.Identity);
            beam.SetAttribute("Main", true);
            Assembly assembly = new Assembly(model);
            assembly.AddEntity(infill);
            assembly.AddEntity(beam);
            model.AddAssembly(assembly);

            Program.RunCellBeams(document);

            Dictionary<int, InfillType> infills;
            Assert.True(beam.GetAttribute("Dalrezo Infills", out infills));
            Assert.Equal(new[] { new KeyValuePair<int, InfillType>(2, InfillType.Full) }, infills);
            List<int> longCells;
            Assert.True(beam.GetAttribute("Dalrezo LongCells", out longCells));
            Assert.Empty(longCells);
            bool valid;
            Assert.True(beam.GetAttribute("Dalrezo Beam Valid", out valid) && valid);

            // The NC1 written back replaces the beam's CAM file: the half cells cut by both ends are closed straight, the
            // infill's hole is drilled through the web, the rest is kept.
            string written = beam.GetCamFileName();
            Assert.NotEqual(Path.GetFullPath("data"), Path.GetDirectoryName(written));
            DstvData data = written.GetDstvData();
            Assert.Equal("DALREZO600-0-0-0-300-0-0-0", data.Header.ProfileName);
            Assert.Equal(24, data.Header.Lines.Count);
            Assert.All(data.ExternalContours.Single().ContourPoints.Where(p => p.X == 0 || p.X == 3000), p => Assert.Equal(0, p.Radius));
            Assert.Equal(9, data.ExternalContours.Single().ContourPoints.Count);
            Assert.Equal(new[] { 600.0, 1800, 2400 }, data.InternalContours.Select(c => c.ContourPoints[0].X + 150));
            Assert.Equal("  v    100.00u   500.00   0.00  10r B1", data.Blocks.Single(b => b.Name == "SI").Lines.Single());
            Assert.Equal("  v   1200.00    300.00     22.00", data.Blocks.Single(b => b.Name == "BO").Lines.Single());
        }

        [Fact]
        public void LongCellProfileNotNumericUnreadableFileAndFarEndWithoutNotch()
        {
            StruWalkerDocument document = new StruWalkerDocument();
            StruWalkerModel model = NewModel(document);
            Entity longCell = AddPart(model, "cellbeam_long.nc1", Body.BodyType.Member, 1, Matrix4.Identity);
            Entity universalBeam = AddPart(model, "ub_beam.nc1", Body.BodyType.Member, 2, Matrix4.Identity);
            Entity missing = AddPart(model, "missing.nc1", Body.BodyType.Member, 3, Matrix4.Identity);
            Entity openEnd = AddPart(model, "cellbeam_open_end.nc1", Body.BodyType.Member, 4, Matrix4.Identity);
            Assembly assembly = new Assembly(model);
            assembly.AddEntity(openEnd);
            model.AddAssembly(assembly);

            string output = StartTests.Printed(() => Program.RunCellBeams(document));

            // The far end's half cell crosses an outline without a notch: that end is left as it is, the start's
            // notch is closed straight and the NC1 written back.
            Assert.Contains("cell beam cellbeam_open_end.nc1: Dalrezo Height=600, ", output);
            Assert.DoesNotContain("the tidy-up of the NC1 failed", output);
            bool valid;
            Assert.True(openEnd.GetAttribute("Dalrezo Beam Valid", out valid) && valid);
            DstvContour outline = openEnd.GetCamFileName().GetDstvData().ExternalContours.Single();
            Assert.Equal(7, outline.ContourPoints.Count);
            Assert.All(outline.ContourPoints, p => Assert.Equal(0, p.Radius));

            // The long cell from 1500 to 2100 counts as two cells; it starts two pitches after the first cell.
            Assert.Equal(600, Value(longCell, "Dalrezo Cell Pitch"));
            Assert.Equal(300, Value(longCell, "Dalrezo Distance to First Cell"));
            List<int> longCells;
            Assert.True(longCell.GetAttribute("Dalrezo LongCells", out longCells));
            Assert.Equal(new[] { 2 }, longCells);
            Assert.Equal(Path.GetFullPath("data"), Path.GetDirectoryName(longCell.GetCamFileName()));

            // "UB457x191x67" is no DALREZO size: CellBeam throws, the start reports it and goes on.
            float height;
            Assert.False(universalBeam.GetAttribute("Dalrezo Height", out height));
            Assert.Throws<FormatException>(() => new CellBeam(universalBeam).SetBimReviewAttributes());
            Assert.False(missing.GetAttribute("Dalrezo Height", out height));
            CellBeamExtractor.CellProperties cellProperties;
            CellBeamExtractor.BeamProperties beamProperties;
            Assert.False(new CellBeam(missing).Extractor(out cellProperties, out beamProperties));
        }
    }
}
