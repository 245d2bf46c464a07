/*
 * Reads a model from the command line and reports on it. Main splits the arguments into flags and
 * input paths, picks an importer by the first argument with a deferred start action, and applies
 * any options file. Run then starts the read and blocks until the importer's background worker
 * completes. The document is printed, then optionally passed through RunCellBeams and the KMZ and
 * StruMX exports, in that order, so the exports see the IDs and attributes the cell-beam pass
 * adds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TALLENEX.Applications.StruWalker.Controls.Cell_Beam;
using TALLENEX.Applications.StruWalker.Controls.Welding;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Graphics3D;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// The start: reads a model with the importer that FORMAT names and prints what it holds.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Printed on stderr with exit code 2 whenever the arguments can't be used; the vrml format
        /// takes two input paths and a SCALE as its first three inputs.
        /// </summary>
        const string Usage = "usage: StruWalker.exe FORMAT INPUT... [--options FILE] [--list] [--cell-beams] [--export-kmz] [--export-strumx [OUT]]";

        [STAThread]
        static int Main(string[] args)
        {
            // Forms made here install no synchronisation context: Mono's posts to the thread that first pumped
            // messages, which for Bocad and SDS2 is their import's worker, and the exports' workers would never end.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            List<string> inputs = new List<string>();
            string optionsFile = null;
            bool list = false;
            bool exportKmz = false, exportStrumx = false;
            string strumxFile = null;
            bool cellBeams = false;
            // Starts at 1 because args[0] is FORMAT; with no arguments at all the loop doesn't
            // run, and the empty inputs list leads to the usage exit before args[0] is read.
            for (int i = 1; i < args.Length; ++i)
            {
                // Flags are matched exactly and case-sensitively; any other word, including an
                // unrecognised option, becomes an input path, and a trailing --options with no
                // file after it is also taken as an input.
                if (args[i] == "--list")
                    list = true;
                else if (args[i] == "--cell-beams")
                    cellBeams = true;
                else if (args[i] == "--options" && i + 1 < args.Length)
                    optionsFile = args[++i];
                else if (args[i] == "--export-kmz")
                    exportKmz = true;
                else if (args[i] == "--export-strumx")
                {
                    exportStrumx = true;
                    // OUT is optional: the next word is taken as the file only if it exists and
                    // doesn't start with "--". For "--export-strumx --list", strumxFile stays null
                    // and --list is still read on the next pass.
                    strumxFile = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : null;
                }
                else
                    inputs.Add(args[i]);
            }
            if (inputs.Count == 0)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            BaseImport importer;
            Action start;
            // Each case only builds the importer and wraps its read in a lambda without calling
            // it, so the options can be set on the importer before Run starts the read; except for
            // vrml, inputs past the first are ignored.
            switch (args[0])
            {
                case "bsw":
                    BswImport bsw = new BswImport(false);
                    importer = bsw;
                    start = () => bsw.AsynchronousReadBswFile(inputs[0]);
                    break;
                case "bocad":
                    BocadImport bocad = new BocadImport(false);
                    importer = bocad;
                    start = () => bocad.AsynchronousReadFiles(inputs[0]);
                    break;
                case "sds2":
                    SDS2Import sds2 = new SDS2Import(false);
                    importer = sds2;
                    start = () => sds2.AsynchronousReadFiles(inputs[0]);
                    break;
                case "mbs":
                    MbsXmlImport mbs = new MbsXmlImport(false);
                    importer = mbs;
                    start = () => mbs.AsynchronousReadMbsXmlFile(inputs[0]);
                    break;
                case "ifc":
                    IfcImport ifc = new IfcImport(inputs[0], false);
                    importer = ifc;
                    start = ifc.AsynchronousRead;
                    break;
                case "vrml":
                    double scale;
                    if (inputs.Count < 3)
                    {
                        Console.Error.WriteLine(Usage);
                        return 2;
                    }
                    // Invariant culture makes "0.001" parse the same under any machine locale, and
                    // NumberStyles.Float also accepts exponents such as "1e-3".
                    if (!double.TryParse(inputs[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out scale))
                    {
                        Console.Error.WriteLine("error: SCALE is not a number: " + inputs[2]);
                        return 2;
                    }
                    VrmlImport vrml = new VrmlImport(false);
                    importer = vrml;
                    start = () => vrml.AsynchronousReadVrmlFile(inputs[0], inputs[1], scale);
                    break;
                case "dwg":
                    OpenDWGImport dwg = new OpenDWGImport(false);
                    importer = dwg;
                    start = () => dwg.AsynchronousReadRealDWGFile(inputs[0]);
                    break;
                case "gtc":
                    GraitecImport gtc = new GraitecImport(false);
                    importer = gtc;
                    start = () => gtc.AsynchronousReadGtcFile(inputs[0]);
                    break;
                case "bswx":
                    BswxImport bswx = new BswxImport(false);
                    importer = bswx;
                    start = () => bswx.AsynchronousReadBswxFile(inputs[0]);
                    break;
                case "bimshare":
                    BIMSharedImport bimshare = new BIMSharedImport(false);
                    importer = bimshare;
                    start = () => bimshare.AsynchronousReadBswxFile(inputs[0]);
                    break;
                case "imodel":
                    IModelImport imodel = new IModelImport(false);
                    importer = imodel;
                    start = () => imodel.AsynchronousReadIModel(inputs[0]);
                    break;
                default:
                    Console.Error.WriteLine("unknown format: " + args[0]);
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
            try
            {
                // The cast to the nullable type gives both branches one type; with no options file
                // the importer gets null.
                importer.SelectionResult = optionsFile == null ? (ImportSelectionResult?)null : ReadOptions(optionsFile);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error in " + optionsFile + ": " + ex.Message);
                return 2;
            }

            ImportResult result = Run(importer, start);
            // The error message is checked first, so a result carrying both a message and a
            // document still counts as failed.
            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                Console.Error.WriteLine("error: " + result.ErrorMessage);
                return 1;
            }
            if (result.Document == null)
            {
                // The importer has reported why on the error console.
                return 1;
            }
            Print(result.Document, list);
            if (cellBeams)
            {
                RunCellBeams(result.Document);
            }
            if (exportKmz)
            {
                // The export's own dialog asks for the KMZ path, owned by a hidden host form.
                using (Form host = new Form())
                {
                    ContainerControl control = new ContainerControl { Parent = host };
                    Console.WriteLine(new GoogleEarthExport(control, result.Document).ExportDocument() ? "kmz export done" : "kmz export not written");
                }
            }
            if (exportStrumx)
            {
                // Without OUT the parameterless ExportDocument is used; an exception here ends
                // with code 1 after the model summary has already been printed.
                StrumxExporter exporter = new StrumxExporter(result.Document);
                try
                {
                    if (strumxFile == null)
                        exporter.ExportDocument();
                    else
                        exporter.ExportDocument(strumxFile);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("error: " + ex.Message);
                    return 1;
                }
                Console.WriteLine("strumx export done");
            }
            return 0;
        }

        /// <summary>
        /// Starts the read and waits for the worker's result. Without a synchronisation context the worker raises
        /// RunWorkerCompleted on a pool thread.
        /// </summary>
        internal static ImportResult Run(BaseImport importer, Action start)
        {
            // Written by the handler on the worker's completion thread and read only after WaitOne
            // returns, which orders the write before the read.
            ImportResult result = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // Subscribed before start() runs, so a read that finishes at once still signals
                // the event.
                importer.BackgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    result = (ImportResult)e.Result;
                    done.Set();
                };
                start();
                done.WaitOne();
            }
            return result;
        }

        /// <summary>
        /// Lines "Name=Value" set the options' fields (bools; colours by name or #RRGGBB). Fields not named import
        /// everything and keep the file's colours and display settings.
        /// </summary>
        internal static ImportSelectionResult ReadOptions(string file)
        {
            // Held as object so every FieldInfo.SetValue below writes into this one boxed
            // instance; a value-type local would be boxed afresh on each call and lose the writes.
            // The cast on return unboxes the result.
            object options = new ImportSelectionResult();
            // Every public bool field starts true, so a flag the file doesn't name stays on;
            // non-bool fields keep their defaults.
            foreach (FieldInfo field in typeof(ImportSelectionResult).GetFields().Where(x => x.FieldType == typeof(bool)))
            {
                field.SetValue(options, true);
            }
            // Lines without "=" are skipped, so blank lines are allowed; splitting at the first
            // "=" only keeps later ones in the value, e.g. "A = b=c" gives name "A" and value
            // "b=c" after trimming. A name given twice keeps its last value.
            foreach (string[] nameValue in File.ReadAllLines(file).Where(x => x.Contains("=")).Select(x => x.Split(new[] { '=' }, 2)))
            {
                FieldInfo field = typeof(ImportSelectionResult).GetField(nameValue[0].Trim());
                if (field == null)
                {
                    throw new ArgumentException("unknown import option: " + nameValue[0]);
                }
                string value = nameValue[1].Trim();
                // Any field that isn't bool is taken to hold a colour, so "Red" or "#FF8000" go
                // through ColorTranslator.FromHtml; bool.Parse accepts "true" or "False" but
                // rejects "1".
                field.SetValue(options, field.FieldType == typeof(bool) ? bool.Parse(value) : (object)ColorTranslator.FromHtml(value));
            }
            return (ImportSelectionResult)options;
        }

        static void Print(StruWalkerDocument document, bool list)
        {
            foreach (StruWalkerModel model in document.Models)
            {
                Box bounds = model.BoundingBox;
                Console.WriteLine("model {0} ({1})", model.Name, model.Source);
                // Counts appends a breakdown by body type, e.g. types A, A, B give " (A 2, B 1)",
                // and nothing at all for an empty model.
                Console.WriteLine("  entities: {0}{1}", model.Entities.Count, Counts(model.Entities.Select(BodyTypeOf)));
                Console.WriteLine("  assemblies: {0}", model.Assemblies.Count);
                Console.WriteLine("  grid lines: {0}", model.Grid.Lines.Count);
                Console.WriteLine("  clashes: {0}{1}", model.Clashes.Count, Counts(model.Clashes.Select(x => x.Type)));
                // A box that is not defined prints "none" instead of its two corners.
                Console.WriteLine("  bounding box: {0}", bounds.IsDefined ? bounds.MinPoint + " - " + bounds.MaxPoint : "none");
                if (list)
                {
                    foreach (Entity entity in model.Entities)
                    {
                        // Body attributes are listed before the entity's own, so a key set on both
                        // appears twice; ToHtml gives a named colour's name, else #RRGGBB.
                        Console.WriteLine("  {0} {1}: {2}", BodyTypeOf(entity), ColorTranslator.ToHtml(entity.DisplayColor), string.Join(", ", entity.Body.Attributes.Concat(entity.Attributes)
                            .Select(x => x.Key.Name + "=" + x.Value)));
                    }
                    foreach (Assembly assembly in model.Assemblies)
                    {
                        Console.WriteLine("  assembly of {0}: {1}", assembly.Entities.Count, string.Join(", ", assembly.Attributes.Select(x => x.Key.Name + "=" + x.Value)));
                    }
                }
            }
            if (document.AdditionalSerialisedData != null)
            {
                Camera camera = document.AdditionalSerialisedData.Camera;
                Console.WriteLine("view: eye {0}, looking at {1}, up {2}, field {3} x {4}", camera.Eye, camera.LookAt, camera.Up, camera.HorizontalAngle, camera.VerticalAngle);
            }
        }

        /// <summary>
        /// The entity's "BodyType" where it has one (VRML and MBS set it there), else its body's.
        /// </summary>
        static Body.BodyType BodyTypeOf(Entity entity)
        {
            Body.BodyType type;
            return entity.GetAttribute("BodyType", out type) ? type : entity.Body.Type;
        }

        /// <summary>
        /// Runs CellBeam on each part with a DSTV (NC1) CAM file, through its assembly when it is the assembly's main
        /// part, and prints the "Dalrezo" attributes it set. A part that is not a cellular beam is reported and passed.
        /// </summary>
        internal static void RunCellBeams(StruWalkerDocument document)
        {
            foreach (StruWalkerModel model in document.Models)
            {
                // CellBeam defines the attributes it adds besides these; these the host defines.
                foreach (string key in new[] { "Dalrezo Height", "Dalrezo Cell Diameter", "Dalrezo Cell Pitch", "Dalrezo Cell Offset", "Dalrezo Distance to First Cell" })
                {
                    // Each definition is added only when missing, so a model that already defines
                    // it, or a second run, gets no duplicate.
                    if (model.GetAttributeDefinition(key) == null)
                    {
                        model.AddAttributeDefinition(key, typeof(float));
                    }
                }
                // The start stands for the viewer, which numbers its parts: CellBeam acts only on a part with an int "ID".
                if (model.GetAttributeDefinition("ID") == null)
                {
                    model.AddAttributeDefinition("ID", typeof(int));
                }
                int id;
                // The next free ID is the highest existing int "ID", with parts lacking one
                // counting as 0 and an empty model giving 0; e.g. IDs 3 and 7 plus two unnumbered
                // parts make nextId 7, and those two parts get 8 and 9.
                int nextId = model.Entities.Select(x => x.GetAttribute("ID", out id) ? id : 0).DefaultIfEmpty().Max();
                foreach (Entity part in model.Entities.Where(x => !x.GetAttribute("ID", out id)))
                {
                    part.SetAttribute("ID", ++nextId);
                }
                // Iterates a copy, so the loop is unaffected if the cell-beam calls change the
                // model's entity list.
                foreach (Entity part in model.Entities.ToList())
                {
                    string name = Path.GetFileName(part.GetCamFileName());
                    // Path.GetFileName passes a null CAM name through as null; otherwise the
                    // extension must start with ".nc" in any case, so "B12.nc1" and "B12.NC" pass
                    // while "B12.dxf" or a name without extension is skipped.
                    if (name == null || !Path.GetExtension(name).StartsWith(".nc", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    Assembly assembly = part.ParentAssembly;
                    CellBeam cellBeam;
                    try
                    {
                        // A part that its assembly names as main part is analysed with the whole
                        // assembly; a loose part or a secondary one is analysed alone.
                        cellBeam = assembly != null && new AssemblyWelding(assembly).GetMainPart(assembly) == part ? new CellBeam(assembly) : new CellBeam(part);
                        cellBeam.SetBimReviewAttributes();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("cell beam {0}: not a cellular beam: {1}", name, ex.Message);
                        continue;
                    }
                    // A tidy-up failure is kept, not thrown, so the attributes already set are
                    // still printed before the failure is reported.
                    string tidyUpError = null;
                    try
                    {
                        CellBeamExtractor.CellProperties cellProperties;
                        CellBeamExtractor.BeamProperties beamProperties;
                        if (cellBeam.Extractor(out cellProperties, out beamProperties))
                        {
                            cellBeam.TidyUpMainDstvFile(cellProperties, beamProperties);
                        }
                    }
                    catch (Exception ex)
                    {
                        tidyUpError = ex.Message;
                    }
                    // Attributes with a null key are passed over; every "Dalrezo" attribute is
                    // shown, including those CellBeam defines itself.
                    string set = string.Join(", ", part.Attributes.Where(x => x.Key.Key != null && x.Key.Key.StartsWith("Dalrezo")).Select(x => x.Key.Name + "=" + Format(x.Value)));
                    Console.WriteLine("cell beam {0}: {1}", name, set.Length > 0 ? set : "no cell attributes set");
                    if (tidyUpError != null)
                    {
                        Console.WriteLine("cell beam {0}: the tidy-up of the NC1 failed: {1}", name, tidyUpError);
                    }
                }
            }
        }

        static string Format(object value)
        {
            // Int sequences are tried first, e.g. a list 1, 2, 3 prints "[1 2 3]"; a dictionary
            // prints "{key:value ...}" in its key order; anything else goes through
            // invariant-culture conversion, so 12.5 prints "12.5" and null prints an empty string.
            IEnumerable<int> indexes = value as IEnumerable<int>;
            System.Collections.IDictionary map = value as System.Collections.IDictionary;
            if (indexes != null)
                return "[" + string.Join(" ", indexes) + "]";
            if (map != null)
                return "{" + string.Join(" ", map.Keys.Cast<object>().Select(x => x + ":" + map[x])) + "}";
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        static string Counts<T>(IEnumerable<T> kinds)
        {
            // Enumerates kinds twice, once for Any and once for grouping; groups appear in the
            // order their first member occurs.
            return kinds.Any() ? " (" + string.Join(", ", kinds.GroupBy(x => x).Select(x => x.Key + " " + x.Count())) + ")" : "";
        }
    }
}
