/*
 * Builds a .gtcx package from the test data for each case and reads it through the package import,
 * then checks the parts, assemblies and grid it produces. Import copies the data to a fresh
 * temporary folder, lets a test edit the model XML and then the copied files, saves the XML back
 * and zips the folder, so each case reads its own package. The cases cover parts whose SAT files
 * share a name or a folder, bolt patterns listed out of order or pointing at nothing, assembly
 * properties that fail to parse, and a rebar built from its points.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Utility;
using Xunit;

namespace StruWalker.Tests
{
    public class GraitecImportTests
    {
        /// <summary>
        /// Packs data/graitec (the model description and the parts' SAT folders), with the model
        /// and the files edited first when asked, as frame.gtcx and reads it as the start does.
        /// </summary>
        static ImportResult Import(Action<XElement> edit = null, Action<string> editFiles = null)
        {
            // A random folder per call keeps each package and its copies apart from every other
            // call's.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string content = Path.Combine(folder, "content");
            foreach (string file in Directory.GetFiles("data/graitec", "*", SearchOption.AllDirectories))
            {
                // Only the prefix's length is used, so the relative path comes out the same
                // whether GetFiles joins with a slash or a backslash.
                string copy = Path.Combine(content, file.Substring("data/graitec/".Length));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            XDocument model = XDocument.Load(Path.Combine(content, "model.xml"));
            // The model is edited before the files and saved before zipping, so both kinds of edit
            // reach the package.
            edit?.Invoke(model.Root);
            model.Save(Path.Combine(content, "model.xml"));
            editFiles?.Invoke(content);
            string package = Path.Combine(folder, "frame.gtcx");
            // The content folder's entries go at the root of the zip, without the content folder
            // itself.
            ZipFile.CreateFromDirectory(content, package);

            GraitecImport import = new GraitecImport(false);
            return Program.Run(import, () => import.AsynchronousReadGtcFile(package));
        }

        static T Attribute<T>(Entity entity, string key)
        {
            T value;
            // The key is the failure message, so a missing attribute names itself.
            Assert.True(entity.GetAttribute(key, out value), key);
            return value;
        }

        [Fact]
        public void AsynchronousReadGtcFile_BuildsThePartsFromTheirSatGeometry()
        {
            ImportResult result = Import();

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            // The model takes its name from the package file, frame.gtcx.
            Assert.Equal("frame", model.Name);
            Assert.Equal(StruWalkerModel.ModelSource.Graitec, model.Source);
            Assert.Equal(5, model.Entities.Count);
            // Entity 2 is the rebar, which is checked in its own test.
            Entity beam = model.Entities[0], plate = model.Entities[1], pattern = model.Entities[3], weld = model.Entities[4];

            Assert.Equal(Color.Red, beam.DisplayColor);
            Assert.Equal("b10", Attribute<string>(beam, "Mark"));
            Assert.Equal("RHS200x100", Attribute<string>(beam, "Profile"));
            Assert.Equal("Steel", Attribute<string>(beam, "Material Type"));
            Assert.Equal(1000, Attribute<Length>(beam, "Length").Millimeters, 9);
            // Six faces, read from the beam's SAT body.
            Assert.Equal(6, ((BrepSolid)beam.Body.SourceSolid).FaceList.Count());
            Assert.Equal(Color.Blue, plate.DisplayColor);
            Assert.True(new Vector3(1000, -50, 0) == plate.EntityTransform * Vector3.Zero);

            BrepSolid bolts = (BrepSolid)pattern.Body.SourceSolid;
            Assert.Equal(4, bolts.LumpList.Count);
            Assert.Equal(Color.Yellow, pattern.DisplayColor);
            Assert.Equal(4, Attribute<int>(pattern, "Bolt Quantity"));
            Assert.True(new Vector3(1000, 0, 60) == pattern.EntityTransform * Vector3.Zero);
            Assert.Equal(100, bolts.VertexList.Max(x => x.Position.X) - 20, 9);
            Assert.Equal(80, bolts.VertexList.Max(x => x.Position.Y) - 20, 9);

            Assert.Equal(Color.Yellow, weld.DisplayColor);
            Assert.False(weld.ShowFaces);
            Assert.True(new Vector3(1000, 0, 100) == weld.EntityTransform * Vector3.Zero);

            Assembly assembly = Assert.Single(model.Assemblies);
            // The assembly holds the beam, plate, bolt pattern and weld in that order, and not the
            // rebar.
            Assert.Equal(new[] { beam, plate, pattern, weld }, assembly.Entities);
            string text;
            Assert.True(assembly.GetAttribute("Approval Status", out text) && text == "Approved");
            Assert.True(assembly.GetAttribute("Role", out text) && text == "Rafter");
            DateTime delivery;
            Assert.True(assembly.GetAttribute("Delivery Date", out delivery) && delivery == new DateTime(2024, 5, 1));
            Mass weight;
            Assert.True(assembly.GetAttribute("Weight", out weight));
            Assert.Equal(160.1, weight.Kilograms, 9);

            // Two grid lines start at x 0 and x 1000.
            Assert.Equal(new[] { 0.0, 1000.0 }, model.Grid.Lines.Select(x => x.Start.X).ToArray());
            Assert.True(model.Grid.GridLevels.ContainsKey("Graitec Grid"));
        }

        [Fact]
        public void PartFolder_HoldsOnlyTheSatFilesOfTheLastPackage()
        {
            // The first import's files are left in place; the second package gives the beam's SAT
            // file another name, and the beam must still get its six faces from the new file.
            Import();
            string beamFolder = "3f2a6c10-0001-4c1e-9a10-00000000b010";
            ImportResult renamed = Import(editFiles: content => File.Move(Path.Combine(content, beamFolder, "b010.sat"), Path.Combine(content, beamFolder, "beam.sat")));

            Assert.Equal(6, ((BrepSolid)renamed.Document.Models[0].Entities[0].Body.SourceSolid).FaceList.Count());
        }

        [Fact]
        public void BoltPattern_BeforeItsBolt_OrWithAMissingConnectedObject_IsBuiltIntoAnAssembly()
        {
            ImportResult patternFirst = Import(model =>
            {
                XElement pattern = model.Element("BoltPattern");
                pattern.Remove();
                // The pattern is moved ahead of the Bolt element.
                model.Element("Bolt").AddBeforeSelf(pattern);
            });
            // No element has ID 77, so the pattern's connected object is missing.
            ImportResult missing = Import(model => model.Element("BoltPattern").Element("ConnectedObject").SetAttributeValue("ID", "77"));

            foreach (ImportResult result in new[] { patternFirst, missing })
            {
                Assert.Null(result.ErrorMessage);
                StruWalkerModel graitec = result.Document.Models[0];
                // The pattern is the one entity carrying a Bolt Set attribute; in both cases it
                // must still get four bolt lumps and land in the single assembly.
                Entity pattern = Assert.Single(graitec.Entities, x => x.GetAttribute("Bolt Set", out string set));
                Assert.Equal(4, ((BrepSolid)pattern.Body.SourceSolid).LumpList.Count);
                Assert.Contains(pattern, Assert.Single(graitec.Assemblies).Entities);
            }
        }

        [Fact]
        public void SatFiles_OfTheSameNameOrFolder_GiveEachPartItsOwnGeometry()
        {
            string plateFolder = "3f2a6c10-0002-4c1e-9a10-00000000b011";
            // The plate's SAT file takes the beam's file name; the plate must keep its own blue
            // body, 10 wide in x, rather than the beam's.
            ImportResult sameName = Import(editFiles: content => File.Move(Path.Combine(content, plateFolder, "b011.sat"), Path.Combine(content, plateFolder, "b010.sat")));
            Entity plate = sameName.Document.Models[0].Entities[1];
            Box bounds = ((BrepSolid)plate.Body.SourceSolid).GetBoundingBox(Matrix4.Identity);
            Assert.Equal(Color.Blue, plate.DisplayColor);
            Assert.Equal(10, bounds.MaxPoint.X - bounds.MinPoint.X, 9);

            ImportResult twoBeams = Import(model =>
            {
                // The copy keeps every child of the first beam, so both beams carry the same part
                // data apart from the new ID on the beam and its main part.
                XElement beam = new XElement(model.Element("Beam"));
                beam.SetAttributeValue("ID", "12");
                beam.Element("MainPartEx").SetAttributeValue("ID", "12");
                model.Element("Beam").AddAfterSelf(beam);
            });
            Entity[] beams = twoBeams.Document.Models[0].Entities.Take(2).ToArray();
            // Both beams come through in document order with their IDs, and each gets the six
            // faces.
            Assert.Equal(new[] { 10, 12 }, beams.Select(x => Attribute<int>(x, "ID")));
            Assert.All(beams, x => Assert.Equal(6, ((BrepSolid)x.Body.SourceSolid).FaceList.Count()));
        }

        [Fact]
        public void Assembly_WithAnUnparsableDateOrUnknownApprovalStatus_KeepsItsMembers()
        {
            ImportResult result = Import(model =>
            {
                // An unparsable delivery date must drop only that property, not the assembly.
                model.Element("Beam").Element("MainPartEx").SetAttributeValue("DeliveryDate", "soon");
                XElement plateMain = model.Element("Plate").Element("MainPartEx");
                // The plate's main part gets ID 11 and an approval status the import does not
                // know.
                plateMain.SetAttributeValue("ID", "11");
                plateMain.SetAttributeValue("ApprovalStatus", "9");
            });

            StruWalkerModel graitec = result.Document.Models[0];
            Assembly beamAssembly = Assert.Single(graitec.Assemblies, x => x.Entities.Contains(graitec.Entities[0]));
            Assert.False(beamAssembly.GetAttribute("Delivery Date", out DateTime delivery));
            Assembly plateAssembly = Assert.Single(graitec.Assemblies, x => x.Entities.Contains(graitec.Entities[1]));
            // The unknown status is kept as its raw text.
            Assert.True(plateAssembly.GetAttribute("Approval Status", out string status) && status == "9");
        }

        [Fact]
        public void Rebar_WithoutGeometry_IsSweptAlongItsPoints_AndNeedsAReference()
        {
            Entity rebar = Import().Document.Models[0].Entities[2];
            Box bounds = ((BrepSolid)rebar.Body.SourceSolid).GetBoundingBox(Matrix4.Identity);
            Assert.Equal("R1", Attribute<string>(rebar, "Mark"));
            // The bar spans 1000 along x; its z extent of 12 is checked only to one decimal place.
            Assert.Equal(1000, bounds.MaxPoint.X - bounds.MinPoint.X, 6);
            Assert.Equal(12, bounds.MaxPoint.Z - bounds.MinPoint.Z, 1);
            Assert.Equal(135.0, Attribute<double>(rebar, "Hook One Angle"));
            // Only the first hook has an angle, so no second one is set.
            Assert.False(rebar.GetAttribute("Hook Two Angle", out double hook));

            // Without its ExternalRef the rebar is left out of the model.
            ImportResult unreferenced = Import(model => model.Element("Rebar").Element("ExternalRef").Remove());
            Assert.DoesNotContain(unreferenced.Document.Models[0].Entities, x => x.GetAttribute("Mark", out string mark) && mark == "R1");
        }
    }
}
