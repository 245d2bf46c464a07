using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Applications.StruWalker.Controls.Forms;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Utility;
using Xunit;

namespace StruWalker.Tests
{
    public class BocadSds2ImportTests
    {
        static string Data(string path)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", path);
        }

        static T Get<T>(Entity entity, string key)
        {
            T value;
            Assert.True(entity.GetAttribute(key, out value), key);
            return value;
        }

        static T Get<T>(Assembly assembly, string key)
        {
            T value;
            Assert.True(assembly.GetAttribute(key, out value), key);
            return value;
        }

        /// <summary>
        /// The XML's part instance joins the IFC beam by GUID, its inch lengths become millimetres, the assembly that
        /// is not in the IFC is built from its items, the bolt that is not in the IFC is built from its two axes,
        /// and the part instance whose IfcGUID is not in the IFC adds nothing.
        /// </summary>
        [Fact]
        public void BocadSetAddsItsPartsAssembliesBoltsDrawingsAndCamFilesToTheIfcModel()
        {
            BocadImport import = new BocadImport(false);
            ImportResult result = Program.Run(import, () => import.AsynchronousReadFiles(Data("bocad/job.xml")));

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = result.Document.Models.Single();
            Assert.Equal(3, model.Entities.Count);
            Entity beam = model.Entities.Single(x => x.GetAttribute("ElementType", out string type) && type == "IfcBeam");
            Assert.Equal("b1", Get<string>(beam, "Mark"));
            Assert.Equal("S355", Get<string>(beam, "Grade"));
            Assert.Contains(beam.Attributes, x => x.Key.Name == "Zone" && "Z1".Equals(x.Value));
            Assert.Equal(254.0, Get<Length>(beam, "Length").Millimeters, 6);

            string drawing = null, camFile = null;
            beam.Body.GetAttribute("Drawing", ref drawing);
            beam.Body.GetAttribute("CamFile", ref camFile);
            Assert.Equal("b1.pdf", drawing);
            Assert.Equal("b1.nc1", camFile);
            Assert.Equal(Data("bocad/CNC"), model.CamFileContainer.GetFolder("b1.nc1"));
            Assert.Equal(DrawingFile.DrawingType.PhysicalModelDrawing,
                model.DrawingsContainer.GetOrAddDrawingFile(Data("bocad/Drawings/as1.pdf").ToLower(), DrawingFile.DrawingType.DetailFile).Type);

            Assembly assembly = model.Assemblies.Single();
            Assert.Equal("AS1", Get<string>(assembly, "Mark"));
            Assert.Contains(beam, assembly.Entities);

            Entity bolt = model.Entities.Single(x => x.GetAttribute("GUID", out string guid) && guid == "b-1");
            Assert.Equal(2, Get<int>(bolt, "Quantity"));
            Assert.True(Get<bool>(bolt, "Field"));
            Box bounds = ((BrepSolid)bolt.Body.SourceSolid).GetBoundingBox(Matrix4.Identity);
            Assert.Equal(new Vector3(-10, -10, 0), bounds.MinPoint);
            Assert.Equal(new Vector3(110, 10, 50), bounds.MaxPoint);
            Assert.Same(assembly, bolt.ParentAssembly);
        }

        /// <summary>
        /// The member and its part join the IFC assembly and part by GUID; the bill of material overrides the part's
        /// length; drawings and CAM files are attached by piecemark; the group member becomes the parent assembly.
        /// </summary>
        [Fact]
        public void Sds2SetAddsMembersPartsDrawingsAndCamFilesToTheIfcModel()
        {
            SDS2Import import = new SDS2Import(false);
            ImportResult result = Program.Run(import, () => import.AsynchronousReadFiles(Data("sds2/Job_SDS2DataTransfer.xml")));

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = result.Document.Models.Single();
            Assert.Equal("T1", model.Name);
            Assert.Equal(StruWalkerModel.ModelSource.SDSTwo, model.Source);
            Entity part = model.Entities.Single();
            Assert.Equal("p1", Get<string>(part, "Piecemark"));
            Assert.Equal(3048.0, Get<Length>(part, "Length").Millimeters, 6);
            Assert.Equal(2, Get<int>(part, "Quantity"));
            string drawing = null, camFile = null;
            part.Body.GetAttribute("Drawing", ref drawing);
            part.Body.GetAttribute("CamFile", ref camFile);
            Assert.Equal("p1.dxf", drawing);
            Assert.Equal("p1.nc1", camFile);
            Assert.Equal(Data("sds2/CNC"), model.CamFileContainer.GetFolder("p1.nc1"));

            Assembly member = model.Assemblies.Single(x => x.Entities.Contains(part));
            Assert.Equal("B1", Get<string>(member, "Piecemark"));
            Assert.Equal(6096.0, Get<Length>(member, "Length").Millimeters, 6);
            Assert.Equal("B1.pdf", Get<string>(member, "Drawing"));
            Assert.Equal("G1", Get<string>(member.ParentAssembly, "Piecemark"));
        }

