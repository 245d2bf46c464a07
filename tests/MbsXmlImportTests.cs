/*
 * Tests MbsXmlImport on one MBS XML sample, read from a file path, from text and from a memory
 * stream. Variants are made by replacing a single value in the text: a newer version, imperial
 * units, a decimal point read under a comma culture. Every read runs through Program.Run. The
 * tests then check the document's units and grid, the model's assemblies and entities, their
 * attributes, and the bounding boxes and faces of the BrepSolid bodies. Attribute indexes the
 * entity's values with the definition that GetAttributeDefinitionByName returns for the name.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Utility;
using Xunit;

namespace StruWalker.Tests
{
    public class MbsXmlImportTests
    {
        /// <summary>
        /// The path is relative to the test run's working directory.
        /// </summary>
        static readonly string File1 = Path.Combine("data", "mbs_frame.xml");

        static ImportResult ImportText(string xml)
        {
            MbsXmlImport import = new MbsXmlImport(false);
            // The import parses the XML straight from the string rather than from a file.
            return Program.Run(import, () => import.AsynchronousReadMbsTextXml(xml));
        }

        static object Attribute(StruWalkerModel model, Entity entity, string name)
        {
            return entity.Attributes[model.GetAttributeDefinitionByName(name)];
        }

        [Fact]
        public void AsynchronousReadMbsXmlFile_BuildsTheBuildingModel()
        {
            MbsXmlImport import = new MbsXmlImport(false);
            ImportResult result = Program.Run(import, () => import.AsynchronousReadMbsXmlFile(File1));

            Assert.Null(result.ErrorMessage);
            Assert.Equal(UnitsOfMeasurement.Metric, result.Document.Units);
            Assert.True(result.Document.DisplayGrid);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal("Shed", model.Name);
            Assert.Equal(StruWalkerModel.ModelSource.MBS, model.Source);
            Assert.Equal(3, model.Grid.Lines.Count);

            // The pieces are added to the model before their frame.
            Assembly frame = model.Assemblies[2];
            Assert.Equal("Frame A", frame.Attributes[model.GetAttributeDefinitionByName("Name")]);
            Assert.All(model.Assemblies.Take(2), x => Assert.Same(frame, x.ParentAssembly));
            Entity column = Assert.Single(model.Assemblies[0].Entities), plate = Assert.Single(model.Assemblies[1].Entities);
            Assert.Equal(new[] { column, plate }, model.Entities);

            // The column: the I profile swept from plate point 1 to point 4; its blue is clamped from 300.
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), column.DisplayColor.ToArgb());
            Box box = ((BrepSolid)column.Body.SourceSolid).GetBoundingBox(Matrix4.Identity);
            // The box is taken under the identity matrix, so these are the solid's own
            // coordinates.
            Assert.True(new Vector3(-50, -100, 0) == box.MinPoint && new Vector3(50, 100, 3000) == box.MaxPoint);

            // The base plate: a notch cut at one corner, a round hole and a slot running from point 2 to point 1.
            Assert.Equal("10PLT", Attribute(model, plate, "Part Name"));
            Assert.Equal("300X200PLATE", Attribute(model, plate, "Stock Size"));
            // Assert.Equal compares boxed values here, so the attribute must be a short; an int 2
            // would not be equal.
            Assert.Equal((short)2, Attribute(model, plate, "Number Of Holes"));
            Assert.Equal("S1", Attribute(model, plate, "Sequence"));
            BrepSolid solid = (BrepSolid)plate.Body.SourceSolid;
            // The bottom face is the one with three loops, an outer loop plus two holes, whose
            // first sampled point lies at Z 0.
            Face bottom = solid.FaceList.Single(x => x.LoopList.Count == 3 && x.LoopList[0].Sample()[0].Z == 0);
            // No outer-loop point may lie beyond X 250 and Y 150 together, which is the corner the
            // notch removes.
            Assert.DoesNotContain(bottom.LoopList[0].Sample(), x => x.X > 250 && x.Y > 150);
            // For each inner loop, its sampled points give the X range: 39..61 for the 22-wide
            // round hole and 129..191 for the slot.
            double[][] holes = bottom.LoopList.Skip(1).Select(x => x.Sample()).Select(x => new[] { x.Min(p => p.X), x.Max(p => p.X) }).ToArray();
            Assert.Equal(new[] { 39.0, 61.0 }, holes[0].Select(x => Math.Round(x, 6)));
            Assert.Equal(new[] { 129.0, 191.0 }, holes[1].Select(x => Math.Round(x, 6)));
        }

        [Fact]
        public void TextAndMemoryStreamEntries_ReadTheSameDocumentAsTheFile()
        {
            string text = File.ReadAllText(File1);
            MbsXmlImport import = new MbsXmlImport(false);
            // The stream keeps its UTF-8 byte order mark, which the text read then drops.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(text)).ToArray());
            ImportResult fromStream = Program.Run(import, () => import.AsynchronousReadMbsXmlMemoryStream(stream));

            // Text and stream must both give the same model as the file: name, three assemblies,
            // both parts in order, and three grid lines.
            foreach (ImportResult result in new[] { ImportText(text), fromStream })
            {
                StruWalkerModel model = Assert.Single(result.Document.Models);
                Assert.Equal("Shed", model.Name);
                Assert.Equal(3, model.Assemblies.Count);
                Assert.Equal(new[] { "COL", "10PLT" }, model.Entities.Select(x => Attribute(model, x, "Part Name")));
                Assert.Equal(3, model.Grid.Lines.Count);
            }
        }

        [Fact]
        public void NewerVersion_IsReportedWithTheProductName_AndGivesNoDocument()
        {
            // Console.Error is swapped for a StringWriter so that the version message can be read
            // back. Console.Error and ProductData are process-wide, so the finally block restores
            // both.
            StringWriter errors = new StringWriter();
            TextWriter console = Console.Error;
            Console.SetError(errors);
            ProductData.Initialised = true;
            ProductData.ProductName = "StruWalker";
            try
            {
                // Changing the version from 2.5 to 2.6 makes the file newer than the importer
                // reads.
                ImportResult result = ImportText(File.ReadAllText(File1).Replace("<Version>2.5<", "<Version>2.6<"));

                Assert.Null(result.Document);
                // Neither a document nor an error message comes back; the report appears only on
                // the error stream.
                Assert.Null(result.ErrorMessage);
                // The versions are concatenated as floats, so the expected text uses the current
                // culture's float formatting.
                Assert.Contains("version " + 2.6f + " is newer than version " + 2.5f + ", the newest StruWalker reads.", errors.ToString());
            }
            finally
            {
                ProductData.Initialised = false;
                Console.SetError(console);
            }
        }

        [Fact]
        public void InchUnits_ScaleTheModelAndGiveSizesInMillimetres()
        {
            // Changing Metric to Imperial makes the file's numbers inches.
            ImportResult result = ImportText(File.ReadAllText(File1).Replace("<Units>Metric<", "<Units>Imperial<"));

            Assert.Equal(UnitsOfMeasurement.Imperial, result.Document.Units);
            StruWalkerModel model = result.Document.Models[0];
            // The inch factor of 25.4 applies on every axis of ModelScale, while the bounding box
            // checked below stays at the file's number of 300.
            Assert.True(25.4 * Vector3.One == model.ModelScale);
            Entity plate = model.Entities[1];
            // A thickness of 10 inches gives 10 x 25.4 = 254 mm.
            Assert.Equal(254.0, ((Length)Attribute(model, plate, "Thickness")).Millimeters, 6);
            Assert.Equal("300\"X200\"PLATE", Attribute(model, plate, "Stock Size"));
            Assert.Equal(300.0, model.BoundingBox.MaxPoint.X);
        }

        [Fact]
        public void PlateSolids_TakeTheirCutsFieldsAndThicknessOnce()
        {
            MbsXmlImport import = new MbsXmlImport(false);
            ImportResult result = Program.Run(import, () => import.AsynchronousReadMbsXmlFile(Path.Combine("data", "mbs_plates.xml")));
            // box(i) is the i-th entity's BrepSolid box in the solid's own coordinates.
            Func<int, Box> box = i => ((BrepSolid)result.Document.Models[0].Entities[i].Body.SourceSolid).GetBoundingBox(Matrix4.Identity);

            // The profiled column loses both flange tips beyond X 30 to its cut along it.
            Assert.True(new Vector3(-50, -100, 0) == box(0).MinPoint && new Vector3(30, 100, 3000) == box(0).MaxPoint);
            // The second field of the fielded plate lies apart from the first, from X 200 to 300.
            Assert.True(new Vector3(0, 0, 0) == box(1).MinPoint && new Vector3(300, 50, 10) == box(1).MaxPoint);
            // The segmented plate without a thickness vector is centred on its outline.
            Assert.True(new Vector3(0, 100, -5) == box(2).MinPoint && new Vector3(400, 200, 5) == box(2).MaxPoint);
        }

        [Fact]
        public void DecimalCommaCulture_ReadsTheFilesDecimalPoints()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so a culture-dependent parse of "12.5"
            // would not give 12.5.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // The test thread's culture flows to the worker thread that reads the file.
                string cultureSeen = null;
                MbsXmlImport import = new MbsXmlImport(false);
                import.BackgroundWorker.DoWork += (sender, e) => cultureSeen = CultureInfo.CurrentCulture.Name;
                ImportResult result = Program.Run(import, () => import.AsynchronousReadMbsTextXml(File.ReadAllText(File1).Replace("<Thickness>10<", "<Thickness>12.5<")));

                Assert.Equal("de-DE", cultureSeen);
                StruWalkerModel model = Assert.Single(result.Document.Models);
                Assert.Equal(12.5, ((Length)Attribute(model, model.Entities[1], "Thickness")).Millimeters, 6);
            }
            finally
            {
                // The thread's culture is process-visible test state, so it is restored whatever
                // the outcome.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
