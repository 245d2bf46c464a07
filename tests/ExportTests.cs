/*
 * Reads one small .bsw frame through the import, then checks the two exporters against it: the
 * .strumx writer, whose XML is loaded straight back, and the KMZ export, whose zip package is
 * opened and its COLLADA scene parsed. The KMZ export shows a dialog, so Export hooks
 * Application.Idle to click the dialog's accept button once the modal loop goes idle, and unhooks
 * it in a finally block. Each KMZ test takes a fresh temporary folder and sets the document path
 * before exporting, since the suggested package path comes from it. The same transform is written
 * column by column in .strumx and row by row in the .dae.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Applications.StruWalker.Controls.Forms;
using TALLENEX.Shared.Geometry;
using Xunit;

namespace StruWalker.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// COLLADA schema namespace; every element lookup in the .dae must be qualified with it or
        /// it finds nothing.
        /// </summary>
        static readonly XNamespace Dae = "http://www.collada.org/2005/11/COLLADASchema";

        /// <summary>
        /// data/frame.bsw read as the start reads it: member M1 (red, turned a quarter round z and moved 100 along x)
        /// and plate P1 (white), each a unit cube.
        /// </summary>
        static StruWalkerDocument Import()
        {
            BswImport import = new BswImport(false);
            ImportResult result = Program.Run(import, () => import.AsynchronousReadBswFile(Path.Combine("data", "frame.bsw")));
            // A failed read leaves an error message; checking it here makes a test stop at the
            // import rather than somewhere in the export.
            Assert.Null(result.ErrorMessage);
            return result.Document;
        }

        static string NewFolder()
        {
            // A new GUID-named folder per call keeps each test's output apart from every other
            // test's, which the existing-file and leftover-entry checks depend on.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Exports as the start does, over a hidden host form, accepting the dialog's suggested path (the document's
        /// path with .kmz) as soon as it shows; gives what the export returned.
        /// </summary>
        static bool Export(StruWalkerDocument document)
        {
            EventHandler accept = (sender, e) =>
            {
                // ToList takes a snapshot first, so a click that closes a form does not change
                // OpenForms while it is being enumerated.
                foreach (GoogleEarthExportForm form in Application.OpenForms.OfType<GoogleEarthExportForm>().Where(x => x.Visible).ToList())
                    ((Button)form.AcceptButton).PerformClick();
            };
            // As at the start: forms install no synchronisation context, so the export worker's completion does not
            // wait for a thread that an earlier import's wait first pumped messages on.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            // Idle is raised when the dialog's message loop has emptied its queue, the first point
            // at which the dialog is up and can take the click.
            Application.Idle += accept;
            try
            {
                using (Form host = new Form())
                {
                    // The export gets a control parented to a host form that is never shown; the
                    // using disposes the host once ExportDocument returns.
                    return new GoogleEarthExport(new ContainerControl { Parent = host }, document).ExportDocument();
                }
            }
            finally
            {
                // Application.Idle is static, so a handler left attached would go on clicking
                // dialogs in later tests.
                Application.Idle -= accept;
            }
        }

        /// <summary>
        /// Exports as Export does; gives the .dae read from the package.
        /// </summary>
        static XDocument ExportKmz(StruWalkerDocument document, string kmzPath)
        {
            Assert.True(Export(document));
            using (ZipArchive zip = new ZipArchive(File.OpenRead(kmzPath)))
            {
                // The entry is named from the .kmz file with spaces turned into underscores: "my
                // frame.kmz" gives "my_frame.dae".
                string daeName = Path.GetFileNameWithoutExtension(kmzPath).Replace(' ', '_') + ".dae";
                // The package must hold exactly these two entries; ordinal sorting puts
                // "[Content_Types].xml" first because '[' sorts after the capitals but before
                // every lowercase letter, which holds for the lowercase names used here.
                Assert.Equal(new[] { "[Content_Types].xml", daeName }, zip.Entries.Select(x => x.FullName).OrderBy(x => x, StringComparer.Ordinal));
                using (Stream dae = zip.GetEntry(daeName).Open())
                    return XDocument.Load(dae);
            }
        }

        [Fact]
        public void StrumxExport_WritesModelsEntitiesAndTriangles()
        {
            StruWalkerDocument document = Import();
            string path = Path.Combine(NewFolder(), "frame.strumx");

            new StrumxExporter(document).ExportDocument(path);

            XElement root = XDocument.Load(path).Root;
            Assert.Equal("frame", root.Attribute("name").Value);
            XElement model = Assert.Single(root.Elements("model"));
            // Each unit cube is written as its own body of 12 triangles, two for each of its six
            // faces.
            Assert.Equal(new[] { "12", "12" }, model.Elements("body").Select(x => x.Element("triangles").Attribute("count").Value));
            // 24 positions of three coordinates each give 72 numbers, the same count the .dae
            // float_array holds.
            Assert.Equal(24 * 3, model.Element("body").Element("positions").Value.Split(' ').Length);
            XElement[] entities = model.Elements("entity").ToArray();
            Assert.Equal(new[] { "Member", "Plate" }, entities.Select(x => x.Attribute("type").Value));
            // Entities refer to their bodies by index: the member to body 0, the plate to body 1.
            Assert.Equal(new[] { "0", "1" }, entities.Select(x => x.Attribute("body").Value));
            // ARGB in hex: full alpha and full red for the red member.
            Assert.Equal("#FFFF0000", entities[0].Attribute("colour").Value);
            // The matrix is listed column by column: (0,1,0,0) is where x goes under the quarter
            // turn, (-1,0,0,0) where y goes, then z unchanged and the translation (100,0,0,1)
            // last.
            Assert.Equal("0 1 0 0 -1 0 0 0 0 0 1 0 100 0 0 1", entities[0].Attribute("transform").Value);
            Assert.Equal("M1", entities[0].Elements("attribute").Single(x => x.Attribute("name").Value == "Mark").Attribute("value").Value);
        }

        [Fact]
        public void StrumxExport_KeepsAnExistingFileUnlessOverriding()
        {
            StruWalkerDocument document = Import();
            string path = Path.Combine(NewFolder(), "frame.strumx");
            File.WriteAllText(path, "old");

            // With override false the placeholder text survives; with true the same path is
            // rewritten as a strumx document.
            new StrumxExporter(document).ExportDocument(path, false);
            Assert.Equal("old", File.ReadAllText(path));

            new StrumxExporter(document).ExportDocument(path, true);
            Assert.Equal("strumx", XDocument.Load(path).Root.Name);
        }

        [Fact]
        public void GoogleEarthExport_WritesAPackageWithTheColladaScene()
        {
            StruWalkerDocument document = Import();
            string folder = NewFolder();
            // The space in the name checks both that the package is named from the document path
            // and that the entry name swaps it for an underscore.
            document.DocumentPath = Path.Combine(folder, "my frame.bsw");

            XDocument dae = ExportKmz(document, Path.Combine(folder, "my frame.kmz"));

            // Only the package remains in the folder: nothing written while building it may be
            // left beside it.
            Assert.Equal(new[] { "my frame.kmz" }, Directory.GetFileSystemEntries(folder).Select(Path.GetFileName));
            XElement[] geometries = dae.Descendants(Dae + "geometry").ToArray();
            Assert.Equal(new[] { "Geometry-0", "Geometry-1" }, geometries.Select(x => x.Attribute("id").Value));
            Assert.All(geometries, x => Assert.Equal("12", x.Descendants(Dae + "triangles").Single().Attribute("count").Value));
            // 72 matches the 24 positions times 3 coordinates of the .strumx body.
            Assert.Equal("72", geometries[0].Descendants(Dae + "float_array").First().Attribute("count").Value);
            // Diffuse colours are RGBA with each channel over 255: the red member gives 1 0 0 1,
            // the white plate 1 1 1 1.
            Assert.Equal(new[] { "1 0 0 1", "1 1 1 1" }, dae.Descendants(Dae + "diffuse").Select(x => x.Element(Dae + "color").Value));
            Assert.Equal(new[] { "#Effect-0", "#Effect-1" }, dae.Descendants(Dae + "instance_effect").Select(x => x.Attribute("url").Value));

            XElement modelNode = dae.Descendants(Dae + "visual_scene").Single().Element(Dae + "node");
            // The model node is named from the model name, "frame", not from the document's file
            // name, and carries the identity.
            Assert.Equal("frame-Model", modelNode.Attribute("id").Value);
            Assert.Equal("1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1", modelNode.Element(Dae + "matrix").Value);
            XElement member = modelNode.Elements(Dae + "node").First();
            // The member transform from the .strumx test, now row by row: the first row
            // (0,-1,0,100) ends with the translation 100.
            Assert.Equal("0 -1 0 100 1 0 0 0 0 0 1 0 0 0 0 1", member.Element(Dae + "matrix").Value);
            XElement instance = member.Element(Dae + "instance_geometry");
            Assert.Equal("#Geometry-0", instance.Attribute("url").Value);
            Assert.Equal("#Material-0", instance.Descendants(Dae + "instance_material").Single().Attribute("target").Value);
        }

        [Fact]
        public void GoogleEarthExport_LeavesHiddenEntitiesOut()
        {
            StruWalkerDocument document = Import();
            string folder = NewFolder();
            document.DocumentPath = Path.Combine(folder, "frame.bsw");
            // Hiding the red member leaves only the white plate's geometry, colour and scene node.
            document.Models[0].Entities[0].Hidden = true;

            XDocument dae = ExportKmz(document, Path.Combine(folder, "frame.kmz"));

            Assert.Single(dae.Descendants(Dae + "geometry"));
            Assert.Equal(new[] { "1 1 1 1" }, dae.Descendants(Dae + "diffuse").Select(x => x.Element(Dae + "color").Value));
            Assert.Single(dae.Descendants(Dae + "visual_scene").Single().Element(Dae + "node").Elements(Dae + "node"));
        }
    
        [Fact]
        public void GoogleEarthExport_WritesNumbersWithAPointUnderADecimalCommaCulture()
        {
            StruWalkerDocument document = Import();
            string folder = NewFolder();
            document.DocumentPath = Path.Combine(folder, "frame.bsw");
            Entity plate = document.Models[0].Entities[1];
            // Red at 128 gives 128/255 = 0.501961 in the colour, which must be written with a
            // point, not a comma.
            plate.DisplayColor = Color.FromArgb(128, 255, 255);
            // Transparency 51 comes out as 1 - 51/255 = 0.8; the member at 0 comes out as 1.
            plate.Transparency = 51;
            // A half scale along x shows as 0.5 in the plate's matrix, the last node in the scene.
            plate.EntityTransform = Matrix4.ScaleMatrix(new Vector3(0.5, 1, 1));
            CultureInfo culture = CultureInfo.CurrentCulture;
            XDocument dae;
            try
            {
                // The export writes on a worker thread, which takes the culture of the thread that starts it.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                dae = ExportKmz(document, Path.Combine(folder, "frame.kmz"));
            }
            finally
            {
                // Restoring the culture keeps it from leaking into later tests on this thread.
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Equal(new[] { "1 0 0 1", "0.501961 1 1 1" }, dae.Descendants(Dae + "diffuse").Select(x => x.Element(Dae + "color").Value));
            Assert.Equal(new[] { "1", "0.8" }, dae.Descendants(Dae + "transparency").Select(x => x.Element(Dae + "float").Value));
            Assert.Equal("0.5 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1", dae.Descendants(Dae + "node").Last().Element(Dae + "matrix").Value);
        }

        [Fact]
        public void GoogleEarthExport_ReportsAFailedWrite()
        {
            StruWalkerDocument document = Import();
            string folder = NewFolder();
            document.DocumentPath = Path.Combine(folder, "frame.bsw");
            // A file where the export's folder named after the KMZ would go.
            File.WriteAllText(Path.Combine(folder, "frame"), "");

            // The export must report failure by returning false, and the printed text must carry
            // the error line.
            string output = StartTests.Printed(() => Assert.False(Export(document)));

            Assert.Contains("Error: Exporting from bim-review (", output);
            // The failed write leaves no partial .kmz behind.
            Assert.False(File.Exists(Path.Combine(folder, "frame.kmz")));
        }
    }
}
