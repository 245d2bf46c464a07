using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Graphics3D;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// The start: reads a model with the importer that FORMAT names and prints what it holds.
    /// </summary>
    static class Program
    {
        const string Usage = "usage: StruWalker.exe FORMAT INPUT... [--options FILE] [--list]";

        [STAThread]
        static int Main(string[] args)
        {
            List<string> inputs = new List<string>();
            string optionsFile = null;
            bool list = false;
            for (int i = 1; i < args.Length; ++i)
            {
                if (args[i] == "--list")
                    list = true;
                else if (args[i] == "--options" && i + 1 < args.Length)
                    optionsFile = args[++i];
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
            switch (args[0])
            {
                case "bsw":
                    BswImport bsw = new BswImport(false);
                    importer = bsw;
                    start = () => bsw.AsynchronousReadBswFile(inputs[0]);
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
                default:
                    Console.Error.WriteLine("unknown format: " + args[0]);
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
            try
            {
                importer.SelectionResult = optionsFile == null ? (ImportSelectionResult?)null : ReadOptions(optionsFile);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error in " + optionsFile + ": " + ex.Message);
                return 2;
            }

            ImportResult result = Run(importer, start);
            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                Console.Error.WriteLine("error: " + result.ErrorMessage);
                return 1;
            }
            Print(result.Document, list);
            return 0;
        }

        /// <summary>
        /// Starts the read and waits for the worker's result. Without a synchronisation context the worker raises
        /// RunWorkerCompleted on a pool thread.
        /// </summary>
        internal static ImportResult Run(BaseImport importer, Action start)
        {
            ImportResult result = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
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
            object options = new ImportSelectionResult();
            foreach (FieldInfo field in typeof(ImportSelectionResult).GetFields().Where(x => x.FieldType == typeof(bool)))
            {
                field.SetValue(options, true);
            }
            foreach (string[] nameValue in File.ReadAllLines(file).Where(x => x.Contains("=")).Select(x => x.Split(new[] { '=' }, 2)))
            {
                FieldInfo field = typeof(ImportSelectionResult).GetField(nameValue[0].Trim());
                if (field == null)
                {
                    throw new ArgumentException("unknown import option: " + nameValue[0]);
                }
                string value = nameValue[1].Trim();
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
                Console.WriteLine("  entities: {0}{1}", model.Entities.Count, Counts(model.Entities.Select(x => x.Body.Type)));
                Console.WriteLine("  assemblies: {0}", model.Assemblies.Count);
                Console.WriteLine("  grid lines: {0}", model.Grid.Lines.Count);
                Console.WriteLine("  clashes: {0}{1}", model.Clashes.Count, Counts(model.Clashes.Select(x => x.Type)));
                Console.WriteLine("  bounding box: {0}", bounds.IsDefined ? bounds.MinPoint + " - " + bounds.MaxPoint : "none");
                if (list)
                {
                    foreach (Entity entity in model.Entities)
                    {
                        Console.WriteLine("  {0} {1}: {2}", entity.Body.Type, ColorTranslator.ToHtml(entity.DisplayColor), string.Join(", ", entity.Body.Attributes.Concat(entity.Attributes)
                            .Select(x => x.Key.Name + "=" + x.Value)));
                    }
                }
            }
            if (document.AdditionalSerialisedData != null)
            {
                Camera camera = document.AdditionalSerialisedData.Camera;
                Console.WriteLine("view: eye {0}, looking at {1}, up {2}, field {3} x {4}", camera.Eye, camera.LookAt, camera.Up, camera.HorizontalAngle, camera.VerticalAngle);
            }
        }

        static string Counts<T>(IEnumerable<T> kinds)
        {
            return kinds.Any() ? " (" + string.Join(", ", kinds.GroupBy(x => x).Select(x => x.Key + " " + x.Count())) + ")" : "";
        }
    }
}
