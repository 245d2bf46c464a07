using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using StrumxDocument.Interfaces;
using TALLENEX.Shared.Graphics3D;
using TALLENEX.Shared.Utility;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// What the viewer shows: models, view settings and lights. Saved as .bswx with BinaryFormatter.
    /// </summary>
    [Serializable]
    public class StruWalkerDocument : IDocument
    {
        public StruWalkerDocument()
        {
            Models = new List<StruWalkerModel>();
            // The sun.
            Lights = new List<Light> { new DirectionalLight { LensFlare = true } };
        }

        /// <summary>
        /// Reads a .bswx file, reporting 0% before and 100% after.
        /// </summary>
        public static StruWalkerDocument DeserializeFromFile(string fileName, BackgroundWorker worker)
        {
            worker.ReportProgress(0, string.Empty);
            StruWalkerDocument document;
            using (FileStream stream = File.OpenRead(fileName))
            {
                document = (StruWalkerDocument)new BinaryFormatter().Deserialize(stream);
            }
            worker.ReportProgress(100, string.Empty);
            return document;
        }

        /// <summary>
        /// Reads the one .bswx file a BIM share project folder holds.
        /// </summary>
        public static StruWalkerDocument DeserializeFromFolder(string folder, BackgroundWorker worker)
        {
            return DeserializeFromFile(Directory.GetFiles(folder, "*.bswx")[0], worker);
        }

        public List<StruWalkerModel> Models { get; private set; }
        public string DocumentPath { get; set; }
        public Color AxesColor { get; set; }
        public Color GridColor { get; set; }
        public Color EdgeColor { get; set; }
        public bool DisplayAxes { get; set; }
        public bool DisplayGrid { get; set; }
        public bool DisplayClashes { get; set; }
        public bool DisplayPlanes { get; set; }
        public bool GroundPlaneEnabled { get; set; }
        public bool DisplayShadows { get; set; }
        public bool DisplayReflections { get; set; }
        public bool DisplayTerrain { get; set; }
        public List<Light> Lights { get; private set; }
        public AdditionalSerialisedData AdditionalSerialisedData { get; set; }
        public UnitsOfMeasurement Units { get; set; }
        public UnitsOfMass UnitsOfMass { get; set; }

        public void AddModel(StruWalkerModel model)
        {
            Models.Add(model);
        }

        /// <summary>
        /// The file name of the document's path, without extension.
        /// </summary>
        string IDocument.Name
        {
            get { return Path.GetFileNameWithoutExtension(DocumentPath); }
        }

        IEnumerable<IModel> IDocument.Models
        {
            get { return Models; }
        }

        /// <summary>
        /// The shared BIM project the document was read from; null for a document read from a file.
        /// </summary>
        public BIMShare.BIMShareProject BIMShareProject { get; set; }
    }
}
