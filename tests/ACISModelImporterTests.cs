using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls.Importers;
using TALLENEX.Shared.Geometry;
using Xunit;

namespace StruWalker.Tests
{
    public class ACISModelImporterTests
    {
        [Fact]
        public void LoadFile_BuildsTheSatCubeAsAClosedSolid()
        {
            ACISModelImporter importer = new ACISModelImporter();

            Assert.True(importer.LoadFile("data/cube.sat"));

            Assert.True(importer.IsValidModel);
            Assert.Single(importer.SolidModel.LumpList);
            Assert.Equal(6, importer.SolidModel.FaceList.Count());
            Assert.Equal(12, importer.SolidModel.EdgeList.Count());
            List<Vector3> corners = new List<Vector3>(), normals = new List<Vector3>();
            importer.SolidModel.Tessellate(corners, normals);
            double volume = 0;
            for (int i = 0; i < corners.Count; i += 3)
            {
                volume += corners[i] % (corners[i + 1] * corners[i + 2]) / 6;
            }
            Assert.Equal(1, volume, 9);
            Assert.Equal(Color.Red, importer.ModelColour);
        }
    }
}