        /// <summary>
        /// The SDS2 set with a user property group, read as the start reads it; while its dialog shows, a user clicks the
        /// Data type cell of the first property and picks a caption from the drop-down (none for Cancel), then OK.
        /// </summary>
        static Assembly ImportWithUserProperties(string caption)
        {
            string folder = Path.Combine(Path.GetTempPath(), "StruWalkerUserPropertiesSet");
            Directory.CreateDirectory(folder);
            File.Copy(Data("sds2/m.ifc"), Path.Combine(folder, "m.ifc"), true);
            File.WriteAllText(Path.Combine(folder, "job.xml"), File.ReadAllText(Data("sds2/Job_SDS2DataTransfer.xml"))
                .Replace("</Engineer>", "</Engineer><Custom><Priority>007</Priority><Crew>007</Crew></Custom>"));
            EventHandler answer = (sender, e) =>
            {
                foreach (SDS2UserPropertiesImportForm form in Application.OpenForms.OfType<SDS2UserPropertiesImportForm>().Where(x => x.Visible).ToList())
                {
                    if (caption == null)
                    {
                        ((Button)form.CancelButton).PerformClick();
                        continue;
                    }
                    DataGridView grid = form.Controls.OfType<DataGridView>().Single();
                    typeof(DataGridView).GetMethod("OnCellClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(2, 0) });
                    form.mTypeMenu.Items.Cast<ToolStripItem>().Single(x => x.Text == caption).PerformClick();
                    ((Button)form.AcceptButton).PerformClick();
                }
            };
            Application.Idle += answer;
            try
            {
                SDS2Import import = new SDS2Import(false);
                ImportResult result = Program.Run(import, () => import.AsynchronousReadFiles(Path.Combine(folder, "job.xml")));
                Assert.Null(result.ErrorMessage);
                return result.Document.Models.Single().Assemblies.Single(x => x.Entities.Count > 0);
            }
            finally
            {
                Application.Idle -= answer;
            }
        }

        [Fact]
        public void Sds2UserPropertyTypesPickedInTheDialog_OrTheGroupSkippedOnCancel()
        {
            Assembly member = ImportWithUserProperties("Integer");
            Assert.Equal(7, Get<int>(member, "Priority"));
            Assert.Equal("007", Get<string>(member, "Crew"));

            member = ImportWithUserProperties(null);
            Assert.Null(member.Attributes.Keys.FirstOrDefault(x => x.Name == "Priority"));
            Assert.Equal("B1", Get<string>(member, "Piecemark"));
        }

        /// <summary>
        /// Writes FILE into the temp folder StruWalkerBocadSds2Sets: the text of tests/data/SOURCE with each pair of
        /// strings in replacements replaced, the first by the second.
        /// </summary>
        static string WriteVariant(string file, string source, params string[] replacements)
        {
            string folder = Path.Combine(Path.GetTempPath(), "StruWalkerBocadSds2Sets");
            Directory.CreateDirectory(folder);
            string text = File.ReadAllText(Data(source));
            for (int i = 0; i < replacements.Length; i += 2)
            {
                text = text.Replace(replacements[i], replacements[i + 1]);
            }
            File.WriteAllText(Path.Combine(folder, file), text);
            return Path.Combine(folder, file);
        }

        static ImportResult ReadBocad(string xmlFile)
        {
            BocadImport import = new BocadImport(false);
            return Program.Run(import, () => import.AsynchronousReadFiles(xmlFile));
        }

        static ImportResult ReadSds2(string xmlFile)
        {
            SDS2Import import = new SDS2Import(false);
            return Program.Run(import, () => import.AsynchronousReadFiles(xmlFile));
        }

        /// <summary>
        /// An XML without Config (Bocad) or MetaData (SDS2) reads the IFC named after it beside it; an IFC that cannot
        /// be read ends the import with the IFC read's own error.
        /// </summary>
        [Fact]
        public void ImportWithoutConfigReadsTheIfcBesideTheXml_AndAnIfcThatFailsIsReported()
        {
            WriteVariant("noconfig.ifc", "bocad/job.ifc");
            ImportResult result = ReadBocad(WriteVariant("noconfig.xml", "bocad/job.xml",
                "<Units><Length>Inches</Length></Units><Drawings>Drawings</Drawings><Cam>CNC</Cam><IFC>job.ifc</IFC>", "", "<Config></Config>", ""));
            Assert.Null(result.ErrorMessage);
            Entity beam = result.Document.Models.Single().Entities.Single(x => x.GetAttribute("Mark", out string mark) && mark == "b1");
            Assert.Equal(10.0, Get<Length>(beam, "Length").Millimeters, 6);

            WriteVariant("nometa_SDS2IFC.ifc", "sds2/m.ifc");
            result = ReadSds2(WriteVariant("nometa_SDS2DataTransfer.xml", "sds2/Job_SDS2DataTransfer.xml",
                "<MetaData><Job>T1</Job><IFCFileName>m.ifc</IFCFileName></MetaData>", ""));
            Assert.Null(result.ErrorMessage);
            Assert.Equal("nometa_SDS2DataTransfer", result.Document.Models.Single().Name);
            Assert.Equal("p1", Get<string>(result.Document.Models.Single().Entities.Single(), "Piecemark"));

            result = ReadBocad(WriteVariant("noifc.xml", "bocad/job.xml", "job.ifc", "absent.ifc"));
            Assert.Null(result.Document);
            Assert.Contains("absent.ifc", result.ErrorMessage);

            result = ReadSds2(WriteVariant("noifc_SDS2DataTransfer.xml", "sds2/Job_SDS2DataTransfer.xml", "m.ifc", "absent.ifc"));
            Assert.Null(result.Document);
            Assert.Contains("absent.ifc", result.ErrorMessage);
        }

        /// <summary>
        /// Two part instances without a GUID element each join their own IFC beam.
        /// </summary>
        [Fact]
        public void BocadPartInstancesWithoutGuidBothJoinTheirIfcParts()
        {
            WriteVariant("twobeams.ifc", "bocad/job.ifc", "ENDSEC;\nEND", "#31=IFCBEAM('3Ab0000000000000000000',#5,'BEAM2',$,$,#20,#27,$);\nENDSEC;\nEND");
            ImportResult result = ReadBocad(WriteVariant("twobeams.xml", "bocad/job.xml",
                "job.ifc", "twobeams.ifc", "<GUID>pi-1</GUID>", "", "<GUID>pi-2</GUID>", ""));

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = result.Document.Models.Single();
            Assert.Equal(new[] { "b1", "b1" }, model.Entities.Where(x => x.GetAttribute("ElementType", out string type) && type == "IfcBeam")
                .Select(x => Get<string>(x, "Mark")));
        }

        /// <summary>
        /// A main submaterial whose length is "inf" takes its member's detail length.
        /// </summary>
        [Fact]
        public void Sds2MainPartWithInfiniteLengthTakesTheMembersDetailLength()
        {
            WriteVariant("m.ifc", "sds2/m.ifc");
            ImportResult result = ReadSds2(WriteVariant("inf.xml", "sds2/Job_SDS2DataTransfer.xml",
                "<Length>240</Length>", "<Length>inf</Length>", "<DetailLength>240</DetailLength>", "<DetailLength>230</DetailLength>"));

            Assert.Null(result.ErrorMessage);
            Assert.Equal(5842.0, Get<Length>(result.Document.Models.Single().Entities.Single(), "Length").Millimeters, 6);
        }

        /// <summary>
        /// Under a culture whose decimal separator is a comma, the XML's decimal points still read as decimal points. The
        /// import's worker thread sees the culture set here: it flows with the worker's start (without the mend, 120.25
        /// reads as 12025).
        /// </summary>
        [Fact]
        public void Sds2ReadsDecimalPointsUnderADecimalCommaCulture()
        {
            WriteVariant("m.ifc", "sds2/m.ifc");
            string xmlFile = WriteVariant("comma.xml", "sds2/Job_SDS2DataTransfer.xml",
                "<ActualLength>240</ActualLength>", "<ActualLength>240.5</ActualLength>",
                "<Length>240</Length>", "<Length>120.25</Length>",
                "<RequestVerifyGrade>True</RequestVerifyGrade></Engineer>", "<RequestVerifyGrade>True</RequestVerifyGrade></Engineer><Fabricator><CostCodePrice>12.5</CostCodePrice></Fabricator>");
            CultureInfo culture = CultureInfo.CurrentCulture;
            ImportResult result;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                result = ReadSds2(xmlFile);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = result.Document.Models.Single();
            Assert.Equal(3054.35, Get<Length>(model.Entities.Single(), "Length").Millimeters, 6);
            Assembly member = model.Assemblies.Single(x => x.Entities.Count > 0);
            Assert.Equal(6108.7, Get<Length>(member, "Length").Millimeters, 6);
            Assert.Equal(12.5, Get<double>(member, "Cost Code Price"));
        }

        /// <summary>
        /// Bocad and SDS2 poll the nested IFC read's IsBusy and then use what its completion handler set.
        /// </summary>
        [Fact]
        public void ImportStaysBusyUntilItsCompletionHandlersRan()
        {
            IfcImport import = new IfcImport(Data("sds2/m.ifc"), false);
            StruWalkerDocument document = null;
            import.BackgroundWorker.RunWorkerCompleted += (sender, e) =>
            {
                Thread.Sleep(200);
                document = ((ImportResult)e.Result).Document;
            };
            import.AsynchronousRead();
            while (import.BackgroundWorker.IsBusy)
            {
                Thread.Sleep(10);
            }
            Assert.NotNull(document);
        }
    }
}
