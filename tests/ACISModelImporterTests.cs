/*
 * Checks how SAT files load: the cube file gives one lump, six faces, twelve edges, unit volume
 * from its triangles, and red colour. Loading twice keeps only the second read, and a face moved
 * onto a sphere still loads but gives an invalid model.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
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
            // Tessellate fills corners three per triangle, so i steps by whole triangles.
            for (int i = 0; i < corners.Count; i += 3)
            {
                // Summing a triple product over six for each triangle gives the volume a closed
                // surface encloses.
                volume += corners[i] % (corners[i + 1] * corners[i + 2]) / 6;
            }
            Assert.Equal(1, volume, 9);
            Assert.Equal(Color.Red, importer.ModelColour);
        }

        [Fact]
        public void LoadFile_ASecondTime_ReadsTheNewFileAlone()
        {
            ACISModelImporter importer = new ACISModelImporter();
            importer.LoadFile("data/cube.sat");

            // The same file again must still give 6 faces, not 12, so earlier contents are
            // dropped.
            Assert.True(importer.LoadFile("data/cube.sat"));

            Assert.True(importer.IsValidModel);
            Assert.Equal(6, importer.SolidModel.FaceList.Count());
        }

        [Fact]
        public void LoadFile_WithAFaceOnASphere_GivesAnInvalidModel()
        {
            string sphere = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sat");
            File.WriteAllText(sphere, File.ReadAllText("data/cube.sat").Replace(
                "-20 plane-surface $-1 0 1 0 -1 0 0 0 1 0 forward_v I I I I #",
                "-20 sphere-surface $-1 0 0 0 1 1 0 0 0 0 1 forward_v I I I I #"));
            ACISModelImporter importer = new ACISModelImporter();

            // Reading succeeds; validity is judged apart from the read.
            Assert.True(importer.LoadFile(sphere));

            Assert.False(importer.IsValidModel);
        }
    }
}
