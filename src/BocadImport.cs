/*
 * Imports a BOCAD XML export by first reading its companion IFC file into a model, then copying
 * BOCAD part, assembly and bolt data onto that model's entities and assemblies. ReadXMLFile drives
 * the work: it reads Config for units, folder names and the IFC path, and blocks in ReadIFCFile
 * until the IFC import has produced mIfcModel. It then indexes IFC objects by GlobalId and XML
 * Part and Assembly elements by ID, and processes PartInstance, AssemblyInstance and Bolt elements
 * in that order. Part instances must come first because they fill the GUID map that assemblies and
 * bolts look up. Drawing and CNC files found on disk are attached last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.StruCad;
using System.IO;
using System.Xml.Linq;
using System.Globalization;
using TALLENEX.Shared.Utility;
using System.Threading;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// BOCAD specific import object.
    /// </summary>
    sealed class BocadImport : BaseImport
    {
    #region Fields (10) 

        /// <summary>
        /// Source of every path in the import: the XML is loaded from it, and the IFC path, model
        /// name and drawing and CNC directories are all derived from it.
        /// </summary>
        string mXMLFilePath = null;
        /// <summary>
        /// Keyed by the text of a PartInstance's or Bolt's GUID element, not by an IFC GUID.
        /// ProcessPartInstances and ProcessBolts write it; assembly Items and bolt ConnectingItems
        /// read it to find parts.
        /// </summary>
        Dictionary<string, Entity> mIdEntityMap = new Dictionary<string,Entity>();
        /// <summary>
        /// Each IFC entity is keyed by its GlobalId attribute, which PartInstance and Bolt elements
        /// match through their IfcGUID child.
        /// </summary>
        Dictionary<string, Entity> mGuidEntityMap = new Dictionary<string, Entity>();
        /// <summary>
        /// Each IFC assembly is keyed by its GlobalId attribute, which AssemblyInstance elements
        /// match through their IfcGUID child.
        /// </summary>
        Dictionary<string, Assembly> mGuidAssemblyMap = new Dictionary<string, Assembly>();
        /// <summary>
        /// Part elements keyed by their ID child and resolved through a PartInstance's BaseID. A
        /// repeated ID makes Dictionary.Add throw and ends the import.
        /// </summary>
        Dictionary<string, XElement> mIdPartElementMap = new Dictionary<string, XElement>();
        /// <summary>
        /// Assembly elements keyed by their ID child and resolved through an AssemblyInstance's
        /// BaseID. A repeated ID also throws.
        /// </summary>
        Dictionary<string, XElement> mIdAssemblyElementMap = new Dictionary<string, XElement>();

        /// <summary>
        /// Set only by IFCBackgroundWorker_RunWorkerCompleted. It becomes the model that is
        /// enriched and returned, so everything after ReadIFCFile relies on it being non-null.
        /// </summary>
        StruWalkerModel mIfcModel = null;
        /// <summary>
        /// Holds the IFC read's error from the completion handler or a caught Win32Exception, so
        /// ReadIFCFile can report it when no model arrives.
        /// </summary>
        string mIfcErrorMessage = null;
        /// <summary>
        /// Multiplies every length parsed from Part, Assembly and bolt diameter values. With inch
        /// units it is 25.4, so a Length of 10 is stored as 254.
        /// </summary>
        double mLengthScaleFactor = 1.0;
        double mAreaScaleFactor = 1.0;
        double mVolumeScaleFactor = 1.0;

        /// <summary>
        /// Some of these keys serve both as model attribute names and as XML element names, such as
        /// ID, Mark, Name, Finish, Length, Width, Depth, Revision and CamFile. Others differ from
        /// their XML source, for example Grade, which is filled from MaterialGrade or Material.
        /// </summary>
        const string IDAttributeKey = "ID";
        const string MarkAttributeKey = "Mark";
        const string GUIDAttributeKey = "GUID";
        const string IfcGUIDAttributeKey = "IFC GUID";
        const string MemberTypeAttributeKey = "Member Type";
        const string NameAttributeKey = "Name";
        const string DescriptionAttributeKey = "Description";
        const string PhaseAttributeKey = "Phase";
        const string LotAttributeKey = "Lot";
        const string MainPartAttributeKey = "Main Part";
        const string GradeAttributeKey = "Grade";
        const string ProfileAttributeKey = "Profile";
        const string FinishAttributeKey = "Finish";
        const string LengthAttributeKey = "Length";
        const string WidthAttributeKey = "Width";
        const string DepthAttributeKey = "Depth";
        const string SizeAttributeKey = "Size";
        const string DiameterAttributeKey = "Diameter";
        const string GripLengthAttributeKey = "Grip";
        const string SurfaceAreaAttributeKey = "Surface Area";
        const string WeightAttributeKey = "Weight";
        const string ExecutionClassAttributeKey = "Execution Class";
        const string RevisionAttributeKey = "Revision";
        const string BoltTypeAttributeKey = "Bolt Type";
        const string BoltCountAttributeKey = "Bolt Count";
        const string QuantityAttributeKey = "Quantity";
        const string TypeAttributeKey = "Type";
        const string FieldAttributeKey = "Field";
        const string DrawingAttributeKey = "Drawing";
        const string CamFileAttributeKey = "CamFile";
    #endregion Fields 

    #region Constructors (1) 
        static BocadImport()
        {

        }

        /// <summary>
        /// Initializes a new instance of the BocadImport class.
        /// </summary>
        /// <param name="importToExistingDocument">if set to <c>true</c> [import to existing document].</param>
        public BocadImport(bool importToExistingDocument)
            : base(importToExistingDocument)
        {
        }

        /// <summary>
        /// Initializes a new instance of the BocadImport class.
        /// </summary>
        /// <param name="importToExistingDocument">if set to <c>true</c> [import to existing document].</param>
        /// <param name="useAlternateImportHandling">if set to <c>true</c> [use alternate import handling].</param>
        public BocadImport(bool importToExistingDocument, bool useAlternateImportHandling)
            : base(importToExistingDocument, useAlternateImportHandling)
        {
        }

    #endregion Constructors 

    #region Methods (7) 

    // Protected Methods (1) 

        /// <summary>
        /// Reads in the XML file into the common data model
        /// </summary>
        protected override StruWalkerModel LoadModel()
        {
            // The model returned here is the IFC model after it has been enriched with the BOCAD
            // XML data.
            return ReadXMLFile();
        }

    // Public Methods (1) 

        /// <summary>
        /// Reads in the XML file into the common data model on a background thread.
        /// </summary>
        public void AsynchronousReadFiles()
        {
            // Uses mXMLFilePath as it already stands, so the path must have been set before this
            // is called.
            mBackgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Reads in the XML file into the common data model on a background thread.
        /// </summary>
        public void AsynchronousReadFiles(string xmlFilePath)
        {
            // The path is stored before the worker starts because ReadXMLFile reads this field on
            // the worker's thread.
            mXMLFilePath = xmlFilePath;
            mBackgroundWorker.RunWorkerAsync();
        }

    // Private Methods (5) 

        /// <summary>
        /// Reads an IFC file to the common model format.
        /// </summary>
        /// <param name="ifcFilePath">The path to the IFC file.</param>
        private void ReadIFCFile(string ifcFilePath)
        {
            try
            {
                // The IFC import uses the same import-to-existing-document flag as this import.
                IfcImport ifcImport = new IfcImport(ifcFilePath, mImportToExistingDocument);
                // The handler is subscribed before the read starts so that the completion result
                // is not missed.
                ifcImport.BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(IFCBackgroundWorker_RunWorkerCompleted);

                // The loop makes this call synchronous. It polls every 10 ms and pumps Windows
                // messages until the IFC worker is no longer busy, and only then does the null
                // check below run.
                ifcImport.AsynchronousRead();
                while (ifcImport.BackgroundWorker.IsBusy)
                {
                    System.Threading.Thread.Sleep(10);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (Win32Exception ex)
            {
                // Only Win32Exception is caught here, and its message is kept for the throw below.
                // Other exceptions propagate out of the import.
                mIfcErrorMessage = ex.Message;
            }
            // The XML is joined to the IFC model, so without one the import ends with the IFC read's error.
            if (mIfcModel == null)
                throw new InvalidDataException(mIfcErrorMessage ?? "No model read from " + ifcFilePath);
        }

        /// <summary>
        /// Takes the first model of a successful IFC import's document as mIfcModel.
        /// </summary>
        private void IFCBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null result, or one that is not an ImportResult, leaves both fields unchanged, so
            // ReadIFCFile then throws with its generic message.
            var result = e.Result as ImportResult;
            if (result != null)
            {
                // On an error message or a missing document, mIfcModel is left unchanged and the
                // error is kept for ReadIFCFile.
                if (!string.IsNullOrEmpty(result.ErrorMessage) || result.Document == null)
                {
                    mIfcErrorMessage = result.ErrorMessage;
                    return;
                }

                var document = result.Document;
                // A document with no models leaves mIfcModel null, and ReadIFCFile then fails.
                if (document.Models.Count > 0)
                    mIfcModel = document.Models[0];
            }
        }


        /// <summary>
        /// Reads an XML file to the common model format.
        /// </summary>
        private StruWalkerModel ReadXMLFile()
        {
            // Loads the whole XML document into memory. A missing file or malformed XML throws
            // here.
            var rootElement = XElement.Load(mXMLFilePath);
            if (rootElement != null)
            {
                // Default folder names, relative to the XML file's directory, used when Config or
                // its Drawings or Cam element is absent.
                string drawingDirectoryName = "Drawings";
                string cncDirectoryName = "CNC";

                // For example, Hall.xml gives the model name Hall.
                var modelName = Path.GetFileNameWithoutExtension(mXMLFilePath);

                // Descendants finds Config at any depth, taking the first in document order.
                // Assembly, Part and instance elements below are read only as direct children of
                // the root.
                var configElement = rootElement.Descendants("Config").FirstOrDefault();
                // Units, folder names and the IFC file are read only from Config. Without Config
                // the default units, Drawings and CNC folder names and IFC file apply.
                if (configElement != null)
                {
                    ProcessUnit(configElement.Element("Units"));

                    var drawingsElement = configElement.Element("Drawings");
                    // The element's text is used as a folder name or relative path and is combined
                    // with the XML directory further down.
                    drawingDirectoryName = drawingsElement != null ? drawingsElement.Value : drawingDirectoryName;

                    var camElement = configElement.Element("Cam");
                    cncDirectoryName = camElement != null ? camElement.Value : cncDirectoryName;

                    mBackgroundWorker.ReportProgress(5, StruCadSystemStrings.ExtractingGeometryCaption);

                    var ifcElement = configElement.Element("IFC");
                    // A relative IFC name from Config is resolved against the XML file's folder.
                    // Otherwise the XML path with its extension swapped is used, so Hall.xml pairs
                    // with Hall.ifc.
                    string ifcFilePath = ifcElement != null ? Path.Combine(Path.GetDirectoryName(mXMLFilePath), ifcElement.Value) : Path.ChangeExtension(mXMLFilePath, ".ifc");

                    // Blocks until the IFC import finishes and throws if it produced no model, so
                    // mIfcModel is non-null after either branch.
                    ReadIFCFile(ifcFilePath);
                }
                else
                    ReadIFCFile(Path.ChangeExtension(mXMLFilePath, ".ifc"));

                // Overrides the IFC model's source and name so that the model is labelled after
                // the BOCAD XML file.
                mIfcModel.Source = StruWalkerModel.ModelSource.Physical;
                mIfcModel.Name = modelName;

                // Definitions must exist before the Process methods below call SetAttribute with
                // these keys.
                CreateAttributeDefinitions(mIfcModel);

                mBackgroundWorker.ReportProgress(45, StruCadSystemStrings.ProcessingAttributesCaption);

                // GlobalId comes from the IFC import. Objects without it are skipped, and on a
                // duplicate GlobalId the last object seen wins.
                var attributeDefinition = mIfcModel.GetAttributeDefinitionByName("GlobalId");
                foreach (var instance in mIfcModel.Entities)
                {
                    string guid = null;
                    if (instance.Attributes.TryGetValue(attributeDefinition, ref guid))
                        mGuidEntityMap[guid] = instance;
                }
                foreach (var instance in mIfcModel.Assemblies)
                {
                    string guid = null;
                    if (instance.Attributes.TryGetValue(attributeDefinition, ref guid))
                        mGuidAssemblyMap[guid] = instance;
                }

                // Only direct children of the root are indexed, and elements with a blank or
                // missing ID are left out.
                var assembliesElement = from assemblyElement in rootElement.Elements("Assembly") select assemblyElement;
                foreach (var assemblyElement in assembliesElement)
                {
                    var idElement = assemblyElement.Element(IDAttributeKey);
                    if (idElement != null && !string.IsNullOrWhiteSpace(idElement.Value))
                        mIdAssemblyElementMap.Add(idElement.Value, assemblyElement);
                }
                var partsElement = from partElement in rootElement.Elements("Part") select partElement;
                foreach (var partElement in partsElement)
                {
                    var partIdElement = partElement.Element(IDAttributeKey);
                    if (partIdElement != null && !string.IsNullOrWhiteSpace(partIdElement.Value))
                        mIdPartElementMap.Add(partIdElement.Value, partElement);
                }

                // Progress jumps from 5 to 45 and then 50 across the IFC read and the indexing. No
                // finer steps are reported.
                mBackgroundWorker.ReportProgress(50, StruCadSystemStrings.ProcessingAttributesCaption);

                // Both directories are derived even when they do not exist. The Directory.Exists
                // checks below decide whether they are used.
                string bocadModelDirectory = Path.GetDirectoryName(mXMLFilePath);
                string drawingsDirectory = Path.Combine(bocadModelDirectory, drawingDirectoryName);
                string cncDirectory = Path.Combine(bocadModelDirectory, cncDirectoryName);

                // Must run before the assembly and bolt passes, because it fills mIdEntityMap,
                // which both of them use to find parts.
                ProcessPartInstances(rootElement.Elements("PartInstance"), drawingsDirectory, cncDirectory);
                ProcessAssemblyInstances(rootElement.Elements("AssemblyInstance"), drawingsDirectory);
                var boltElements = rootElement.Elements("Bolt");
                // When mExcludeBolts is set, Bolt elements are ignored completely: no bolt
                // entities are created and no bolt data is copied.
                if (!mExcludeBolts)
                    ProcessBolts(boltElements, mIfcModel);

                // Directory.GetFiles would throw on a missing folder, so files are attached only
                // when the folder exists.
                if (Directory.Exists(drawingsDirectory))
                    AttachDrawings(drawingsDirectory, mIfcModel);

                // These progress reports follow the work they name, 89 after drawings and 98 after
                // CAM files.
                mBackgroundWorker.ReportProgress(89, StruCadSystemStrings.AttachingDrawingsCaption);

                if (Directory.Exists(cncDirectory))
                    AttachCamFiles(cncDirectory, mIfcModel);

                mBackgroundWorker.ReportProgress(98, StruCadSystemStrings.AttachingCamFilesCaption);

                return mIfcModel;
            }

            return null;
        }

        private void ProcessUnit(XElement unitsElement)
        {
            // Any value other than exactly "Inches", including a missing Units or Length element,
            // leaves lengths unscaled as millimetres. Area and volume factors are not changed here.
            var lengthElement = unitsElement != null ? unitsElement.Element(LengthAttributeKey) : null;
            string lengthUnits = lengthElement != null ? lengthElement.Value : string.Empty;

            // Convert inches to millimeters (metric)
            if (lengthUnits == "Inches")
            {
                // There are 25.4 millimetres per inch, so a part Length of 12 becomes 304.8.
                mLengthScaleFactor = 25.4;
            }
            else
            {
                // Do not need to convert anything, since millimeters is the standard length unit in the .NET common model
                mLengthScaleFactor = 1.0;
            }
        }
        /// <summary>
        /// Processes Assembly Instance information out of the XML into the common model.
        /// </summary>
        /// <param name="assemblyInstances">The XML assembly instances.</param>
        /// <param name="drawingDirectoryPath">The directory path to where the BOCAD drawings are stored.</param>
        private void ProcessAssemblyInstances(IEnumerable<XElement> assemblyInstances, string drawingDirectoryPath)
        {
            // Each AssemblyInstance either enriches a matching IFC assembly or, when its IfcGUID
            // is missing or unmatched, creates a new assembly.
            foreach (var partinstance in assemblyInstances)
            {
                var partIFCGUIDElement = partinstance.Element("IfcGUID");
                string partIFCGUID = partIFCGUIDElement != null ? partIFCGUIDElement.Value : string.Empty;

                Assembly assembly = null;
                if (mGuidAssemblyMap.ContainsKey(partIFCGUID))
                {
                    assembly = mGuidAssemblyMap[partIFCGUID];
                }
                else
                {
                    // A new assembly is built from the part instances listed under Items. Each
                    // listed value is the instance GUID that ProcessPartInstances recorded in
                    // mIdEntityMap.
                    assembly = new Assembly(mIfcModel);

                    var partinstanceitemsElement = partinstance.Element("Items");
                    if (partinstanceitemsElement != null)
                    {
                        var partinstances = partinstanceitemsElement.Elements("PartInstance");
                        foreach (var assemblyPartinstanceElement in partinstances)
                        {
                            // Blank values and GUIDs with no processed part instance are skipped
                            // silently.
                            if (!string.IsNullOrWhiteSpace(assemblyPartinstanceElement.Value) && mIdEntityMap.ContainsKey(assemblyPartinstanceElement.Value))
                                assembly.AddEntity(mIdEntityMap[assemblyPartinstanceElement.Value]);
                        }
                    }

                    // Only newly created assemblies are added, because matched ones come from the
                    // IFC model already.
                    mIfcModel.AddAssembly(assembly);
                }

                // Stored even when empty, so every processed assembly carries the IFC GUID
                // attribute.
                assembly.SetAttribute(IfcGUIDAttributeKey, partIFCGUID);

                var baseIDElement = partinstance.Element("BaseID");
                var baseID = baseIDElement != null ? baseIDElement.Value : string.Empty;

                // Get in the part information
                if (mIdAssemblyElementMap.ContainsKey(baseID))
                {
                    // BaseID links the instance to its shared Assembly definition element, which
                    // supplies mark, name, sizes and drawing.
                    ProcessAssembly(assembly, mIdAssemblyElementMap[baseID], drawingDirectoryPath);
                }

                var GUIDElement = partinstance.Element("GUID");
                string GUID = GUIDElement != null ? GUIDElement.Value : string.Empty;
                assembly.SetAttribute(GUIDAttributeKey, GUID);

                // Phase and Lot are copied as plain strings, and a missing element stores an empty
                // string.
                GUIDElement = partinstance.Element("Phase");
                string phase = GUIDElement != null ? GUIDElement.Value : string.Empty;
                assembly.SetAttribute(PhaseAttributeKey, phase);

                GUIDElement = partinstance.Element("Lot");
                phase = GUIDElement != null ? GUIDElement.Value : string.Empty;
                assembly.SetAttribute(LotAttributeKey, phase);

                // This runs last, so a UserDefined child whose name finds an existing definition,
                // such as Phase, overwrites the value set above.
                ProcessInstanceUserAttributes(assembly, partinstance.Element("UserDefined"));
            }
        }

        private void ProcessPartInstances(IEnumerable<XElement> partinstances, string drawingDirectoryPath, string cncDirectoryPath)
        {
            // A part instance whose IfcGUID has no IFC entity is skipped entirely. It is not
            // recorded in mIdEntityMap, so assemblies and bolts cannot reference it.
            foreach (var partinstance in partinstances)
            {
                var partIFCGUIDElement = partinstance.Element("IfcGUID");
                string partIFCGUID = partIFCGUIDElement != null ? partIFCGUIDElement.Value : string.Empty;

                // Get the entity that represents the combined properties of the BOCAD part information matched to the IFC element.
                if (mGuidEntityMap.ContainsKey(partIFCGUID))
                {
                    var entity = mGuidEntityMap[partIFCGUID];
                    entity.SetAttribute(IfcGUIDAttributeKey, partIFCGUID);

                    var baseIDElement = partinstance.Element("BaseID");
                    var baseID = baseIDElement != null ? baseIDElement.Value : string.Empty;

                    // Get in the part information
                    if (mIdPartElementMap.ContainsKey(baseID))
                    {
                        // BaseID links the instance to its Part definition element, and several
                        // instances may share one Part.
                        ProcessPart(entity, mIdPartElementMap[baseID], drawingDirectoryPath, cncDirectoryPath);
                    }

                    var GUIDElement = partinstance.Element("GUID");
                    string GUID = GUIDElement != null ? GUIDElement.Value : string.Empty;
                    entity.SetAttribute(GUIDAttributeKey, GUID);

                    // Assemblies and bolts look up parts by this instance GUID, not by the IFC
                    // GUID. Part instances must therefore be processed before both. On a shared or
                    // missing GUID, the last one seen wins.
                    mIdEntityMap[GUID] = entity;

                    GUIDElement = partinstance.Element("Phase");
                    string phase = GUIDElement != null ? GUIDElement.Value : string.Empty;
                    entity.SetAttribute(PhaseAttributeKey, phase);

                    GUIDElement = partinstance.Element("Lot");
                    phase = GUIDElement != null ? GUIDElement.Value : string.Empty;
                    entity.SetAttribute(LotAttributeKey, phase);

                    // Runs after the fixed attributes, so user attributes with matching names
                    // replace them.
                    ProcessInstanceUserAttributes(entity, partinstance.Element("UserDefined"));
                }
            }
        }

        /// <summary>
        /// Walks every nested element, not only direct children, and turns each one into a string
        /// attribute, creating a definition on first sight. For example,
        /// &lt;UserDefined&gt;&lt;A&gt;1&lt;/A&gt;&lt;/UserDefined&gt; sets A to "1". A wrapping
        /// element also gets the concatenated text of its children.
        /// </summary>
        private void ProcessInstanceUserAttributes(Entity entity, XElement attributesElement)
        {
            if (attributesElement != null)
            {
                foreach (var attributeElement in attributesElement.Descendants())
                {
                    // Looks up an existing definition by the element's local name first, so
                    // definitions are shared across entities and assemblies instead of being
                    // duplicated.
                    var attributeDefinition = mIfcModel.GetAttributeDefinitionByName(attributeElement.Name.LocalName) ?? mIfcModel.AddUserAttributeDefinition(attributeElement.Name.LocalName, typeof(string));
                    entity.Attributes[attributeDefinition] = attributeElement.Value;
                }
            }
        }

        /// <summary>
        /// Same walk as the entity overload, writing to an assembly and sharing the same
        /// definitions.
        /// </summary>
        private void ProcessInstanceUserAttributes(Assembly assembly, XElement attributesElement)
        {
            if (attributesElement != null)
            {
                foreach (var attributeElement in attributesElement.Descendants())
                {
                    var attributeDefinition = mIfcModel.GetAttributeDefinitionByName(attributeElement.Name.LocalName) ?? mIfcModel.AddUserAttributeDefinition(attributeElement.Name.LocalName, typeof(string));
                    assembly.Attributes[attributeDefinition] = attributeElement.Value;
                }
            }
        }

        /// <summary>
        /// Copies a Part element's fields onto the matched IFC entity. Missing text elements become
        /// empty strings and missing sizes become 0.
        /// </summary>
        private void ProcessPart(Entity entity, XElement part, string drawingDirectoryPath, string cncDirectoryPath)
        {
            var markElement = part.Element(MarkAttributeKey);
            string mark = markElement != null ? markElement.Value : string.Empty;
            entity.SetAttribute(MarkAttributeKey, mark);

            var nameElement = part.Element(NameAttributeKey);
            var name = nameElement != null ? nameElement.Value : string.Empty;
            entity.SetAttribute(NameAttributeKey, name);

            var mainPartElement = part.Element("MainPart");
            // A missing MainPart element counts as false. bool.Parse accepts only true or false in
            // any letter case and throws on other text.
            bool mainPart = mainPartElement != null && bool.Parse(mainPartElement.Value);
            entity.SetAttribute(MainPartAttributeKey, mainPart);

            var materialGradeElement = part.Element("MaterialGrade");
            string materialGrade = materialGradeElement != null ? materialGradeElement.Value : string.Empty;
            entity.SetAttribute(GradeAttributeKey, materialGrade);

            var finishElement = part.Element(FinishAttributeKey);
            var finish = finishElement != null ? finishElement.Value : string.Empty;
            entity.SetAttribute(FinishAttributeKey, finish);

            var shapeProfileElement = part.Element("ShapeProfile");
            var shapeProfile = shapeProfileElement != null ? shapeProfileElement.Value : string.Empty;
            entity.SetAttribute(ProfileAttributeKey, shapeProfile);

            var lengthElement = part.Element(LengthAttributeKey);
            // Parsed with the invariant culture, so "1500.5" works but "1500,5" throws. The result
            // is then scaled to millimetres.
            Length length = lengthElement != null ? double.Parse(lengthElement.Value, CultureInfo.InvariantCulture) * mLengthScaleFactor : 0.0;
            entity.SetAttribute(LengthAttributeKey, length);

            var widthElement = part.Element(WidthAttributeKey);
            Length width = widthElement != null ? double.Parse(widthElement.Value, CultureInfo.InvariantCulture) * mLengthScaleFactor : 0.0;
            entity.SetAttribute(WidthAttributeKey, width);

            var depthElement = part.Element(DepthAttributeKey);
            Length depth = depthElement != null ? double.Parse(depthElement.Value, CultureInfo.InvariantCulture) * mLengthScaleFactor : 0.0;
            entity.SetAttribute(DepthAttributeKey, depth);

            var execClassElement = part.Element("ExecClass");
            var execClass = execClassElement != null ? execClassElement.Value : string.Empty;
            entity.SetAttribute(ExecutionClassAttributeKey, execClass);

            var revisionElement = part.Element(RevisionAttributeKey);
            var revision = revisionElement != null ? revisionElement.Value : string.Empty;
            entity.SetAttribute(RevisionAttributeKey, revision);

            var drawingFileElement = part.Element("DrawingFile");
            var drawingFile = drawingFileElement != null ? drawingFileElement.Value : string.Empty;

            // Set the drawing name representing the physical drawing that will be attached to the model later and noted in the body
            entity.Body.SetAttribute(DrawingAttributeKey, Path.GetFileName(drawingFile).ToLower());

            var camFileElement = part.Element(CamFileAttributeKey);
            var camFile = camFileElement != null ? camFileElement.Value : string.Empty;

            // Set the cam file name representing the physical cam file that will be attached to the model later and noted in the body
            entity.Body.SetAttribute(CamFileAttributeKey, Path.GetFileName(camFile).ToLower());
        }

        /// <summary>
        /// Assembly counterpart of ProcessPart. It sets no MainPart, grade or profile, and it
        /// stores the drawing on the assembly itself rather than on a body.
        /// </summary>
        private void ProcessAssembly(Assembly assembly, XElement assemblyElement, string drawingDirectoryPath)
        {
            var markElement = assemblyElement.Element(MarkAttributeKey);
            string mark = markElement != null ? markElement.Value : string.Empty;
            assembly.SetAttribute(MarkAttributeKey, mark);

            var nameElement = assemblyElement.Element(NameAttributeKey);
            var name = nameElement != null ? nameElement.Value : string.Empty;
            assembly.SetAttribute(NameAttributeKey, name);

            var lengthElement = assemblyElement.Element(LengthAttributeKey);
            // Lengths are parsed with the invariant culture and scaled just as for parts, and a
            // missing element gives 0.
            Length length = lengthElement != null ? double.Parse(lengthElement.Value, CultureInfo.InvariantCulture) * mLengthScaleFactor : 0.0;
            assembly.SetAttribute(LengthAttributeKey, length);

            var widthElement = assemblyElement.Element(WidthAttributeKey);
            Length width = widthElement != null ? double.Parse(widthElement.Value, CultureInfo.InvariantCulture) * mLengthScaleFactor : 0.0;
            assembly.SetAttribute(WidthAttributeKey, width);

            var depthElement = assemblyElement.Element(DepthAttributeKey);
            Length depth = depthElement != null ? double.Parse(depthElement.Value, CultureInfo.InvariantCulture) * mLengthScaleFactor : 0.0;
            assembly.SetAttribute(DepthAttributeKey, depth);

            var finishElement = assemblyElement.Element(FinishAttributeKey);
            var finish = finishElement != null ? finishElement.Value : string.Empty;
            assembly.SetAttribute(FinishAttributeKey, finish);

            var execClassElement = assemblyElement.Element("ExecClass");
            var execClass = execClassElement != null ? execClassElement.Value : string.Empty;
            assembly.SetAttribute(ExecutionClassAttributeKey, execClass);

            var revisionElement = assemblyElement.Element(RevisionAttributeKey);
            var revision = revisionElement != null ? revisionElement.Value : string.Empty;
            assembly.SetAttribute(RevisionAttributeKey, revision);

            var drawingFileElement = assemblyElement.Element("DrawingFile");
            var drawingFile = drawingFileElement != null ? drawingFileElement.Value : string.Empty;

            // Set the drawing name representing the physical drawing that will be attached to the model later
            assembly.SetAttribute(DrawingAttributeKey, Path.GetFileName(drawingFile).ToLower());
        }

        /// <summary>
        /// Each Bolt either enriches a matching IFC entity or, when its IfcGUID is unmatched, gets
        /// geometry built from its Locations axes. It then receives attributes, optional component
        /// entities and assembly membership.
        /// </summary>
        private void ProcessBolts(IEnumerable<XElement> boltInstances, StruWalkerModel model)
        {
            foreach (var bolt in boltInstances)
            {
                // Retrieve the various elements of interest
                var components = bolt.Elements("Component").ToList();

                // The capacity equals the component count and is used below as the number of
                // component solids to build, while Count tracks how many exist so far.
                var boltBrepSolids = new List<BrepSolid>(components.Count());

                var ifcGuidElement = bolt.Element("IfcGUID");
                var ifcGuid = ifcGuidElement != null ? ifcGuidElement.Value : string.Empty;

                Entity boltEntity = null;
                // A matched IFC bolt keeps its IFC geometry, and boltBrepSolids stays empty, so no
                // component entities are made for it.
                if (mGuidEntityMap.ContainsKey(ifcGuid))
                {
                    boltEntity = mGuidEntityMap[ifcGuid];
                    boltEntity.SetAttribute(IfcGUIDAttributeKey, ifcGuid);
                }
                else
                {
                    // The IFC does not contain any actual bolts, need to create the bolt geometry manually
                    var boltDiameterElement = bolt.Element("BoltDiameter");
                    // The diameter is used as given, without mLengthScaleFactor, as are the axis
                    // points. Bolt geometry therefore stays in the export's own units even for inch
                    // files; the Diameter attribute below is scaled like the other lengths.
                    var boltDiameter = boltDiameterElement != null ? double.Parse(boltDiameterElement.Value, CultureInfo.InvariantCulture) : 0.0;

                    // Without Locations, boltEntity stays null and the whole bolt, attributes
                    // included, is skipped.
                    var locationsElement = bolt.Element("Locations");
                    if (locationsElement != null)
                    {
                        BrepSolid boltBrepSolid = new BrepSolid();
                        Face circleFace = default(Face);
                        // Each Axis is one bolt position running from (x1,y1,z1) to (x2,y2,z2). A
                        // missing coordinate counts as 0.
                        var boltLocations = locationsElement.Elements("Axis").ToList();
                        for (int counter = 0; counter < boltLocations.Count; counter++)
                        {
                            var boltLocation = boltLocations[counter];

                            var x1Attribute = boltLocation.Attribute("x1");
                            var x1 = x1Attribute != null ? double.Parse(x1Attribute.Value, CultureInfo.InvariantCulture) : 0.0;
                            var y1Attribute = boltLocation.Attribute("y1");
                            var y1 = y1Attribute != null ? double.Parse(y1Attribute.Value, CultureInfo.InvariantCulture) : 0.0;
                            var z1Attribute = boltLocation.Attribute("z1");
                            var z1 = z1Attribute != null ? double.Parse(z1Attribute.Value, CultureInfo.InvariantCulture) : 0.0;

                            var x2Attribute = boltLocation.Attribute("x2");
                            var x2 = x2Attribute != null ? double.Parse(x2Attribute.Value, CultureInfo.InvariantCulture) : 0.0;
                            var y2Attribute = boltLocation.Attribute("y2");
                            var y2 = y2Attribute != null ? double.Parse(y2Attribute.Value, CultureInfo.InvariantCulture) : 0.0;
                            var z2Attribute = boltLocation.Attribute("z2");
                            var z2 = z2Attribute != null ? double.Parse(z2Attribute.Value, CultureInfo.InvariantCulture) : 0.0;

                            var boltLine = new Vector3(x1, y1, z1);
                            var boltDirectionVector = new Vector3(x2, y2, z2);
                            var boltDirection = (boltDirectionVector - boltLine).GetNormalizedCopy();

                            // The circle sits at the axis start and faces along the axis. A
                            // BoltDiameter of 20 gives a radius of 10.
                            Construct.MakeCircleFace(boltDiameter / 2, boltLine, boltDirection, out circleFace);

                            BrepSolid cylinder;
                            // Sweeping along the full axis vector gives a cylinder exactly as long
                            // as the axis.
                            Sweep.SweepFace(circleFace, boltDirectionVector - boltLine, out cylinder);

                            if (boltBrepSolids.Capacity > 0)
                            {
                                // Each component gets a cylinder twice the axis length from the
                                // same start. The first axis creates one solid per component, and
                                // later axes move their lumps into it, so 2 components with 3 axes
                                // give 2 solids of 3 lumps each.
                                for (int boltBrepCounter = 0; boltBrepCounter < boltBrepSolids.Capacity; boltBrepCounter++)
                                {
                                    BrepSolid boltExtrusion;
                                    Sweep.SweepFace(circleFace, (boltDirectionVector - boltLine) * 2.0, out boltExtrusion);

                                    if (boltBrepSolids.Count <= boltBrepCounter)
                                    {
                                        boltBrepSolids.Add(boltExtrusion);
                                    }
                                    else
                                    {
                                        boltBrepSolids[boltBrepCounter].MoveLumps(boltExtrusion);
                                    }
                                }
                            }
                            // The bolt's own solid gathers one axis-length cylinder per Axis.
                            // Locations without any Axis still yields an entity with an empty
                            // solid.
                            boltBrepSolid.MoveLumps(cylinder);
                        }

                        // Create an entity for the bolt out of the non-placement solid
                        Body boltBody = new Body(model, boltBrepSolid, false, Body.BodyType.NotSpecified);
                        boltEntity = new Entity(model, boltBody, Matrix4.Identity);
                        model.AddEntity(boltEntity);
                    }
                }

                if (boltEntity != null)
                {
                    // Populate other component information
                    var guidElement = bolt.Element("GUID");
                    // Attributes below are set for both matched and generated bolts.
                    var guid = guidElement != null ? guidElement.Value : string.Empty;
                    boltEntity.SetAttribute(GUIDAttributeKey, guid);

                    // On a GUID shared with a part instance or another bolt, including an empty
                    // one, the last one seen wins.
                    mIdEntityMap[guid] = boltEntity;

                    var nameElement = bolt.Element("Name");
                    var name = nameElement != null ? nameElement.Value : string.Empty;
                    boltEntity.SetAttribute(NameAttributeKey, name);

                    var boltDiameterElement = bolt.Element("BoltDiameter");
                    var boltDiameter = boltDiameterElement != null ? double.Parse(boltDiameterElement.Value, CultureInfo.InvariantCulture) : 0.0;
                    // Unlike the geometry, the Diameter attribute is scaled, so 0.75 in an inch
                    // file is stored as 19.05.
                    boltEntity.SetAttribute(DiameterAttributeKey, (Length)(boltDiameter * mLengthScaleFactor));

                    var boltCountElement = bolt.Element("BoltCount");
                    // int.Parse throws on non-integer text, and a missing BoltCount stores 0.
                    var boltCount = boltCountElement != null ? int.Parse(boltCountElement.Value, CultureInfo.InvariantCulture) : 0;
                    boltEntity.SetAttribute(QuantityAttributeKey, boltCount);

                    var boltTypeElement = bolt.Element("BoltType");
                    var boltType = boltTypeElement != null ? boltTypeElement.Value : string.Empty;
                    // Field is true only for the exact text Site. Any other or missing BoltType
                    // gives false.
                    boltEntity.SetAttribute(FieldAttributeKey, boltType == "Site");

                    var finishElement = bolt.Element("Finish");
                    var finish = finishElement != null ? finishElement.Value : string.Empty;
                    boltEntity.SetAttribute(FinishAttributeKey, finish);

                    var materialElement = bolt.Element("Material");
                    var material = materialElement != null ? materialElement.Value : string.Empty;
                    boltEntity.SetAttribute(GradeAttributeKey, material);

                    var boltComponentEntities = new List<Entity>();
                    // Component entities exist only for generated bolts with at least one Axis.
                    // boltBrepSolids then holds exactly one solid per component, so indexing by
                    // components.Count stays in range.
                    if (boltBrepSolids.Count > 0)
                    {
                        for (int boltCounter = 0; boltCounter < components.Count; boltCounter++)
                        {
                            Body boltComponentBody = new Body(model, boltBrepSolids[boltCounter], false, Body.BodyType.NotSpecified);
                            Entity boltComponentEntity = new Entity(model, boltComponentBody, Matrix4.Identity);

                            var boltComponent = components[boltCounter];

                            var boltComponentDescriptionAttributeElement = boltComponent.Element("Name");
                            var boltComponentDescriptionAttribute = boltComponentDescriptionAttributeElement != null ? boltComponentDescriptionAttributeElement.Value : string.Empty;
                            boltComponentEntity.SetAttribute(DescriptionAttributeKey, boltComponentDescriptionAttribute);

                            var countElement = boltComponent.Element("Count");
                            var count = countElement != null ? int.Parse(countElement.Value, CultureInfo.InvariantCulture) : 0;
                            // Quantity is the per-position Count times the number of Axis
                            // elements, so a Count of 2 with 4 axes gives 8.
                            boltComponentEntity.SetAttribute(QuantityAttributeKey, count * bolt.Element("Locations").Elements("Axis").ToList().Count);

                            boltComponentEntities.Add(boltComponentEntity);
                            model.AddEntity(boltComponentEntity);
                        }
                    }

                    // The bolt and its components join the assembly of the primary connected part,
                    // which is found by instance GUID in mIdEntityMap. A missing, blank or unknown
                    // Primary, or a part with no parent assembly, leaves them unassigned.
                    var connectingElement = bolt.Element("ConnectingItems");
                    if (connectingElement != null)
                    {
                        var primaryElement = connectingElement.Element("Primary");
                        var ifcPrimaryConnectingElementId = primaryElement != null ? primaryElement.Value : string.Empty;
                        if (!string.IsNullOrWhiteSpace(ifcPrimaryConnectingElementId))
                        {
                            if (mIdEntityMap.ContainsKey(ifcPrimaryConnectingElementId))
                            {
                                var boltConnectingEntityPartElement = mIdEntityMap[ifcPrimaryConnectingElementId];
                                if (boltConnectingEntityPartElement.ParentAssembly != null)
                                {
                                    boltConnectingEntityPartElement.ParentAssembly.AddEntity(boltEntity);
                                    
                                    foreach (var boltComponentEntity in boltComponentEntities)
                                        boltConnectingEntityPartElement.ParentAssembly.AddEntity(boltComponentEntity);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers the import's attributes on the model with their value types. The values set
        /// elsewhere use matching types: Length for sizes and diameter, bool for Main Part and
        /// Field, and int for Quantity. Every definition targets Part, although assemblies receive
        /// some of the same keys.
        /// </summary>
        private void CreateAttributeDefinitions(StruWalkerModel model)
        {
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, CamFileAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, DrawingAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, LotAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, PhaseAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, FieldAttributeKey, typeof(bool), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, TypeAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, QuantityAttributeKey, typeof(int), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, RevisionAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, ExecutionClassAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, FinishAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, ProfileAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, GradeAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, MainPartAttributeKey, typeof(bool), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, WeightAttributeKey, typeof(Mass), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, SurfaceAreaAttributeKey, typeof(Area), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, GripLengthAttributeKey, typeof(Length), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, DiameterAttributeKey, typeof(Length), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, SizeAttributeKey, typeof(Length), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, DepthAttributeKey, typeof(Length), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, WidthAttributeKey, typeof(Length), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, LengthAttributeKey, typeof(Length), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, IfcGUIDAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, GUIDAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, MarkAttributeKey, typeof(string), false);
            model.InsertAttributeDefinition((int)AttributeDefinition.AttributeTargetType.Part, IDAttributeKey, typeof(string), false);
        }

        /// <summary>
        /// Registers every .dwg, .dxf and .pdf file in the folder and its subfolders, using the
        /// full path lower-cased.
        /// </summary>
        private void AttachDrawings(string drawingDirectory, StruWalkerModel bocadModel)
        {
            var drawingFiles = GetMultipleFiles(drawingDirectory, "*.dwg|*.dxf|*.pdf");
            if (drawingFiles.Any())
            {
                foreach (string dwgFile in drawingFiles)
                {
                    bocadModel.DrawingsContainer.GetOrAddDrawingFile(dwgFile.ToLower(), DrawingFile.DrawingType.PhysicalModelDrawing);
                }
            }
        }

        /// <summary>
        /// Picks the drawing extension that occurs more often, with a tie going to .dwg and no
        /// drawings at all giving .pdf. For example, 3 dwg and 5 pdf files give .pdf. EndsWith is
        /// case-sensitive, so upper-case extensions are not counted.
        /// </summary>
        private string GetCommonDrawingFileExtension(string drawingDirectory)
        {
            var drawings = GetMultipleFiles(drawingDirectory, "*.dwg|*.pdf").ToList();

            var dwgCount = drawings.Count(file => file.EndsWith(".dwg"));
            var pdfCount = drawings.Count(file => file.EndsWith(".pdf"));

            if (dwgCount == 0)
                return ".pdf";

            if (pdfCount == 0)
                return ".dwg";

            return pdfCount > dwgCount ? ".pdf" : ".dwg";
        }

        /// <summary>
        /// Splits the filter list on '|' and runs a recursive search for each pattern,
        /// concatenating the results. A file matching two patterns would appear twice.
        /// </summary>
        private IEnumerable<string> GetMultipleFiles(string drawingDirectory, string filters)
        {
            return filters.Split('|').SelectMany(filter => Directory.GetFiles(drawingDirectory, filter, SearchOption.AllDirectories));
        }

        /// <summary>
        /// Matches .nc and any extension that begins with .nc, recursively. The directory keeps its
        /// case and only the file name is lower-cased.
        /// </summary>
        private void AttachCamFiles(string cncDirectory, StruWalkerModel bocadModel)
        {
            foreach (var camFile in Directory.GetFiles(cncDirectory, "*.nc*", SearchOption.AllDirectories))
                bocadModel.CamFileContainer.AddCamFile(Path.GetDirectoryName(camFile), Path.GetFileName(camFile).ToLower());
        }

    #endregion Methods 
    }
}
