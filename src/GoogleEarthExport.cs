/*
 * Exports the visible entities of a StruWalker document as a Google Earth KMZ archive holding one
 * COLLADA 1.4.1 scene. ExportDocument asks for a target path, then runs ExportWorker_DoWork on a
 * BackgroundWorker while the UI thread pumps messages behind a disabled parent form. The worker
 * writes the DAE into a temporary folder beside the target, zips that folder into the KMZ, deletes
 * the folder, and opens the result in Google Earth when the registry names an installed copy. The
 * DAE is written by hand with an XmlTextWriter in a fixed order: asset, effects and materials,
 * geometries, visual scene, scene. The first two libraries return dictionaries that map each
 * distinct effect and body to its generated ID, and the scene nodes later look those IDs up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using TALLENEX.Applications.StruWalker.Controls.Forms;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Graphics3D;
using TALLENEX.Shared.Utility;
using StruMIS.BIMReview.Interop.Collada.Core.DataFlow;
using StruMIS.BIMReview.Interop.Collada.Core.Geometry;
using StruMIS.BIMReview.Interop.Collada.Core.Lighting;
using StruMIS.BIMReview.Interop.Collada.Core.Scene;
using StruMIS.BIMReview.Interop.Collada.Core.TechniqueCommon;
using StruMIS.BIMReview.Interop.Collada.Core.Transform;
using StruMIS.BIMReview.Interop.Collada.Enums;
using StruMIS.BIMReview.Interop.Collada.FX.Effects;
using StruMIS.BIMReview.Interop.Collada.FX.Materials;
using StruMIS.BIMReview.Interop.Collada.FX.Profiles.COMMON;
using StruMIS.BIMReview.Interop.Collada.FX.Rendering;
using StruMIS.BIMReview.Interop.Collada.FX.TechniqueCommon;
using StruMIS.BIMReview.Interop.Collada.Types;
using TALLENEX.Shared.StruCad;
using TALLENEX.Shared.Utility;

namespace TALLENEX.Applications.StruWalker.Controls
{
    public class GoogleEarthExport : BaseExport
    {
        /// <summary>
        /// Registry key under HKEY_LOCAL_MACHINE whose InstallLocation value is combined with the
        /// client executable's relative path to find Google Earth after the KMZ is built.
        /// </summary>
        const string KeyPath = @"Software\Google\Google Earth Plus\";
        const string KeyValueName = @"InstallLocation";
        const string GoogleEarthExeName = @"client\googleearth.exe";

        /// <summary>
        /// File extensions used to name the inner scene file and the final archive; only the
        /// COLLADA and zipped forms are used by the export path.
        /// </summary>
        public static readonly string ColladaExtension = ".dae";
        public static readonly string KMLExtension = ".kml";
        public static readonly string ZippedKMLExtension = ".kmz";

        /// <summary>
        /// Decimal places kept when vertex, normal and transform values are rounded before being
        /// written, e.g. 1.23456789 becomes 1.234568.
        /// </summary>
        public static readonly int ColladaDigits = 6;

        /// <summary>
        /// Owning control; its ParentForm is disabled during the export and its parent's parent
        /// form owns the activity indicator.
        /// </summary>
        private ContainerControl mStruWalkerControl;
        private StruWalkerDocument mStruWalkerDocument;

        /// <summary>
        /// Keeps the control and document for a later ExportDocument call; nothing is read or
        /// written until then.
        /// </summary>
        public GoogleEarthExport(ContainerControl struwalkerControl, StruWalkerDocument struwalkerDocument)
        {
            this.mStruWalkerControl = struwalkerControl;
            this.mStruWalkerDocument = struwalkerDocument;
        }

        /// <summary>
        /// Returns false when the dialog is cancelled or the worker reports an error, and true once
        /// the worker has finished without one.
        /// </summary>
        public override bool ExportDocument()
        {
            using (GoogleEarthExportForm saveForm = new GoogleEarthExportForm(mStruWalkerDocument))
            {
                if (saveForm.ShowDialog(mStruWalkerControl.ParentForm) == DialogResult.OK)
                {
                    // Caption for the progress and error dialogs; when product data is loaded, any
                    // "bim-review" in it (case-insensitive) becomes the product name.
                    string pluginInfo = StruCadSystemStrings.ExportingStruWalkerCaption;

                    if (ProductData.Initialised)
                    {
                        pluginInfo = pluginInfo.Replace("bim-review", ProductData.ProductName, StringComparison.InvariantCultureIgnoreCase);
                    }

                    using (ActivityIndicatorForm activityIndicator = new ActivityIndicatorForm(StruCadSystemStrings.SavingCaption, pluginInfo))
                    {
                        // The parent form is disabled for the whole run so no other command can
                        // start while the worker is writing the document.
                        mStruWalkerControl.ParentForm.Enabled = false;
                        activityIndicator.Show(mStruWalkerControl.ParentForm.ParentForm);
                        System.ComponentModel.BackgroundWorker exportWorker = new System.ComponentModel.BackgroundWorker();
                        // ExportWorker_DoWork runs on a thread-pool thread, so it gets the path
                        // and document only through the argument list built below.
                        exportWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(ExportWorker_DoWork);
                        Exception exportError = null;
                        bool exportCompleted = false;
                        // BackgroundWorker posts RunWorkerCompleted back to the UI thread's
                        // message queue; the DoEvents calls in the wait loop below are what let
                        // this handler run and set exportCompleted, and e.Error carries any
                        // exception thrown by DoWork.
                        exportWorker.RunWorkerCompleted += (sender, e) => { exportError = e.Error; exportCompleted = true; };

                        // Argument order is fixed: index 0 is the KMZ path and index 1 is the
                        // document, matching the casts at the top of ExportWorker_DoWork.
                        List<object> arguments = new List<object>();
                        arguments.Add(saveForm.KMZFileLocation);
                        arguments.Add(mStruWalkerDocument);

                        exportWorker.RunWorkerAsync(arguments);

                        // The UI thread polls for the worker's completion instead of blocking on it,
                        // pumping messages every 10 ms so the activity indicator keeps painting while
                        // the parent form stays disabled.
                        while (!exportCompleted)
                        {
                            System.Threading.Thread.Sleep(10);
                            Application.DoEvents();
                        }
                        // Re-enabled before the error check so the form is usable again whether or
                        // not the export succeeded.
                        mStruWalkerControl.ParentForm.Enabled = true;
                        mStruWalkerControl = null;
                        // An error in the worker means no KMZ was written: it is reported, not shown as done.
                        if (exportError != null)
                        {
                            ErrorHandler.Instance.ReportErrorMessageBoxNoLog(pluginInfo, exportError, ErrorHandler.ErrorLevel.Error);
                            return false;
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The temporary folder is named after the target file without its extension and created
        /// next to it. For a chosen path C:\out\My Model.kmz it gives the folder C:\out\My Model,
        /// the scene C:\out\My Model\My_Model.dae and the archive C:\out\My Model.kmz. Any
        /// exception thrown here reaches ExportDocument through the worker's completed event.
        /// </summary>
        private void ExportWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            List<object> arguments = e.Argument as List<object>;
            string kmzFileName = arguments[0] as string;
            StruWalkerDocument document = arguments[1] as StruWalkerDocument;
            
            string kmzTempOutputFolder = Path.Combine(Path.GetDirectoryName(kmzFileName), Path.GetFileNameWithoutExtension(kmzFileName));
            // CreateDirectory succeeds when the folder already exists; every file in it is
            // archived below, and the folder is then deleted with its contents.
            Directory.CreateDirectory(kmzTempOutputFolder);

            Exception writeError;
            // Spaces in the DAE name become underscores, so the part URI built from the file name
            // further down contains none.
            if (ManualWriteColladaFile(Path.Combine(kmzTempOutputFolder, Path.GetFileNameWithoutExtension(kmzFileName).Replace(' ', '_') + GoogleEarthExport.ColladaExtension), document, out writeError))
            {
                // The archive name is the folder path plus ".kmz", so it always ends in that
                // extension even if the dialog returned another one.
                string zipFileName = kmzTempOutputFolder + GoogleEarthExport.ZippedKMLExtension;

                // Any existing file of that name is removed first, so OpenOrCreate below always
                // starts an empty package rather than adding parts to an old one.
                if (File.Exists(zipFileName))
                {
                    File.Delete(zipFileName);
                }
                using (Package zip = Package.Open(zipFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    foreach (string fileToArchive in Directory.GetFiles(kmzTempOutputFolder))
                    {
                        // Each file becomes a root-level part named after it; CreatePart throws if
                        // two files map to the same part name.
                        Uri partUriDocument = new Uri("/" + Path.GetFileName(fileToArchive), UriKind.Relative);
                        // Every part is declared as text/xml and stored with normal compression.
                        PackagePart packagePart = zip.CreatePart(partUriDocument, "text/xml", CompressionOption.Normal);

                        // The whole file is read into memory and copied into the part stream in
                        // one write.
                        byte[] dae = File.ReadAllBytes(fileToArchive);
                        packagePart.GetStream().Write(dae, 0, dae.Length);
                    }
                    zip.Close();
                }
                // The temporary folder is removed only after the package is closed, since the
                // parts are copied from the files in it.
                Directory.Delete(kmzTempOutputFolder, true);

                string googleEarthInstallPath = string.Empty;

                // The last argument and the ref parameter follow RegistryAccess's own contract;
                // when the lookup fails, no program is started and the export still counts as
                // successful.
                if (RegistryAccess.GetValue<string>(RegistryAccess.RegistryRoot.LocalMachine, KeyPath, KeyValueName, false, ref googleEarthInstallPath))
                {
                    string googleEarthExeFileLocation = Path.Combine(googleEarthInstallPath, GoogleEarthExeName);

                    if (File.Exists(googleEarthExeFileLocation))
                    {
                        // The archive path is wrapped in quotes so a path containing spaces
                        // reaches Google Earth as a single argument.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(googleEarthExeFileLocation, "\"" + zipFileName + "\""));
                    }
                }
            }
            else
            {
                // When writing the scene fails, the partial folder is still removed so no stray
                // DAE is left next to the chosen file, and the write's error ends the export.
                Directory.Delete(kmzTempOutputFolder, true);
                throw writeError;
            }
        }

        /// <summary>
        /// This method manually writes the dae format file.
        /// </summary>
        private bool ManualWriteColladaFile(string fileName, StruWalkerDocument document, out Exception writeError)
        {
            // writeError stays null on success; any exception raised while writing is caught,
            // stored here, and turned into a false return.
            writeError = null;
            try
            {
                // The file name without extension (for example My_Model) prefixes the library and
                // scene IDs written below.
                string documentName = Path.GetFileNameWithoutExtension(fileName);

                using (XmlTextWriter xmlWriter = new XmlTextWriter(fileName, Encoding.UTF8))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("COLLADA");
                    // The COLLADA 1.4.1 schema namespace and version go on the root element;
                    // readers depend on both to interpret the file.
                    xmlWriter.WriteAttributeString("xmlns", "http://www.collada.org/2005/11/COLLADASchema");
                    xmlWriter.WriteAttributeString("version", "1.4.1");

                    WriteColladaAsset(xmlWriter);

                    // Entities of every model are flattened and hidden ones dropped; this same
                    // filtered sequence feeds all three library writers, so every entity placed in
                    // the scene has its effect and body registered.
                    IEnumerable<Entity> documentEntities = document.Models.SelectMany(model => model.Entities).Where(entity => !entity.Hidden);

                    // Libraries are written in dependency order: the effect-to-material map must
                    // exist before geometries and nodes are written, and the body-to-geometry map
                    // before the visual scene refers to it.
                    Dictionary<EntityEffect, string> effectMaterialIDs = WriteLibraryEffectsAndMaterials(xmlWriter, documentName, documentEntities);
                    Dictionary<Body, string> bodyGeometryIDs = WriteLibraryGeometries(xmlWriter, documentName, documentEntities, effectMaterialIDs);
                    string sceneID = WriteLibraryVisualScene(xmlWriter, documentEntities, documentName, effectMaterialIDs, bodyGeometryIDs);

                    // The scene element instantiates the visual scene by fragment URL, e.g.
                    // "#My_Model-StruWalkerScene".
                    xmlWriter.WriteStartElement("scene");
                    xmlWriter.WriteStartElement("instance_visual_scene");
                    xmlWriter.WriteAttributeString("url", "#" + sceneID);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    
                    // Closes the COLLADA root; the using block then disposes the writer.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();

                    xmlWriter.Flush();
                    xmlWriter.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                writeError = ex;
                return false;
            }
        }

        /// <summary>
        /// Writes the asset header. Creation and modified times use the round-trip "o" format of
        /// the local clock, and the units declare one model unit as 0.001 metre with Z pointing up.
        /// </summary>
        private void WriteColladaAsset(XmlTextWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("asset");
            xmlWriter.WriteElementString("created", DateTime.Now.ToString("o"));
            xmlWriter.WriteElementString("modified", DateTime.Now.ToString("o"));

            xmlWriter.WriteStartElement("unit");
            xmlWriter.WriteAttributeString("meter", "0.001");
            xmlWriter.WriteAttributeString("name", "millimeter");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteElementString("up_axis", "Z_UP");

            xmlWriter.WriteStartElement("contributor");
            // Falls back to a fixed tool name when product data has not been initialised.
            xmlWriter.WriteElementString("authoring_tool", ProductData.Initialised ? ProductData.ProductName : "BIMReview");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            xmlWriter.Flush();
        }

        /// <summary>
        /// Collects the distinct colour and transparency pairs of the entities and writes one
        /// effect and one material for each, paired by index: entry i gets Effect-i and a
        /// Material-i whose instance_effect points to #Effect-i. The returned map goes from each
        /// pair to its material ID and is used when scene nodes bind materials.
        /// </summary>
        private Dictionary<EntityEffect, string> WriteLibraryEffectsAndMaterials(XmlTextWriter xmlWriter, string documentName, IEnumerable<Entity> documentEntities)
        {
            Dictionary<EntityEffect, string> effectMaterialIDs = new Dictionary<EntityEffect, string>();

            // Distinct relies on EntityEffect's equality, so two entities share an effect exactly
            // when their pairs compare equal. The sequence is lazy: Count and each ElementAt call
            // run the Select and Distinct again over the entities.
            IEnumerable<EntityEffect> effects = documentEntities.Select(entity => new EntityEffect() { Color = entity.DisplayColor, Transparency = entity.Transparency }).Distinct();

            xmlWriter.WriteStartElement("library_effects");

            string effectLibraryID = documentName + "-Effects";
            xmlWriter.WriteAttributeString("id", effectLibraryID);
            xmlWriter.WriteAttributeString("name", effectLibraryID);

            // With no visible entities the count is zero and both libraries are written empty.
            int effectCount = effects.Count();

            for (int i = 0; i < effectCount; i++)
            {
                xmlWriter.WriteStartElement("effect");

                string effectID = string.Format("Effect-{0}", i);

                xmlWriter.WriteAttributeString("id", effectID);
                xmlWriter.WriteAttributeString("name", effectID);

                WriteEffectProfile(xmlWriter, effects.ElementAt(i));

                xmlWriter.WriteEndElement();

                // The writer is flushed at i = 0, 100, 200 and so on, pushing buffered XML to the
                // file during long runs.
                if (i % 100 == 0)
                {
                    xmlWriter.Flush();
                }
            }
            xmlWriter.WriteEndElement();
            xmlWriter.Flush();

            xmlWriter.WriteStartElement("library_materials");

            string materialLibraryID = documentName + "-Materials";
            xmlWriter.WriteAttributeString("id", materialLibraryID);
            xmlWriter.WriteAttributeString("name", materialLibraryID);

            // Reuses the same index order as the effect loop, so Material-i and Effect-i always
            // describe the same pair.
            for (int i = 0; i < effectCount; i++)
            {
                xmlWriter.WriteStartElement("material");

                string materialID = string.Format("Material-{0}", i);

                xmlWriter.WriteAttributeString("id", materialID);
                xmlWriter.WriteAttributeString("name", materialID);

                xmlWriter.WriteStartElement("instance_effect");
                xmlWriter.WriteAttributeString("url", string.Format("#Effect-{0}", i));
                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                // Add throws on a duplicate key; the keys come from the Distinct sequence above,
                // so each key appears once.
                effectMaterialIDs.Add(effects.ElementAt(i) ,materialID);

                if (i % 100 == 0)
                {
                    xmlWriter.Flush();
                }
            }
            xmlWriter.WriteEndElement();
            xmlWriter.Flush();

            return effectMaterialIDs;
        }

        /// <summary>
        /// Wraps the Phong shading in the COMMON profile with a technique whose sid is "COMMON".
        /// </summary>
        private void WriteEffectProfile(XmlTextWriter xmlWriter, EntityEffect entityEffect)
        {
            xmlWriter.WriteStartElement("profile_COMMON");

            xmlWriter.WriteStartElement("technique");
            xmlWriter.WriteAttributeString("sid", "COMMON");

            WritePhongElement(xmlWriter, entityEffect);

            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes fixed black emission and ambient colours, a fixed grey specular colour and a
        /// white transparent colour. Only the diffuse colour and the transparency value depend on
        /// the entity.
        /// </summary>
        private void WritePhongElement(XmlTextWriter xmlWriter, EntityEffect entityEffect)
        {
            xmlWriter.WriteStartElement("phong");

            xmlWriter.WriteStartElement("emission");
            xmlWriter.WriteElementString("color", "0.0 0.0 0.0 1");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("ambient");
            xmlWriter.WriteElementString("color", "0.0 0.0 0.0 1");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("diffuse");
            // Each 0 to 255 channel is scaled to 0 to 1 and rounded to six places; for example R =
            // 128 gives 128 / 255 = 0.50196078, which is written as 0.501961. Alpha is always
            // written as 1.
            float[] diffuseColour = new float[3];
            diffuseColour[0] = (float)entityEffect.Color.R / 255.0f;
            diffuseColour[1] = (float)entityEffect.Color.G / 255.0f;
            diffuseColour[2] = (float)entityEffect.Color.B / 255.0f;

            xmlWriter.WriteElementString("color", string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} 1", Math.Round(diffuseColour[0], 6), Math.Round(diffuseColour[1], 6), Math.Round(diffuseColour[2], 6)));
            xmlWriter.WriteEndElement();


            xmlWriter.WriteStartElement("specular");
            xmlWriter.WriteElementString("color", "0.33 0.33 0.33 1");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("transparent");
            xmlWriter.WriteElementString("color", "1 1 1 1");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("transparency");
            // The entity's Transparency is read as 0..255 and inverted: 0 gives 1 and 255 gives 0.
            // The value is written with the invariant culture, as are all numbers in this file.
            xmlWriter.WriteElementString("float", (1.0f - ((float)entityEffect.Transparency / 255.0f)).ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one geometry per distinct body, named Geometry-0, Geometry-1 and so on, and
        /// returns a map from body to geometry ID. Entities that share a body reuse the same
        /// geometry and differ only in their node transform and material.
        /// </summary>
        private Dictionary<Body, string> WriteLibraryGeometries(XmlTextWriter xmlWriter, string documentName, IEnumerable<Entity> documentEntities, Dictionary<EntityEffect, string> effectMaterialIDs)
        {
            Dictionary<Body, string> bodyGeometryIDs = new Dictionary<Body, string>();

            // Distinct uses Body's equality; as with the effects, Count and ElementAt run this
            // lazy query again on each call.
            IEnumerable<Body> bodies = documentEntities.Select(entity => entity.Body).Distinct();

            xmlWriter.WriteStartElement("library_geometries");
            string geometryLibraryID = documentName + "-Geometry";
            xmlWriter.WriteAttributeString("id", geometryLibraryID);
            xmlWriter.WriteAttributeString("name", geometryLibraryID);

            int bodyCount = bodies.Count();

            for (int i = 0; i < bodyCount; i++)
            {
                xmlWriter.WriteStartElement("geometry");
                string geometryID = string.Format("Geometry-{0}", i);
                xmlWriter.WriteAttributeString("id", geometryID);
                xmlWriter.WriteAttributeString("name", geometryID);

                Body body = bodies.ElementAt(i);

                WriteMesh(xmlWriter, body, geometryID);

                xmlWriter.WriteEndElement();
                // Each finished geometry is flushed, since a single mesh can add a large block of
                // text.
                xmlWriter.Flush();

                // Add throws on a duplicate key; the keys come from the Distinct sequence, so each
                // body is added once.
                bodyGeometryIDs.Add(body, geometryID);
            }
            xmlWriter.WriteEndElement();
            xmlWriter.Flush();
            return bodyGeometryIDs;
        }

        /// <summary>
        /// Uses the body's medium-detail solid when it has one and the high-detail solid otherwise,
        /// then writes the position and normal sources, a vertices element over the positions, and
        /// the triangles that index both.
        /// </summary>
        private void WriteMesh(XmlTextWriter xmlWriter, Body body, string geometryName)
        {
            xmlWriter.WriteStartElement("mesh");

            // Positions, normals and indices below are all read from this one solid, so the
            // indices refer to its own vertex and normal lists.
            RenderableSolid entitySolid = body.HasMediumDetailSolid ? body.GetMediumDetailSolid() : body.GetHighDetailSolid();
            
            string positionsSourceName = WritePositionsSource(xmlWriter, entitySolid, geometryName);
            string normalsSourceName = WriteNormalsSource(xmlWriter, entitySolid, geometryName);

            string verticesSourceName = WriteVerticesElement(xmlWriter, geometryName, positionsSourceName);

            WriteMeshTriangles(xmlWriter, geometryName, entitySolid, verticesSourceName, normalsSourceName);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a source with ID geometryName + "-Positions" holding the solid's vertex list; it
        /// returns that ID for the vertices element to reference.
        /// </summary>
        private string WritePositionsSource(XmlTextWriter xmlWriter, RenderableSolid renderableSolid, string geometryName)
        {
            xmlWriter.WriteStartElement("source");

            string sourceName = geometryName + "-Positions";
            xmlWriter.WriteAttributeString("id", sourceName);

            List<Vector3> vertices = renderableSolid.GetSafeVerticesList();
            string arrayName = WriteVectorArray(xmlWriter, vertices, sourceName);

            WriteVectorSourceTechnique(xmlWriter, vertices.Count, arrayName);

            xmlWriter.WriteEndElement();

            return sourceName;
        }

        /// <summary>
        /// Same layout as the position source, but it reads the solid's normals and uses the ID
        /// suffix "-Normals"; the triangles refer to it directly.
        /// </summary>
        private string WriteNormalsSource(XmlTextWriter xmlWriter, RenderableSolid renderableSolid, string geometryName)
        {
            xmlWriter.WriteStartElement("source");

            string sourceName = geometryName + "-Normals";
            xmlWriter.WriteAttributeString("id", sourceName);

            List<Vector3> normals = renderableSolid.GetSafeNormalsList();
            string arrayName = WriteVectorArray(xmlWriter, normals, sourceName);

            WriteVectorSourceTechnique(xmlWriter, normals.Count, arrayName);

            xmlWriter.WriteEndElement();

            return sourceName;
        }

        /// <summary>
        /// Writes the vectors as a flat float array of X Y Z triples; the count attribute counts
        /// floats, so 8 vectors give count = 24. Each value is rounded to ColladaDigits places and
        /// formatted with the invariant culture, so the decimal separator is always a dot.
        /// </summary>
        private string WriteVectorArray(XmlTextWriter xmlWriter, List<Vector3> vectors, string name)
        {
            xmlWriter.WriteStartElement("float_array");
            string arrayName = name + "-Array";
            xmlWriter.WriteAttributeString("id", arrayName);
            xmlWriter.WriteAttributeString("count", (vectors.Count * 3).ToString());
            xmlWriter.WriteAttributeString("magnitude", "0");

            // Add a single line string of the array
            StringBuilder valueStringBuilder = new StringBuilder();

            // Every component is followed by a space, so the text ends with one trailing
            // separator, e.g. "1 0 0 0 1 0 ".
            foreach (Vector3 vectorElement in vectors)
            {
                valueStringBuilder.Append(Math.Round(vectorElement.X, GoogleEarthExport.ColladaDigits).ToString(CultureInfo.InvariantCulture));
                valueStringBuilder.Append(' ');
                valueStringBuilder.Append(Math.Round(vectorElement.Y, GoogleEarthExport.ColladaDigits).ToString(CultureInfo.InvariantCulture));
                valueStringBuilder.Append(' ');
                valueStringBuilder.Append(Math.Round(vectorElement.Z, GoogleEarthExport.ColladaDigits).ToString(CultureInfo.InvariantCulture));
                valueStringBuilder.Append(' ');
            }
            // The whole array goes out as one text node; its size grows with the vertex count of
            // the solid.
            xmlWriter.WriteValue(valueStringBuilder.ToString());
            valueStringBuilder.Remove(0, valueStringBuilder.Length);
            xmlWriter.WriteEndElement();

            return arrayName;
        }

        /// <summary>
        /// Writes the accessor that reads the float array as vectors: count is the number of
        /// vectors, not floats, and stride 3 maps each step to the X, Y and Z params. For 8 vectors
        /// the accessor has count 8 and reads 24 floats.
        /// </summary>
        private void WriteVectorSourceTechnique(XmlTextWriter xmlWriter, int count, string arrayID)
        {
            xmlWriter.WriteStartElement("technique_common");

            xmlWriter.WriteStartElement("accessor");
            xmlWriter.WriteAttributeString("count", count.ToString());
            xmlWriter.WriteAttributeString("offset", "0");
            xmlWriter.WriteAttributeString("source", "#" + arrayID);
            xmlWriter.WriteAttributeString("stride", "3");

            xmlWriter.WriteStartElement("param");
            xmlWriter.WriteAttributeString("name", "X");
            xmlWriter.WriteAttributeString("type", "float");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("param");
            xmlWriter.WriteAttributeString("name", "Y");
            xmlWriter.WriteAttributeString("type", "float");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("param");
            xmlWriter.WriteAttributeString("name", "Z");
            xmlWriter.WriteAttributeString("type", "float");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// The vertices element is the indirection that COLLADA triangles use for positions; it
        /// carries one POSITION input pointing at the positions source and returns its own ID.
        /// </summary>
        private string WriteVerticesElement(XmlTextWriter xmlWriter,string geometryName, string positionsSourceName)
        {
            xmlWriter.WriteStartElement("vertices");

            string elementID = geometryName + "-Vertices";
            xmlWriter.WriteAttributeString("id", elementID);

            xmlWriter.WriteStartElement("input");
            xmlWriter.WriteAttributeString("semantic", "POSITION");
            xmlWriter.WriteAttributeString("source", "#" + positionsSourceName);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            return elementID;
        }

        /// <summary>
        /// Writes one triangles element over the solid's index list. The VERTEX input is at offset
        /// 0 and the NORMAL input at offset 1, so each corner is a pair of indices into the p list.
        /// </summary>
        private void WriteMeshTriangles(XmlTextWriter xmlWriter, string geometryName, RenderableSolid sourceSolid, string verticesSourceName, string normalsSourceName)
        {
            List<uint> entitySolidIndices = sourceSolid.GetSafeIndicesList();

            xmlWriter.WriteStartElement("triangles");

            // The material attribute is a symbol, "Material" followed by the geometry ID;
            // WriteNodeInstanceGeometry binds the same symbol to a real material on each node.
            xmlWriter.WriteAttributeString("material", "Material" + geometryName);
            // Integer division gives the triangle count; for example 36 indices give 12 triangles,
            // and any leftover indices that do not make up a full triangle are not counted.
            xmlWriter.WriteAttributeString("count", (entitySolidIndices.Count / 3).ToString());

            xmlWriter.WriteStartElement("input");
            xmlWriter.WriteAttributeString("semantic", "VERTEX");
            xmlWriter.WriteAttributeString("source", "#" + verticesSourceName);
            xmlWriter.WriteAttributeString("offset", "0");
            xmlWriter.WriteAttributeString("set", "0");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("input");
            xmlWriter.WriteAttributeString("semantic", "NORMAL");
            xmlWriter.WriteAttributeString("source", "#" + normalsSourceName);
            xmlWriter.WriteAttributeString("offset", "1");
            xmlWriter.WriteAttributeString("set", "0");
            xmlWriter.WriteEndElement();

            StringBuilder pStringBuilder = new StringBuilder();
            // Each index is written twice, once for the vertex and once for the normal, so corner
            // k uses vertex k and normal k; indices 0 1 2 become "0 0 1 1 2 2 ". The normal list
            // must therefore be parallel to the vertex list.
            foreach (uint entityIndex in entitySolidIndices)
            {
                pStringBuilder.Append(entityIndex);
                pStringBuilder.Append(' ');
                pStringBuilder.Append(entityIndex);
                pStringBuilder.Append(' ');
            }

            xmlWriter.WriteElementString("p", pStringBuilder.ToString());
            pStringBuilder.Remove(0, pStringBuilder.Length);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a single visual scene with ID documentName + "-StruWalkerScene" holding the model
        /// and entity nodes, and returns the ID for the scene element to instantiate.
        /// </summary>
        private string WriteLibraryVisualScene(XmlTextWriter xmlWriter, IEnumerable<Entity> documentEntities, string documentName, Dictionary<EntityEffect, string> effectMaterialIDs, Dictionary<Body, string> bodyGeometryIDs)
        {
            string sceneID = documentName + "-StruWalkerScene";

            xmlWriter.WriteStartElement("library_visual_scenes");
            xmlWriter.WriteStartElement("visual_scene");

            xmlWriter.WriteAttributeString("id", sceneID);
            xmlWriter.WriteAttributeString("name", sceneID);

            WriteModelNodes(xmlWriter, documentEntities, effectMaterialIDs, bodyGeometryIDs);
            
            xmlWriter.WriteEndElement();  // "visual_scene"
            
            xmlWriter.WriteEndElement();  // "library_visual_scenes"

            return sceneID;
        }

        /// <summary>
        /// Groups the entities by parent model and writes one node per model carrying the model's
        /// transform, with the model's entities nested inside as child nodes. Groups come out in
        /// the order each model is first met among the entities.
        /// </summary>
        private void WriteModelNodes(XmlTextWriter xmlWriter, IEnumerable<Entity> documentEntities, Dictionary<EntityEffect, string> effectMaterialIDs, Dictionary<Body, string> bodyGeometryIDs)
        {
            int entityNodeCount = 0;
            foreach (var uniqueModelToEntities in documentEntities.GroupBy(entity => entity.ParentModel).Select(entityGroup => new { Model = entityGroup.First().ParentModel, Entities = entityGroup }))
            {
                // The node ID is built from the model's name plus "-Model".
                string modelNodeID = uniqueModelToEntities.Model.Name + "-Model";

                xmlWriter.WriteStartElement("node");
                xmlWriter.WriteAttributeString("id", modelNodeID);
                xmlWriter.WriteAttributeString("name", modelNodeID);

                // The transform is transposed and flattened to the 16 values of the COLLADA matrix
                // element, each rounded to ColladaDigits places and joined by single spaces with
                // no trailing separator.
                TALLENEX.Shared.Geometry.Matrix4 transform = uniqueModelToEntities.Model.ModelTransform;
                transform.Transpose();

                double[] transformArray = transform.ToArray();
                string transformValueText = string.Empty;

                foreach (double transformElement in transformArray)
                {
                    if (transformValueText == string.Empty)
                    {
                        transformValueText = Math.Round(transformElement, ColladaDigits).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        transformValueText += " " + Math.Round(transformElement, ColladaDigits).ToString(CultureInfo.InvariantCulture);
                    }
                }

                xmlWriter.WriteElementString("matrix", transformValueText);
                transformValueText = null;

                WriteEntityNodes(xmlWriter, uniqueModelToEntities.Entities.ToList(), effectMaterialIDs, bodyGeometryIDs, entityNodeCount);
                // The running count passes each group's starting number to the next group; a first
                // model with 3 entities uses Entity-0 to Entity-2, and a second with 2 uses
                // Entity-3 and Entity-4.
                entityNodeCount += uniqueModelToEntities.Entities.Count();

                xmlWriter.WriteEndElement();
                // Flushed after every model node, once its entity children have been written.
                xmlWriter.Flush();
            }
        }

        /// <summary>
        /// Writes one node per entity with the entity's own transform and an instance of its body's
        /// geometry. Because these nodes sit inside the model node, the entity transform is applied
        /// within the model transform.
        /// </summary>
        private void WriteEntityNodes(XmlTextWriter xmlWriter, List<Entity> modelEntities, Dictionary<EntityEffect, string> effectMaterialIDs, Dictionary<Body, string> bodyGeometryIDs, int firstEntityNode)
        {
            int entityCount = modelEntities.Count;

            for (int i = 0; i < entityCount; i++)
            {
                // Entity node IDs go on counting from the previous model's, so they are unique in
                // the scene.
                string entityNodeID = "Entity-" + (firstEntityNode + i).ToString();

                xmlWriter.WriteStartElement("node");
                xmlWriter.WriteAttributeString("id", entityNodeID);
                xmlWriter.WriteAttributeString("name", entityNodeID);

                Entity entityAtIndex = modelEntities[i];

                // Transposed and flattened in the same way as the model transform, so both
                // matrices are written in the same element order.
                TALLENEX.Shared.Geometry.Matrix4 transform = entityAtIndex.EntityTransform;
                transform.Transpose();
                
                double[] transformArray = transform.ToArray();
                string transformValueText = string.Empty;

                foreach (double transformElement in transformArray)
                {
                    if (transformValueText == string.Empty)
                    {
                        transformValueText = Math.Round(transformElement, ColladaDigits).ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        transformValueText += " " + Math.Round(transformElement, ColladaDigits).ToString(CultureInfo.InvariantCulture);
                    }
                }

                xmlWriter.WriteElementString("matrix", transformValueText);
                transformValueText = null;

                WriteNodeInstanceGeometry(xmlWriter, entityNodeID, entityAtIndex, effectMaterialIDs, bodyGeometryIDs);

                xmlWriter.WriteEndElement();
                
                // Flushed at i = 0, 50, 100 and so on within each model.
                if (i % 50 == 0)
                {
                    xmlWriter.Flush();
                }
            }
        }

        /// <summary>
        /// Instantiates the geometry of the entity's body and binds that geometry's material symbol
        /// to the material of the entity's colour and transparency. Both dictionary lookups throw
        /// KeyNotFoundException if the entity was not among those the library writers registered.
        /// </summary>
        private void WriteNodeInstanceGeometry(XmlTextWriter xmlWriter, string nodeName, Entity entity, Dictionary<EntityEffect, string> effectMaterialIDs, Dictionary<Body, string> bodyGeometryIDs)
        {
            xmlWriter.WriteStartElement("instance_geometry");
            xmlWriter.WriteAttributeString("url", "#" + bodyGeometryIDs[entity.Body]);

            xmlWriter.WriteStartElement("bind_material");
            xmlWriter.WriteStartElement("technique_common");

            xmlWriter.WriteStartElement("instance_material");

            // The key is built from the same two properties WriteLibraryEffectsAndMaterials used,
            // so it compares equal to the stored key for this entity's effect.
            EntityEffect entityEffect = new EntityEffect() { Color = entity.DisplayColor, Transparency = entity.Transparency };
            xmlWriter.WriteAttributeString("target", "#" + effectMaterialIDs[entityEffect]);
            // The symbol must match the triangles' material attribute written by
            // WriteMeshTriangles, which is also "Material" plus the geometry ID; otherwise the
            // material is not applied to that mesh.
            xmlWriter.WriteAttributeString("symbol", "Material" + bodyGeometryIDs[entity.Body]);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        #region Not Used

        /// <summary>
        /// Builds a COLLADA Geometry object for a body through the Collada object model instead of
        /// writing XML directly. It always reads the high-detail solid and names the geometry
        /// "Entity" plus the given index.
        /// </summary>
        private Geometry CreateColladaGeometryFromBody(Body body, int index)
        {
            RenderableSolid entitySolid = body.GetHighDetailSolid();

            Geometry entityGeometry = new Geometry();
            
            entityGeometry.ID = "Entity" + index;
            entityGeometry.Name = entityGeometry.ID;

            Mesh entityMesh = new Mesh();
            #region Source
            // Each source gets an ID derived from the geometry ID, with suffixes "-Positions",
            // "-Normals" or "-UVs".
            Source positionSource = GetEntitySolidPositionsSource(entityGeometry, entitySolid);
            Source normalSource = GetEntitySolidNormalsSource(entityGeometry, entitySolid);
            Source texcoordSource = GetEntitySolidTexCoordsSource(entityGeometry, entitySolid);
            entityMesh.Source = new Source[] { positionSource, normalSource, texcoordSource };
            #endregion

            #region Vertices
            Vertices entityVertices = new Vertices();
            entityVertices.ID = entityGeometry.ID + "-Vertices";
            InputUnshared vertexInput = new InputUnshared();
            vertexInput.Semantic = InputSemantic.POSITION;
            vertexInput.Source = "#" + positionSource.ID;
            entityVertices.Input = new InputUnshared[] { vertexInput };
            entityMesh.Vertices = entityVertices;
            #endregion

            #region Triangles
            Triangles entityTriangles = new Triangles();

            // As in WriteMeshTriangles, the triangle count is the number of indices divided by
            // three, using integer division.
            List<uint> entitySolidIndices = entitySolid.GetSafeIndicesList();
            entityTriangles.Count = entitySolidIndices.Count / 3;
            IntArrayString indexPrimitiveList = new IntArrayString();

            // Each index is written twice in one space-separated string, giving the vertex and
            // normal pair per corner; the first index starts the string with no leading space.
            foreach (uint entityIndex in entitySolidIndices)
            {
                if (string.IsNullOrEmpty(indexPrimitiveList.ValueString))
                {
                    indexPrimitiveList.ValueString = entityIndex.ToString();
                    indexPrimitiveList.ValueString += " " + entityIndex.ToString();
                }
                else
                {
                    indexPrimitiveList.ValueString += " " + entityIndex.ToString();
                    indexPrimitiveList.ValueString += " " + entityIndex.ToString();
                }
            }
            entityTriangles.P = indexPrimitiveList;

            InputShared vertexTriangleInput = new InputShared();
            vertexTriangleInput.Semantic = InputSemantic.VERTEX;
            vertexTriangleInput.Source = "#" + entityVertices.ID;
            vertexTriangleInput.Offset = 0;

            InputShared normalTriangleInput = new InputShared();
            normalTriangleInput.Semantic = InputSemantic.NORMAL;
            normalTriangleInput.Source = "#" + normalSource.ID;
            normalTriangleInput.Offset = 1;

            InputShared texcoordTriangleInput = new InputShared();
            texcoordTriangleInput.Semantic = InputSemantic.TEXCOORD;
            texcoordTriangleInput.Source = "#" + texcoordSource.ID;
            texcoordTriangleInput.Offset = 2;

            entityTriangles.Input = new InputShared[] { vertexTriangleInput, normalTriangleInput };
            entityMesh.Triangles = new Triangles[] { entityTriangles };
            #endregion

            entityGeometry.Mesh = entityMesh;

            return entityGeometry;
        }

        /// <summary>
        /// Builds the position Source: a float array with ID suffix "-Array", a count of three
        /// floats per vertex, six digits, and values rounded to six places.
        /// </summary>
        private Source GetEntitySolidPositionsSource(Geometry entityGeometry, RenderableSolid entitySolid)
        {
            Source positionSource = new Source();

            positionSource.ID = entityGeometry.ID + "-Positions";

            FloatArray positionFloatArray = new FloatArray();

            positionFloatArray.ID = positionSource.ID + "-Array";
            List<Vector3> vertices = entitySolid.GetSafeVerticesList();
            positionFloatArray.Count = vertices.Count * 3;
            positionFloatArray.Digits = 6;

            foreach (Vector3 vertexPosition in vertices)
            {
                if (string.IsNullOrEmpty(positionFloatArray.ValueString) || positionFloatArray.ValueString.Length == 0)
                {
                    positionFloatArray.ValueString = Math.Round(vertexPosition.X, positionFloatArray.Digits).ToString();
                    positionFloatArray.ValueString += " " + Math.Round(vertexPosition.Y, positionFloatArray.Digits).ToString();
                    positionFloatArray.ValueString += " " + Math.Round(vertexPosition.Z, positionFloatArray.Digits).ToString();
                }
                else
                {
                    positionFloatArray.ValueString += " " + Math.Round(vertexPosition.X, positionFloatArray.Digits).ToString();
                    positionFloatArray.ValueString += " " + Math.Round(vertexPosition.Y, positionFloatArray.Digits).ToString();
                    positionFloatArray.ValueString += " " + Math.Round(vertexPosition.Z, positionFloatArray.Digits).ToString();
                }
            }

            // The accessor counts vertices, not floats, matching the three floats per vertex
            // stored in the array.
            positionSource.TechniqueCommon = GetPositionsSourceTechnique(positionFloatArray.ID, (uint)vertices.Count);

            positionSource.FloatArray = positionFloatArray;

            vertices.Clear();

            return positionSource;
        }

        /// <summary>
        /// Same construction as the position source, applied to the solid's normals; it reuses the
        /// X, Y, Z accessor built by GetPositionsSourceTechnique.
        /// </summary>
        private Source GetEntitySolidNormalsSource(Geometry entityGeometry, RenderableSolid entitySolid)
        {
            Source normalSource = new Source();

            normalSource.ID = entityGeometry.ID + "-Normals";

            FloatArray normalFloatArray = new FloatArray();

            normalFloatArray.ID = normalSource.ID + "-Array";
            List<Vector3> normals = entitySolid.GetSafeNormalsList();
            normalFloatArray.Count = normals.Count * 3;
            normalFloatArray.Digits = 6;

            foreach (Vector3 vertexNormal in normals)
            {
                if (string.IsNullOrEmpty(normalFloatArray.ValueString) || normalFloatArray.ValueString.Length == 0)
                {
                    normalFloatArray.ValueString = Math.Round(vertexNormal.X, normalFloatArray.Digits).ToString();
                    normalFloatArray.ValueString += " " + Math.Round(vertexNormal.Y, normalFloatArray.Digits).ToString();
                    normalFloatArray.ValueString += " " + Math.Round(vertexNormal.Z, normalFloatArray.Digits).ToString();
                }
                else
                {
                    normalFloatArray.ValueString += " " + Math.Round(vertexNormal.X, normalFloatArray.Digits).ToString();
                    normalFloatArray.ValueString += " " + Math.Round(vertexNormal.Y, normalFloatArray.Digits).ToString();
                    normalFloatArray.ValueString += " " + Math.Round(vertexNormal.Z, normalFloatArray.Digits).ToString();
                }
            }

            normalSource.TechniqueCommon = GetPositionsSourceTechnique(normalFloatArray.ID, (uint)normals.Count);

            normalSource.FloatArray = normalFloatArray;

            normals.Clear();

            return normalSource;
        }

        /// <summary>
        /// Builds a texture-coordinate Source with two floats per entry, so the float count is
        /// twice the coordinate count; its accessor comes from GetTexCoordsSourceTechnique.
        /// </summary>
        private Source GetEntitySolidTexCoordsSource(Geometry entityGeometry, RenderableSolid entitySolid)
        {
            Source texcoordsSource = new Source();

            texcoordsSource.ID = entityGeometry.ID + "-UVs";

            FloatArray texCoordsFloatArray = new FloatArray();

            texCoordsFloatArray.ID = texcoordsSource.ID + "-Array";
            List<Vector2> texCoords = entitySolid.GetSafeTexCoordsList();
            texCoordsFloatArray.Count = texCoords.Count * 2;
            texCoordsFloatArray.Digits = 6;

            foreach (Vector2 texCoord in texCoords)
            {
                if (string.IsNullOrEmpty(texCoordsFloatArray.ValueString) || texCoordsFloatArray.ValueString.Length == 0)
                {
                    texCoordsFloatArray.ValueString = Math.Round(texCoord.X, texCoordsFloatArray.Digits).ToString();
                    texCoordsFloatArray.ValueString += " " + Math.Round(texCoord.Y, texCoordsFloatArray.Digits).ToString();
                }
                else
                {
                    texCoordsFloatArray.ValueString += " " + Math.Round(texCoord.X, texCoordsFloatArray.Digits).ToString();
                    texCoordsFloatArray.ValueString += " " + Math.Round(texCoord.Y, texCoordsFloatArray.Digits).ToString();
                }
            }

            texcoordsSource.TechniqueCommon = GetTexCoordsSourceTechnique(texCoordsFloatArray.ID, (uint)texCoords.Count);

            texcoordsSource.FloatArray = texCoordsFloatArray;

            texCoords.Clear();

            return texcoordsSource;
        }

        /// <summary>
        /// Creates an accessor with stride 3 and float params X, Y and Z over the given array; the
        /// count is the number of vectors.
        /// </summary>
        private TechniqueCommonSource GetPositionsSourceTechnique(string sourceId, uint count)
        {
            TechniqueCommonSource technique = new TechniqueCommonSource();

            StruMIS.BIMReview.Interop.Collada.Core.DataFlow.Accessor positionAccessor = new StruMIS.BIMReview.Interop.Collada.Core.DataFlow.Accessor();
            positionAccessor.Source = "#" + sourceId;
            positionAccessor.Count = count;
            positionAccessor.Stride = 3;

            StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter parameterPositionX = new StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter();
            parameterPositionX.Name = "X";
            parameterPositionX.Type = "float";

            StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter parameterPositionY = new StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter();
            parameterPositionY.Name = "Y";
            parameterPositionY.Type = "float";

            StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter parameterPositionZ = new StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter();
            parameterPositionZ.Name = "Z";
            parameterPositionZ.Type = "float";

            positionAccessor.Parameters = new StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter[] { parameterPositionX, parameterPositionY, parameterPositionZ };
            technique.Accessor = positionAccessor;

            return technique;
        }

        /// <summary>
        /// Creates an accessor with stride 2 and float params S and T, reading each texture
        /// coordinate as two floats.
        /// </summary>
        private TechniqueCommonSource GetTexCoordsSourceTechnique(string sourceId, uint count)
        {
            TechniqueCommonSource technique = new TechniqueCommonSource();

            StruMIS.BIMReview.Interop.Collada.Core.DataFlow.Accessor uvAccessor = new StruMIS.BIMReview.Interop.Collada.Core.DataFlow.Accessor();
            uvAccessor.Source = "#" + sourceId;
            uvAccessor.Count = count;
            uvAccessor.Stride = 2;

            StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter parameterPositionX = new StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter();
            parameterPositionX.Name = "S";
            parameterPositionX.Type = "float";

            StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter parameterPositionY = new StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter();
            parameterPositionY.Name = "T";
            parameterPositionY.Type = "float";

            uvAccessor.Parameters = new StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter[] { parameterPositionX, parameterPositionY };
            technique.Accessor = uvAccessor;

            return technique;
        }

        /// <summary>
        /// Builds an Effect object holding the same Phong values that WritePhongElement writes:
        /// black emission and ambient, diffuse taken from the display colour, 0.33 grey specular,
        /// white transparent colour, and transparency equal to one minus the given value divided by
        /// 255.
        /// </summary>
        private Effect CreateColladaEffectFromEntity(System.Drawing.Color displayColor, float entityTransparency, int index)
        {
            Effect entityEffect = new Effect();
            entityEffect.ID = string.Format("Entity{0}-Effect", index);
            entityEffect.Name =entityEffect.ID;

            ProfileCOMMON effectProfile = new ProfileCOMMON();
            TechniqueCOMMON effectTechnique = new TechniqueCOMMON();
            effectTechnique.SID = "COMMON";
            Phong effectPhong = new Phong();

            CommonColorOrTextureType phongAmbient = new CommonColorOrTextureType();
            StruMIS.BIMReview.Interop.Collada.Core.Lighting.Color ambientColor = new StruMIS.BIMReview.Interop.Collada.Core.Lighting.Color();
            ambientColor.ValueString = "0.000000 0.000000 0.000000 1";
            phongAmbient.Color = ambientColor;
            effectPhong.Ambient = phongAmbient;

            CommonColorOrTextureType phongDiffuse = new CommonColorOrTextureType();
            StruMIS.BIMReview.Interop.Collada.Core.Lighting.Color diffuseColor = new StruMIS.BIMReview.Interop.Collada.Core.Lighting.Color();
            float[] diffuseColourArray = new float[3];
            diffuseColourArray[0] = (float)displayColor.R / 255.0f;
            diffuseColourArray[1] = (float)displayColor.G / 255.0f;
            diffuseColourArray[2] = (float)displayColor.B / 255.0f;

            diffuseColor.ValueString = string.Format("{0} {1} {2} 1", Math.Round(diffuseColourArray[0], 6), Math.Round(diffuseColourArray[1], 6), Math.Round(diffuseColourArray[2], 6));
            phongDiffuse.Color = diffuseColor;
            effectPhong.Diffuse = phongDiffuse;

            CommonColorOrTextureType phongEmission = new CommonColorOrTextureType();
            StruMIS.BIMReview.Interop.Collada.Core.Lighting.Color emissionColor = new StruMIS.BIMReview.Interop.Collada.Core.Lighting.Color();
            emissionColor.ValueString = "0.000000 0.000000 0.000000 1";
            phongEmission.Color = emissionColor;
            effectPhong.Emission = phongEmission;

            CommonColorOrTextureType phongSpecular = new CommonColorOrTextureType();
            StruMIS.BIMReview.Interop.Collada.Core.Lighting.Color specularColor = new StruMIS.BIMReview.Interop.Collada.Core.Lighting.Color();
            specularColor.ValueString = "0.330000 0.330000 0.330000 1";
            phongSpecular.Color = specularColor;
            effectPhong.Specular = phongSpecular;

            CommonColorOrTextureType phongTransparent = new CommonColorOrTextureType();
            StruMIS.BIMReview.Interop.Collada.Core.Lighting.Color transparentColor = new StruMIS.BIMReview.Interop.Collada.Core.Lighting.Color();
            transparentColor.ValueString = "1 1 1 1";
            phongTransparent.Color = transparentColor;
            effectPhong.Transparent = phongTransparent;

            CommonFloatOrParameterType phongTransparency = new CommonFloatOrParameterType();
            StruMIS.BIMReview.Interop.Collada.Types.SIDFloat transparency = new StruMIS.BIMReview.Interop.Collada.Types.SIDFloat();
            transparency.Value = 1.0f - ((float)entityTransparency / 255.0f);
            phongTransparency.Float = transparency;
            effectPhong.Transparency = phongTransparency;

            effectTechnique.Phong = effectPhong;

            effectProfile.Technique = effectTechnique;

            entityEffect.ProfileCOMMON = new ProfileCOMMON[] { effectProfile };

            return entityEffect;
        }

        /// <summary>
        /// Creates a material named "Entity" plus the index plus "-Material" whose instance effect
        /// points to the given effect's ID.
        /// </summary>
        private Material CreateColladaMaterialFromEntityEffect(int index, Effect entityEffect)
        {
            Material entityMaterial = new Material();
            entityMaterial.ID = string.Format("Entity{0}-Material", index);
            entityMaterial.Name = entityMaterial.ID;

            InstanceEffect entityMaterialEffect = new InstanceEffect();
            entityMaterialEffect.URL = "#" + entityEffect.ID;

            entityMaterial.InstanceEffect = entityMaterialEffect;
            
            return entityMaterial;
        }

        /// <summary>
        /// Fills an entity node with an instance of the given geometry, bound through a material
        /// whose symbol and target both use the given material ID, and with a matrix from the
        /// transposed transform rounded to six places.
        /// </summary>
        private void AddInstancesToEntityNode(Matrix4 transform, Node entityNode, string entityGeometryID, string entityMaterialID)
        {
            InstanceGeometry entityNodeInstanceGeometry = new InstanceGeometry();
            entityNodeInstanceGeometry.URL = "#" + entityGeometryID;

            BindMaterial entityNodeBoundMaterial = new BindMaterial();
            TechniqueCommonBindMaterial technqiueCommon = new TechniqueCommonBindMaterial();
            InstanceMaterialGeometry instanceMaterial = new InstanceMaterialGeometry();
            instanceMaterial.Symbol = entityMaterialID;
            instanceMaterial.Target = "#" + entityMaterialID;
            technqiueCommon.InstanceMaterial = new InstanceMaterialGeometry[] { instanceMaterial };
            entityNodeBoundMaterial.TechniqueCommon = technqiueCommon;
            entityNodeInstanceGeometry.BindMaterial = new BindMaterial[] { entityNodeBoundMaterial };

            Matrix entityNodeTransform = new Matrix();
            Matrix4 correctTransform = transform;
            correctTransform.Transpose();

            double[] transformArray = correctTransform.ToArray();

            foreach (double transformElement in transformArray)
            {
                if (string.IsNullOrEmpty(entityNodeTransform.ValueString))
                {
                    entityNodeTransform.ValueString = Math.Round(transformElement, 6).ToString();
                }
                else
                {
                    entityNodeTransform.ValueString += " " + Math.Round(transformElement, 6).ToString();
                }
            }

            entityNode.Matrix = new Matrix[] { entityNodeTransform };
            entityNode.InstanceGeometry = new InstanceGeometry[] { entityNodeInstanceGeometry };
        }

        #endregion
    }
}
