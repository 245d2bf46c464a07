using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using Xunit;

namespace StruWalker.Tests
{
    public class IModelImportTests
    {
        /// <summary>
        /// Reads the file (data/plant.imodel.xml unless named) as the start does.
        /// </summary>
        static StruWalkerModel Import(string file = "data/plant.imodel.xml")
        {
            IModelImport import = new IModelImport(false);
            ImportResult result = Program.Run(import, () => import.AsynchronousReadIModel(file));
            Assert.Null(result.ErrorMessage);
            return Assert.Single(result.Document.Models);
        }

        static T Attribute<T>(Entity entity, string key)
        {
            T value;
            Assert.True(entity.GetAttribute(key, out value), key);
            return value;
        }

        [Fact]
        public void AsynchronousReadIModel_MakesEntitiesWithTheElementsBusinessProperties()
        {
            StruWalkerModel model = Import();

            Assert.Equal("plant.imodel", model.Name);
            Assert.Equal(StruWalkerModel.ModelSource.IModel, model.Source);
            Assert.Equal(11, model.Entities.Count);
            Entity beam = model.Entities[0], pipe = model.Entities[1], patch = model.Entities[2], mesh = model.Entities[3], cone = model.Entities[4];

            Assert.Equal(Color.Red, beam.DisplayColor);
            Assert.Equal("B1", Attribute<string>(beam, "Mark"));
            Assert.Equal(3000, Attribute<double>(beam, "Length"));
            Assert.True(new Vector3(1000, 0, 0) == beam.EntityTransform * Vector3.Zero);
            Box box = ((BrepSolid)beam.Body.SourceSolid).GetBoundingBox(Matrix4.Identity);
            Assert.True(new Vector3(200, 100, 3000) == box.MaxPoint - box.MinPoint);

            // The pipe's Mark is a double, but the beam's class fixed the definition as text.
            Assert.Equal("7", Attribute<string>(pipe, "Mark"));
            Assert.Equal(300, Attribute<double>(pipe, "Diameter"));

            // One element, a group of a patch with a hole and a mesh: a brep and a faceted entity,
            // both with the plate's properties and none of the metadata class's.
            Assert.Equal(10, Attribute<int>(patch, "Thickness"));
            Assert.Equal(10, Attribute<int>(mesh, "Thickness"));
            Assert.False(patch.GetAttribute("ElementId", out int id));
            Assert.Equal(2, ((BrepSolid)patch.Body.SourceSolid).FaceList.Single().LoopList.Count);
            FacetedSolid triangles = (FacetedSolid)mesh.Body.SourceSolid;
            Assert.Equal(2, triangles.Faces.Count);
            Assert.Equal(2, triangles.EdgeSections.Count);

            // A property the object does not give is left out.
            Assert.Equal("F1", Attribute<string>(cone, "Mark"));
            Assert.False(cone.GetAttribute("Length", out double length));

            Assert.True(new Vector3(-1250, -1000, -40) == model.BoundingBox.MinPoint);
            Assert.True(new Vector3(2630, 2200, 3500) == model.BoundingBox.MaxPoint);
        }

        [Fact]
        public void AsynchronousReadIModel_ShowsBlackAsWhiteAndBuildsSweptAndRevolvedSurfaces()
        {
            StruWalkerModel model = Import();

            Entity patch = model.Entities[2], mesh = model.Entities[3], sphere = model.Entities[7], swept = model.Entities[10];
            Assert.Equal(Color.White, patch.DisplayColor);
            Assert.Equal(Color.White, mesh.DisplayColor);
            Assert.Equal(255, patch.Transparency);

            // The sphere is a thin ring revolved about its own diameter, placed at its centre.
            Assert.Equal(Color.Yellow, sphere.DisplayColor);
            Box ball = ((BrepSolid)sphere.Body.SourceSolid).GetBoundingBox(Matrix4.Identity);
            Assert.True(new Vector3(500, 500, 500) == ball.MaxPoint - ball.MinPoint);
            Assert.True(new Vector3(-1000, 0, 1000) == sphere.EntityTransform * Vector3.Zero);

            // The swept surface: the three-point base line turned along the rail in 24 sections,
            // two quads between each pair.
            Assert.Equal(Color.Purple, swept.DisplayColor);
            FacetedSolid sweep = (FacetedSolid)swept.Body.SourceSolid;
            Assert.Equal(3 * 24, sweep.Vertices.Count);
            Assert.Equal(2 * 23, sweep.Faces.Count);
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).Length() < 1e-6, expected + " != " + actual);
        }

        [Fact]
        public void AsynchronousReadIModel_KeepsARationalBsplineCurveOnItsCircle()
        {
            StruWalkerModel model = Import("data/imodel_curves.imodel.xml");

            // A rational quadratic B-spline with the middle weight cos 45 degrees is a quarter circle:
            // every sampled point lies at its radius.
            FacetedSolid arc = (FacetedSolid)model.Entities[0].Body.SourceSolid;
            Assert.Equal(24, arc.Vertices.Count);
            foreach (Vector3 p in arc.Vertices)
                Assert.Equal(1000, p.Length(), 6);
        }

        [Fact]
        public void AsynchronousReadIModel_SweepsTheBaseAlongALineStringRail()
        {
            StruWalkerModel model = Import("data/imodel_curves.imodel.xml");

            // The two-point base is swept along an L-shaped line string of length 2000: section k
            // starts on the rail 2000 k / 23 along it and keeps the base square to the rail, on its
            // right: +X along the first leg (+Y), -Y along the second (+X).
            FacetedSolid sweep = (FacetedSolid)model.Entities[1].Body.SourceSolid;
            Assert.Equal(2 * 24, sweep.Vertices.Count);
            for (int k = 0; k < 24; k++)
            {
                double along = 2000.0 * k / 23;
                Vector3 rail = along <= 1000 ? new Vector3(0, along, 0) : new Vector3(along - 1000, 1000, 0);
                AssertNear(rail, sweep.Vertices[2 * k]);
                AssertNear(rail + (along <= 1000 ? new Vector3(100, 0, 0) : new Vector3(0, -100, 0)), sweep.Vertices[2 * k + 1]);
            }
        }

        [Fact]
        public void AsynchronousReadIModel_BuildsAnUprightSurfacePatchOnItsOwnPlane()
        {
            StruWalkerModel model = Import("data/imodel_curves.imodel.xml");

            // A patch standing upright in the XZ plane lies on its own plane and tessellates to its
            // full area.
            BrepSolid wall = (BrepSolid)model.Entities[2].Body.SourceSolid;
            Plane plane = (Plane)wall.FaceList.Single().Surface;
            foreach (Vector3 p in new[] { new Vector3(0, 0, 0), new Vector3(1000, 0, 0), new Vector3(1000, 0, 300), new Vector3(0, 0, 300) })
                Assert.Equal(0, plane.Normal % p + plane.Distance, 6);
            List<Vector3> corners = new List<Vector3>(), normals = new List<Vector3>();
            wall.Tessellate(corners, normals);
            double area = 0;
            for (int i = 0; i < corners.Count; i += 3)
                area += ((corners[i + 1] - corners[i]) * (corners[i + 2] - corners[i])).Length() / 2;
            Assert.Equal(300000, area, 6);
        }
    }
}
