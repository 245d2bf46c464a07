/*
 * Saves a small document with BinaryFormatter as Project.bswx in a fresh folder and reads it back,
 * either through BswxImport on the file or through BIMSharedImport on the folder. Document builds
 * a model with one cube per part type, and the type's index sets the cube's place, mark and ID.
 * Import writes any option lines to a temporary file and parses them with Program.ReadOptions only
 * when some are given, so no lines means a null selection. The tests cover the plain round trip,
 * the BIM-share project wrapping, and options that drop part types, recolour members, drop
 * end-user attributes and override display settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Graphics3D;
using TALLENEX.Shared.Utility;
using Xunit;

namespace StruWalker.Tests
{
    public class BswxImportTests
    {
        /// <summary>
        /// This order is the order of the entities. Each type's index i sets its x offset 2i, its
        /// mark "M" + i and its ID i, so the plate at index 3 carries "M3", and the weld's cube at
        /// x 8 ends the bounding box at 9.
        /// </summary>
        static readonly Body.BodyType[] PartTypes = { Body.BodyType.Bolt, Body.BodyType.Cleat, Body.BodyType.Member, Body.BodyType.Plate, Body.BodyType.Weld };

        /// <summary>
        /// One model "Frame": a red unit cube per part type, 2 apart along x, with a mark, an ID, an end-user attribute
        /// and a file attachment; a grid line and level, a clash and an annotation; axes shown in green; the sun with lens
        /// flare and a second light without.
        /// </summary>
        static StruWalkerDocument Document()
        {
            StruWalkerModel model = new StruWalkerModel(StruWalkerModel.ModelSource.BSW) { Name = "Frame" };
            model.AddAttributeDefinition("BodyType", typeof(Body.BodyType));
            model.AddAttributeDefinition("Mark", typeof(string));
            model.AddAttributeDefinition("EUAFinish", typeof(string));
            model.AddAttributeDefinition("ID", typeof(int));
            // The bits of i give the corner: bit 0 is x, bit 1 is y and bit 2 is z, so 6 becomes
            // (0, 1, 1).
            List<Vector3> corners = new[] { 0, 1, 2, 3, 4, 5, 6, 7 }.Select(i => new Vector3(i & 1, (i >> 1) & 1, i >> 2)).ToList();
            // Quads of corner indices wound outwards. The first, 0, 2, 3, 1, runs (0,0,0),
            // (0,1,0), (1,1,0), (1,0,0), clockwise seen from above, for the bottom face.
            List<List<int>> faces = new[] { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 1, 3, 7, 5 }, new[] { 3, 2, 6, 7 }, new[] { 2, 0, 4, 6 } }
                .Select(x => x.ToList()).ToList();
            for (int i = 0; i < PartTypes.Length; ++i)
            {
                Body body = new Body(model, new FacetedSolid(corners, faces), true, PartTypes[i]);
                body.SetAttribute("BodyType", PartTypes[i]);
                body.SetAttribute("Mark", "M" + i);
                Entity entity = new Entity(model, body, Matrix4.TranslationMatrix(new Vector3(2 * i, 0, 0)), Color.Red);
                entity.SetAttribute("ID", i);
                entity.SetAttribute("EUAFinish", "Galvanised");
                // No definition is added for "FileAttachments", yet the options test expects it
                // back among the entity's attribute keys after "ID".
                entity.SetAttribute("FileAttachments", new FileListAttribute());
                model.AddEntity(entity);
            }
            model.Grid.AddGridLine("A", Vector3.Zero, new Vector3(10, 0, 0));
            model.Grid.GridLevels.Add("Ground", 0.0);
            model.Clashes.Add(new StruWalkerClash(StruWalkerClash.ClashType.Hard, new Vector3(1, 0, 0)));
            model.Annotations.Add("Check the splice");

            StruWalkerDocument document = new StruWalkerDocument { DisplayAxes = true, AxesColor = Color.Green };
            document.AddModel(model);
            // The round trip expects lens flare true then false, so the document starts with one
            // light that has flare, and this added light has none.
            document.Lights.Add(new DirectionalLight());
            return document;
        }

        /// <summary>
        /// A new folder holding the document as Project.bswx.
        /// </summary>
        static string SaveToFolder(StruWalkerDocument document)
        {
            // A fresh GUID-named folder keeps each saved document apart, so the BIM-share read
            // sees only its own Project.bswx.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            using (FileStream stream = File.Create(Path.Combine(folder, "Project.bswx")))
            {
                // BinaryFormatter writes the whole object graph reachable from the document, so
                // every type in that graph must be serializable.
                new BinaryFormatter().Serialize(stream, document);
            }
            return folder;
        }

        /// <summary>
        /// Reads the folder's document as the start does for the format, with the options lines when given.
        /// </summary>
        static StruWalkerDocument Import(string format, string folder, params string[] options)
        {
            string optionsFile = Path.GetTempFileName();
            File.WriteAllLines(optionsFile, options);
            // The options file is written even when empty, but it is parsed only when lines were
            // given.
            ImportSelectionResult? selection = options.Length == 0 ? (ImportSelectionResult?)null : Program.ReadOptions(optionsFile);
            ImportResult result;
            // Any format other than "bswx" goes to BIMSharedImport, which takes the folder rather
            // than the file.
            if (format == "bswx")
            {
                BswxImport bswx = new BswxImport(false) { SelectionResult = selection };
                result = Program.Run(bswx, () => bswx.AsynchronousReadBswxFile(Path.Combine(folder, "Project.bswx")));
            }
            else
            {
                BIMSharedImport bimshare = new BIMSharedImport(false) { SelectionResult = selection };
                result = Program.Run(bimshare, () => bimshare.AsynchronousReadBswxFile(folder));
            }
            // Asserting on the error message here lets every caller use the returned document
            // without further checks.
            Assert.Null(result.ErrorMessage);
            return result.Document;
        }

        [Fact]
        public void AsynchronousReadBswxFile_ReadsTheSavedDocumentBack()
        {
            StruWalkerDocument document = Import("bswx", SaveToFolder(Document()));

            StruWalkerModel model = Assert.Single(document.Models);
            Assert.Equal("Frame", model.Name);
            Assert.Equal(PartTypes, model.Entities.Select(x => x.Body.Type).ToArray());
            Entity plate = model.Entities[3];
            // After deserialisation each entity points at the model that was read, not at the one
            // that was saved.
            Assert.Same(model, plate.ParentModel);
            Assert.Equal("M3", plate.Body.Attributes[model.GetAttributeDefinition("Mark")]);
            Assert.Equal("Galvanised", plate.Attributes[model.GetAttributeDefinition("EUAFinish")]);
            Assert.Equal(Color.Red, plate.DisplayColor);
            Assert.Equal(new Vector3(9, 1, 1), model.BoundingBox.MaxPoint);
            Assert.Single(model.Grid.Lines);
            Assert.Single(model.Clashes);
            Assert.Single(model.Annotations);
            Assert.True(document.DisplayAxes);
            Assert.Equal(Color.Green, document.AxesColor);
            Assert.Equal(new[] { true, false }, document.Lights.OfType<DirectionalLight>().Select(x => x.LensFlare).ToArray());
            // A plain .bswx read creates no BIM-share project.
            Assert.Null(document.BIMShareProject);
        }

        [Fact]
        public void AsynchronousReadBswxFile_OfBIMSharedImport_ReadsTheFolderIntoAProject()
        {
            string folder = SaveToFolder(Document());

            StruWalkerDocument document = Import("bimshare", folder);

            // The project records the folder it was read from and points back at the document it
            // was loaded into.
            Assert.Equal(folder, document.BIMShareProject.Folder);
            Assert.Same(document, document.BIMShareProject.Document);
            StruWalkerModel model = Assert.Single(document.Models);
            Assert.Equal(PartTypes, model.Entities.Select(x => x.Body.Type).ToArray());
            Assert.Equal("M0", model.Entities[0].Body.Attributes[model.GetAttributeDefinition("Mark")]);
            Assert.Equal("Galvanised", model.Entities[0].Attributes[model.GetAttributeDefinition("EUAFinish")]);
        }

        [Theory]
        [InlineData("bswx")]
        [InlineData("bimshare")]
        public void ImportOptions_FilterTheDocument(string format)
        {
            string folder = SaveToFolder(Document());

            foreach (Body.BodyType type in PartTypes)
            {
                // Builds option keys such as "ImportBolts=false" from each type's name; the
                // remaining types keep their order.
                StruWalkerModel model = Import(format, folder, "Import" + type + "s=false").Models[0];
                Assert.Equal(PartTypes.Where(x => x != type), model.Entities.Select(x => x.Body.Type));
            }

            StruWalkerModel recoloured = Import(format, folder, "UseLayerColor=false", "MemberColor=#00FF00").Models[0];
            // Entities[2] is the member, made Lime by MemberColor; the bolt at index 0 loses the
            // saved red as well.
            Assert.Equal(Color.Lime.ToArgb(), recoloured.Entities[2].DisplayColor.ToArgb());
            Assert.NotEqual(Color.Red, recoloured.Entities[0].DisplayColor);

            StruWalkerModel withoutEuas = Import(format, folder, "ImportEUAs=false").Models[0];
            Assert.Null(withoutEuas.GetAttributeDefinition("EUAFinish"));
            // Dropping end-user attributes removes both the definition and the value, leaving ID
            // and FileAttachments in that order.
            Assert.Equal(new[] { "ID", "FileAttachments" }, withoutEuas.Entities[0].Attributes.Keys.Select(x => x.Key));

            // With UseOptions=false the display settings given in the options replace the saved
            // ones; lens flare stays as saved unless DisplayLensFlare is given.
            StruWalkerDocument display = Import(format, folder, "UseOptions=false", "DisplayAxes=false", "AxesColor=Blue");
            Assert.False(display.DisplayAxes);
            Assert.Equal(Color.Blue.ToArgb(), display.AxesColor.ToArgb());
            Assert.Equal(new[] { true, false }, display.Lights.OfType<DirectionalLight>().Select(x => x.LensFlare).ToArray());
            display = Import(format, folder, "UseOptions=false", "DisplayLensFlare=false");
            Assert.Equal(new[] { false, false }, display.Lights.OfType<DirectionalLight>().Select(x => x.LensFlare).ToArray());
        }
    }
}
