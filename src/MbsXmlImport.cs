/*
 * Reads a steel building model from XML, given as a file path, XML text or a memory stream, and
 * turns it into a StruWalker document with one model per building. An Asynchronous entry point
 * stores the input in mInput and starts the background worker. The worker's LoadDocument then
 * reads the XML into the interop types: grids, profiles, colours, a weld table, and a tree of
 * buildings, framing systems, pieces and plates. Grids, profiles, colours and welds stay in this
 * class's fields, and the geometry step looks profiles and colours up there by name. Each plate
 * becomes a B-rep solid, drilled with its holes and slots and wrapped in an entity under a piece
 * assembly inside a framing-system assembly. Grid lines are added last, around the bounding box of
 * all the models.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using StruMIS.BIMReview.Interop.MBS;
using System.Data;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Utility;
using TALLENEX.Shared.StruCad;
using TALLENEX.Applications.Cam._3DTools;


namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// Progress is reported to the background worker as the read goes: 5 after the units, then 17,
    /// 29, 36 and 43 after each table, and 60 before the models are built.
    /// </summary>
    internal class MbsXmlImport : BaseImport
    {
        /// <summary>
        /// Files whose Version is greater than this are refused. A version of 2.5 loads, while 2.6
        /// raises VersionNotSupportedException and a message that shows both numbers.
        /// </summary>
        private const float MaxSupportedFileVersion = 2.5F;
        /// <summary>
        /// Document built by LoadDocument. CreateGridLines reads its models, so it must be set
        /// before grid lines are made.
        /// </summary>
        private StruWalkerDocument mDocument;
        /// <summary>
        /// Model of the building currently being converted. CreateDocumentModel replaces it for
        /// each building, and the plate, piece and attribute methods add to whichever model it
        /// holds at the time.
        /// </summary>
        private StruWalkerModel mModel;
        /// <summary>
        /// Input for the next LoadDocument. It is either a string holding a file path or XML text,
        /// or a MemoryStream. Any other value reads nothing, and LoadDocument then returns null.
        /// </summary>
        private object mInput;

        private int mFileVersion = 1;
        /// <summary>
        /// Set from the Units element. Exactly "Metric" gives Metric and any other text gives
        /// Imperial. It decides the 25.4 scaling of models and of plate dimensions.
        /// </summary>
        private UnitsOfMeasurement mUnits = UnitsOfMeasurement.Imperial;
        /// <summary>
        /// Grids read from GridSystem. CreateGridLines draws X grids at x = Locate and Y grids at y
        /// = Locate.
        /// </summary>
        private List<StruMIS.BIMReview.Interop.MBS.Grid> mXGrids = new List<StruMIS.BIMReview.Interop.MBS.Grid>();
        private List<StruMIS.BIMReview.Interop.MBS.Grid> mYGrids = new List<StruMIS.BIMReview.Interop.MBS.Grid>();
        /// <summary>
        /// Colours keyed by name. The first colour with a given name wins, and later ones with the
        /// same name are ignored. Pieces look up their plate colour here.
        /// </summary>
        private Dictionary<string, Color> mColours = new Dictionary<string, Color>();
        /// <summary>
        /// Profile cross sections keyed by name. A plate whose Profile names an entry here is built
        /// from that cross section instead of its own outline. A duplicate name throws on Add and
        /// fails the whole read.
        /// </summary>
        private Dictionary<string, StruMIS.BIMReview.Interop.MBS.Profile> mProfiles = new Dictionary<string, StruMIS.BIMReview.Interop.MBS.Profile>();
        /// <summary>
        /// Weld table entries keyed by id. A second entry with the same id throws and fails the
        /// read; so do two entries with no Id element, since both get 0.
        /// </summary>
        private Dictionary<Int16, StruMIS.BIMReview.Interop.MBS.WeldTableEntry> mWeldTable = new Dictionary<Int16, StruMIS.BIMReview.Interop.MBS.WeldTableEntry>();

        /// <summary>
        /// Buildings parsed from the XML. LoadDocument turns each one into a model and then clears
        /// this list.
        /// </summary>
        private List<StruMIS.BIMReview.Interop.MBS.Building> mBuildings = new List<StruMIS.BIMReview.Interop.MBS.Building>();

        public MbsXmlImport(bool importToExistingDocument)
            : base(importToExistingDocument)
        {
        }
        public MbsXmlImport(bool importToExistingDocument, bool useAlternateImportHandling)
            : base(importToExistingDocument, useAlternateImportHandling)
        { }


        /// <summary>
        /// Reads mInput into the parse tables, then builds one model per building. Null is returned
        /// when no building was read. That covers an unsupported input type, a file without
        /// Building elements, and a read that failed, since the failure handlers either clear
        /// mBuildings or return before ReadBuildings runs.
        /// </summary>
        protected override StruWalkerDocument LoadDocument()
        {
            //Load the document
            if (mInput is string)
            {
                string input = mInput.ToString();
                // A string naming an existing file is read from disk. Any other string is parsed
                // as XML text, so a mistyped path ends up in the XML parser rather than in a
                // file-not-found error.
                if (File.Exists(input))
                {
                    ReadMbsXmlFile(input);
                }
                else
                {
                    ReadMbsTextXml(input);
                }
            }
            else if (mInput is MemoryStream)
            {
                ReadMbsXmlMemoryStream((MemoryStream)mInput);
            }


            if (mBuildings.Count > 0)
            {
                mDocument = new StruWalkerDocument();
                mBackgroundWorker.ReportProgress(60, string.Empty);

                foreach (StruMIS.BIMReview.Interop.MBS.Building building in mBuildings)
                {
                    // Each building gets a new model. CreateDocumentModel also empties the
                    // building's framing system list as it converts it.
                    mDocument.AddModel(CreateDocumentModel(building)); 
                }
                // Colours are cleared only after every building has been converted, because
                // CreatePieceAssembly reads them for each plate.
                mColours.Clear();
                mBuildings.Clear();
                mDocument.Units = mUnits;
                // Mass units are always imperial here, whatever the Units element said. Grid lines
                // are created after the models because they are sized from the models' combined
                // bounding box.
                mDocument.UnitsOfMass = UnitsOfMass.Imperial;

                //Create the grid lines
                CreateGridLines();

                //Return the document
                return mDocument;
            }
            
            return null;
        }

        /// <summary>
        /// This importer only loads whole documents, so asking it for a single model throws
        /// NotSupportedException.
        /// </summary>
        protected override StruWalkerModel LoadModel()
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// mInput must be set before RunWorkerAsync, because the worker's LoadDocument reads it.
        /// The three public entry points differ only in what they store there.
        /// </summary>
        public void AsynchronousReadMbsXmlFile(string filename)
        {
            mInput = filename;
            mBackgroundWorker.RunWorkerAsync();
        }
        public void AsynchronousReadMbsTextXml(string xmlText)
        {
            mInput = xmlText;
            mBackgroundWorker.RunWorkerAsync();
        }
        public void AsynchronousReadMbsXmlMemoryStream(MemoryStream stream)
        {
            mInput = stream;
            mBackgroundWorker.RunWorkerAsync();
        }


        #region Reading File
        /// <summary>
        /// Streams the file through an XmlTextReader and loads the whole root element. The load
        /// happens outside the try block, so malformed XML is not turned into a message here; it
        /// leaves the method as an exception. Returns true when the buildings were read, and false
        /// after showing an error message.
        /// </summary>
        private bool ReadMbsXmlFile(string filename)
        {

            using (StreamReader reader = new StreamReader(filename))
            {
                using (XmlTextReader xmlReader = new XmlTextReader(reader))
                {
                    // With no resolver, DTDs and external entities named in the file are not
                    // fetched while loading.
                    xmlReader.XmlResolver = null;
                    XElement mbsProject = XElement.Load(xmlReader);

                    try
                    {
                        // The version, like every decimal in the file, is read with a point for
                        // the decimal separator whatever the culture. A required Version element
                        // that is missing or is not a number falls to the generic invalid file
                        // message.
                        float version = Convert.ToSingle(mbsProject.Element("Version").Value, CultureInfo.InvariantCulture);
                        if(version > MaxSupportedFileVersion)
                        {
                            throw new VersionNotSupportedException(version);
                        }

                        string units = mbsProject.Element("Units").Value;
                        mUnits = units=="Metric"?UnitsOfMeasurement.Metric: UnitsOfMeasurement.Imperial;
                        mBackgroundWorker.ReportProgress(5, string.Empty);

                        // The tables are read in this order, with ReadBuildings last. GridSystem,
                        // Profiles and Buildings are required elements: a missing one throws
                        // NullReferenceException into the generic handler. Colors and WeldTable
                        // may be left out.
                        ReadGridSystem(mbsProject);
                        mBackgroundWorker.ReportProgress(17, string.Empty);

                        ReadProfiles(mbsProject);
                        mBackgroundWorker.ReportProgress(29, string.Empty);

                        ReadColours(mbsProject);
                        mBackgroundWorker.ReportProgress(36, string.Empty);

                        ReadWeldTable(mbsProject);
                        mBackgroundWorker.ReportProgress(43, string.Empty);

                        ReadBuildings(mbsProject);
                        return true;
                    }
                    catch(VersionNotSupportedException ex)
                    {
                        // The caption is a format string filled with the version found and the
                        // supported maximum. Once product data is initialised, the text bim-review
                        // in it, matched in any case, is replaced by the product name.
                        string caption = StruCadSystemStrings.InvalidMBSXMLFileVersionCaption;
                        if (ProductData.Initialised)
                        {
                            caption = StruCadSystemStrings.InvalidMBSXMLFileVersionCaption.Replace("bim-review", ProductData.ProductName, StringComparison.InvariantCultureIgnoreCase);
                        }

                        ErrorHandler.Instance.ReportErrorMessageBoxNoLog(string.Format(caption, ex.VersionNumber, MaxSupportedFileVersion), null, ErrorHandler.ErrorLevel.Error);
                        return false;
                    }
                    catch(Exception )
                    {
                        // The buildings read before the failure are dropped, so no part document is built.
                        mBuildings.Clear();
                        ErrorHandler.Instance.ReportErrorMessageBoxNoLog(StruCadSystemStrings.InvalidMBSXMLFileCaption, null, ErrorHandler.ErrorLevel.Error);
                        return false;
                    }
                }
            }
        }
        #endregion
    
        /// <summary>
        /// Parses XML held in memory and reads it exactly as ReadMbsXmlFile does. As with the file
        /// path, parsing is outside the try block, so malformed text throws out of the method
        /// instead of showing the invalid file message.
        /// </summary>
        private bool ReadMbsTextXml(string xmlText)
        {
            // One leading character other than '<' is dropped, for example the U+FEFF that
            // Encoding.UTF8.GetString keeps from a byte-order mark. Only one character is removed.
            // An empty string throws InvalidOperationException from First.
            if (xmlText.First() != '<')
            {
                xmlText = xmlText.Remove(0, 1);
            }
             XElement mbsProject = XElement.Parse(xmlText);

                try
                {
                    float version = Convert.ToSingle(mbsProject.Element("Version").Value, CultureInfo.InvariantCulture);
                    if (version > MaxSupportedFileVersion)
                    {
                        throw new VersionNotSupportedException(version);
                    }

                    string units = mbsProject.Element("Units").Value;
                    mUnits = units == "Metric" ? UnitsOfMeasurement.Metric : UnitsOfMeasurement.Imperial;
                    mBackgroundWorker.ReportProgress(5, string.Empty);

                    ReadGridSystem(mbsProject);
                    mBackgroundWorker.ReportProgress(17, string.Empty);

                    ReadProfiles(mbsProject);
                    mBackgroundWorker.ReportProgress(29, string.Empty);

                    ReadColours(mbsProject);
                    mBackgroundWorker.ReportProgress(36, string.Empty);

                    ReadWeldTable(mbsProject);
                    mBackgroundWorker.ReportProgress(43, string.Empty);

                    ReadBuildings(mbsProject);
                    return true;
                }
                catch (VersionNotSupportedException ex)
                {
                    string caption = StruCadSystemStrings.InvalidMBSXMLFileVersionCaption;
                    if (ProductData.Initialised)
                    {
                        caption = StruCadSystemStrings.InvalidMBSXMLFileVersionCaption.Replace("bim-review", ProductData.ProductName, StringComparison.InvariantCultureIgnoreCase);
                    }

                    ErrorHandler.Instance.ReportErrorMessageBoxNoLog(string.Format(caption, ex.VersionNumber, MaxSupportedFileVersion), null, ErrorHandler.ErrorLevel.Error);
                    return false;
                }
                catch (Exception)
                {
                    // As in the file reader, a failure part way through drops every building
                    // already read.
                    mBuildings.Clear();
                    ErrorHandler.Instance.ReportErrorMessageBoxNoLog(StruCadSystemStrings.InvalidMBSXMLFileCaption, null, ErrorHandler.ErrorLevel.Error);
                    return false;
                }
        }

        /// <summary>
        /// Copies the stream's bytes into an array of the stream's full length, decodes them as
        /// UTF-8 and hands the text to ReadMbsTextXml. Stream input therefore follows the text
        /// path, including its leading character rule.
        /// </summary>
        private bool ReadMbsXmlMemoryStream(MemoryStream stream)
        {

            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);
            string xmlText = Encoding.UTF8.GetString(bytes);

            return ReadMbsTextXml(xmlText);
        }

        /// <summary>
        /// Builds one model for a building: a framing-system assembly per framing system, each
        /// holding a piece assembly per piece, whose plates become entities. Every model gets its
        /// own attribute definitions, and the parsed lists are emptied as they are converted.
        /// </summary>
        private StruWalkerModel CreateDocumentModel(StruMIS.BIMReview.Interop.MBS.Building building)
        {
            //Create the assembly
            mModel = new StruWalkerModel(StruWalker.Controls.StruWalkerModel.ModelSource.MBS);

            //Set it's attributes
            if (String.IsNullOrEmpty(mModel.Name))
            {
                mModel.Name = building.Name;
            }
            else
            {
                mModel.Name = mModel.Name + "," + building.Name;
            }
            if (String.IsNullOrEmpty(mModel.Identifier))
            {
                // A fresh GUID identifies the model when none is set.
                mModel.Identifier = Guid.NewGuid().ToString();
            }
            // Definitions are added before any assembly sets attributes, so that names such as "
            // ID " and "Mark" are already known to the model.
            CreateAttributeDefinitions();
            

            //Create the framing system
            foreach (StruMIS.BIMReview.Interop.MBS.FramingSystem frame in building.FramingSystems)
            {

                // The frame's attributes come straight from the parsed framing system. BodyType is
                // always Other for frames.
                Assembly frameAssembly = new Assembly(mModel);

                //And add to the root
                frameAssembly.SetAttribute(" ID ", frame.FramingSystemID);
                frameAssembly.SetAttribute("Name", frame.Name);
                frameAssembly.SetAttribute("BodyType", Body.BodyType.Other);
                frameAssembly.SetAttribute("Kind", frame.Kind);
                frameAssembly.SetAttribute("Number Of Pieces", frame.NumberOfPieces);
                frameAssembly.SetAttribute("FileAttachments", new FileListAttribute());

                if (frame.Pieces != null)
                {
                    //Create pieces and add to frame
                    foreach (StruMIS.BIMReview.Interop.MBS.Piece piece in frame.Pieces)
                    {
                        // Pieces are added to the model with this frame as their parent before the
                        // frame itself is added below.
                        CreatePieceAssembly(piece, frameAssembly);
                    }
                    frame.Pieces.Clear();
                }
                mModel.AddAssembly(frameAssembly);
            }
            building.FramingSystems.Clear();

            // Imperial models are scaled by 25.4 on every axis, the millimetres in an inch, while
            // their geometry stays in file units. Metric models keep the default scale.
            if (mUnits == UnitsOfMeasurement.Imperial)
            {
                mModel.ModelScale = 25.4 * Vector3.One;
            }
            
            return mModel;
        }

        #region Methods for Reading
        /// <summary>
        /// Reads every XGrid and YGrid under GridSystem. A missing Id, Name or Locate defaults to
        /// 0, empty or 0.0. Locate is parsed with the invariant culture, so 12.5 must be written
        /// with a point.
        /// </summary>
        private void ReadGridSystem(XElement mbsProject)
        {
            foreach (XElement xGrid in mbsProject.Element("GridSystem").Descendants("XGrid"))
            {
                var xGridEntity = new StruMIS.BIMReview.Interop.MBS.Grid();
                // Convert.ToInt16 throws OverflowException for ids outside -32768 to 32767, and
                // FormatException for text that is not a number. Either one fails the whole read.
                xGridEntity.GridID = xGrid.Element("Id") == null ? (Int16)0 : Convert.ToInt16(xGrid.Element("Id").Value);
                xGridEntity.Name = xGrid.Element("Name") == null ? string.Empty : xGrid.Element("Name").Value;
                xGridEntity.Locate = xGrid.Element("Locate") == null ? 0.0 : Convert.ToDouble(xGrid.Element("Locate").Value, CultureInfo.InvariantCulture);
                mXGrids.Add(xGridEntity);
            }

            foreach (XElement yGrid in mbsProject.Element("GridSystem").Descendants("YGrid"))
            {
                var yGridEntity = new StruMIS.BIMReview.Interop.MBS.Grid();
                yGridEntity.GridID = yGrid.Element("Id") == null ? (Int16)0 : Convert.ToInt16(yGrid.Element("Id").Value);
                yGridEntity.Name = yGrid.Element("Name") == null ? string.Empty : yGrid.Element("Name").Value;
                yGridEntity.Locate = yGrid.Element("Locate") == null ? 0.0 : Convert.ToDouble(yGrid.Element("Locate").Value, CultureInfo.InvariantCulture);
                mYGrids.Add(yGridEntity);
            }
        }
        /// <summary>
        /// Channels are parsed as 16-bit integers and capped at 255, so a Red of 300 gives 255. A
        /// value outside the Int16 range, or one that is not a number, throws and fails the whole
        /// read.
        /// </summary>
        private void ReadColours(XElement mbsProject)
        {
            XElement colours= mbsProject.Element("Colors");
            if (colours != null)
            {
                foreach (XElement color in colours.Descendants("Color"))
                {
                    string name = color.Element("Name") == null ? string.Empty : color.Element("Name").Value;

                    short red = color.Element("Red") == null ? (short)0 : Convert.ToInt16(color.Element("Red").Value);
                    byte r = red > byte.MaxValue ? byte.MaxValue : (byte)red;
                    short green = color.Element("Green") == null ? (short)0 : Convert.ToInt16(color.Element("Green").Value);
                    byte g = green > byte.MaxValue ? byte.MaxValue : (byte)green;
                    short blue = color.Element("Blue") == null ? (short)0 : Convert.ToInt16(color.Element("Blue").Value);
                    byte b = blue > byte.MaxValue ? byte.MaxValue : (byte)blue;
                    if (!mColours.ContainsKey(name))
                    {
                        mColours.Add(name, Color.FromArgb(r, g, b));
                    }
                }
            }
        }
        /// <summary>
        /// Builds each profile with its outline points and insertion points, keyed by their Id.
        /// Every Profile needs a Points element. Two points with the same Id throw on Add, and so
        /// do two without one, since both get 0.
        /// </summary>
        private void ReadProfiles(XElement mbsProject)
        {
            foreach (XElement profile in mbsProject.Element("Profiles").Descendants("Profile"))
            {
                var profileStruct = new StruMIS.BIMReview.Interop.MBS.Profile();
                profileStruct.ProfileID = profile.Element("Id") == null ? (Int16)0 : Convert.ToInt16(profile.Element("Id").Value);
                profileStruct.Name = profile.Element("Name") == null ? string.Empty : profile.Element("Name").Value;
                profileStruct.NumberOfPoints = profile.Element("NumberOfPoints") == null ? (Int16)0 : Convert.ToInt16(profile.Element("NumberOfPoints").Value);
                profileStruct.Points = new Dictionary<Int16, StruMIS.BIMReview.Interop.MBS.Point>();
                XElement points = profile.Element("Points");
                foreach (XElement point in points.Descendants("Point"))
                {
                    Int16 pointId = point.Element("Id") == null ? (Int16)0 : Convert.ToInt16(point.Element("Id").Value);
                    StruMIS.BIMReview.Interop.MBS.Point profilePoint = new StruMIS.BIMReview.Interop.MBS.Point();
                    profilePoint.X = point.Element("X") == null ? 0.0 : Convert.ToDouble(point.Element("X").Value, CultureInfo.InvariantCulture);
                    profilePoint.Y = point.Element("Y") == null ? 0.0 : Convert.ToDouble(point.Element("Y").Value, CultureInfo.InvariantCulture);
                    profilePoint.Z = point.Element("Z") == null ? 0.0 : Convert.ToDouble(point.Element("Z").Value, CultureInfo.InvariantCulture);
                    profileStruct.Points.Add(pointId, profilePoint);
                }
                profileStruct.InsertionPoints = new Dictionary<Int16, StruMIS.BIMReview.Interop.MBS.Point>();
                // Descendants searches the whole profile, so InsertionPoint elements are found
                // wherever they sit under it.
                foreach (XElement insertionPoint in profile.Descendants("InsertionPoint"))
                {
                    Int16 insertionPointId = insertionPoint.Element("Id") == null ? (Int16)0 : Convert.ToInt16(insertionPoint.Element("Id").Value);
                    StruMIS.BIMReview.Interop.MBS.Point profileInsertionPoint = new StruMIS.BIMReview.Interop.MBS.Point();
                    profileInsertionPoint.X = insertionPoint.Element("X") == null ? 0.0 : Convert.ToDouble(insertionPoint.Element("X").Value, CultureInfo.InvariantCulture);
                    profileInsertionPoint.Y = insertionPoint.Element("Y") == null ? 0.0 : Convert.ToDouble(insertionPoint.Element("Y").Value, CultureInfo.InvariantCulture);
                    profileInsertionPoint.Z = insertionPoint.Element("Z") == null ? 0.0 : Convert.ToDouble(insertionPoint.Element("Z").Value, CultureInfo.InvariantCulture);
                    profileStruct.InsertionPoints.Add(insertionPointId, profileInsertionPoint);
                }
                mProfiles.Add(profileStruct.Name, profileStruct);
            }
        }
        /// <summary>
        /// The weld table is optional; without a WeldTable element, mWeldTable stays empty.
        /// </summary>
        private void ReadWeldTable(XElement mbsProject)
        {
            XElement welds = mbsProject.Element("WeldTable");
            if (welds != null)
            {
                foreach (XElement weld in welds.Descendants("Weld"))
                {
                    var weldEntity = new StruMIS.BIMReview.Interop.MBS.WeldTableEntry();
                    weldEntity.Name = weld.Element("Name") == null ? string.Empty : weld.Element("Name").Value;
                    weldEntity.WeldTableEntryID = weld.Element("Id") == null ? (Int16)0 : Convert.ToInt16(weld.Element("Id").Value);
                    weldEntity.Size = weld.Element("Size") == null ? 0.0f : Convert.ToSingle(weld.Element("Size").Value, CultureInfo.InvariantCulture);
                    weldEntity.Type = weld.Element("Type") == null ? string.Empty : weld.Element("Type").Value;
                    mWeldTable.Add(weldEntity.WeldTableEntryID, weldEntity);
                }
            }
        }
        /// <summary>
        /// Buildings, framing systems, pieces and plates are read top down. Each level creates its
        /// child list before the next method fills it. The Buildings element is required, and so
        /// are each level's FramingSystems, Pieces and Plates elements.
        /// </summary>
        private void ReadBuildings(XElement mbsProject)
        {

            foreach (XElement building in mbsProject.Element("Buildings").Descendants("Building"))
            {
                var buildingEntity= new StruMIS.BIMReview.Interop.MBS.Building();

                buildingEntity.BuildingID = building.Element("Id") == null ? (Int16)0 : Convert.ToInt16(building.Element("Id").Value);
                buildingEntity.Name = building.Element("Name") == null ? string.Empty : building.Element("Name").Value;
                buildingEntity.FramingSystems = new List<StruMIS.BIMReview.Interop.MBS.FramingSystem>();
                // The building is added only after all its framing systems are read, so a failure
                // inside them leaves it out.
                ReadFramingSystem(building, buildingEntity);
                mBuildings.Add(buildingEntity);
            }
        }
        /// <summary>
        /// ReadPiece fills the piece list created here. Each framing system must have a Pieces
        /// element.
        /// </summary>
        private void ReadFramingSystem(XElement building, StruMIS.BIMReview.Interop.MBS.Building model)
        {
            foreach (XElement framingsystem in building.Element("FramingSystems").Descendants("FramingSystem"))
            {
                var framingEntity = new StruMIS.BIMReview.Interop.MBS.FramingSystem();
                framingEntity.FramingSystemID = framingsystem.Element("Id") == null ? (Int16)0 : Convert.ToInt16(framingsystem.Element("Id").Value);
                framingEntity.Name = framingsystem.Element("Name") == null ? string.Empty : framingsystem.Element("Name").Value;
                framingEntity.Kind = framingsystem.Element("Kind") == null ? string.Empty : framingsystem.Element("Kind").Value;
                framingEntity.NumberOfPieces = framingsystem.Element("NumberOfPieces") == null ? (Int16)0 : Convert.ToInt16(framingsystem.Element("NumberOfPieces").Value);
                framingEntity.Pieces = new List<StruMIS.BIMReview.Interop.MBS.Piece>();
                ReadPiece(framingsystem, framingEntity);
                model.FramingSystems.Add(framingEntity);
            }
        }
        /// <summary>
        /// NumberOfPlates is stored as written and is not checked against the number of Plate
        /// elements actually read.
        /// </summary>
        private void ReadPiece(XElement framingSystem, StruMIS.BIMReview.Interop.MBS.FramingSystem frame)
        {
            foreach (XElement piece in framingSystem.Element("Pieces").Descendants("Piece"))
            {
                var pieceEntity = new StruMIS.BIMReview.Interop.MBS.Piece();
                pieceEntity.PieceID = piece.Element("Id") == null ? (Int16)0 : Convert.ToInt16(piece.Element("Id").Value);
                pieceEntity.Mark = piece.Element("Mark") == null ? string.Empty : piece.Element("Mark").Value;
                pieceEntity.Kind = piece.Element("Kind") == null ? string.Empty : piece.Element("Kind").Value;
                pieceEntity.Color = piece.Element("Color") == null ? string.Empty : piece.Element("Color").Value;
                pieceEntity.Type = piece.Element("Type") == null ? string.Empty : piece.Element("Type").Value;
                pieceEntity.NumberOfPlates = piece.Element("NumberOfPlates") == null ? (Int16)0 : Convert.ToInt16(piece.Element("NumberOfPlates").Value);
                pieceEntity.Plates = new List<StruMIS.BIMReview.Interop.MBS.Plate>();
                ReadPlate(piece, pieceEntity);
                frame.Pieces.Add(pieceEntity);
            }
        }
        /// <summary>
        /// Reads every Plate under the piece's Plates element, with its geometry and detail lists.
        /// The Points, Holes, Platemarks, Welds and Cuts elements are required. FieldGeometry,
        /// Segments, Debug, ThicknessVector and UserAttributes are optional. Stored counts such as
        /// NumberOfHoles come from their own elements, not from counting the list entries.
        /// </summary>
        private void ReadPlate(XElement piece, StruMIS.BIMReview.Interop.MBS.Piece entity)
        {
            foreach (XElement plate in piece.Element("Plates").Descendants("Plate"))
            {
                var plateEntity = new StruMIS.BIMReview.Interop.MBS.Plate();
                plateEntity.PlateID = plate.Element("Id") == null ? (Int16)0 : Convert.ToInt16(plate.Element("Id").Value);
                plateEntity.Partname = plate.Element("Partname") == null ? string.Empty : plate.Element("Partname").Value;
                plateEntity.Mark = plate.Element("Mark") == null ? string.Empty : plate.Element("Mark").Value;
                plateEntity.Kind = plate.Element("Kind") == null ? string.Empty : plate.Element("Kind").Value;
                plateEntity.Profile = plate.Element("Profile") == null ? string.Empty : plate.Element("Profile").Value;
                plateEntity.SteelYield = plate.Element("SteelYield") == null ? 0.0 : Convert.ToDouble(plate.Element("SteelYield").Value, CultureInfo.InvariantCulture);
                plateEntity.Width = plate.Element("Width") == null ? 0.0 : Convert.ToDouble(plate.Element("Width").Value, CultureInfo.InvariantCulture);
                // Only Length accepts an empty element, which it reads as 0.0. An empty value in
                // the other numeric fields throws FormatException and fails the read.
                plateEntity.Length = plate.Element("Length") == null ? 0.0 : plate.Element("Length").Value != string.Empty ? Convert.ToDouble(plate.Element("Length").Value, CultureInfo.InvariantCulture) : 0.0;
                plateEntity.Length2 = plate.Element("Length2") == null ? 0.0 : Convert.ToDouble(plate.Element("Length2").Value, CultureInfo.InvariantCulture);
                plateEntity.Thickness = plate.Element("Thickness") == null ? 0.0 : Convert.ToDouble(plate.Element("Thickness").Value, CultureInfo.InvariantCulture);
                plateEntity.StockClass = plate.Element("StockClass") == null ? string.Empty : plate.Element("StockClass").Value;
                plateEntity.StartSlotID = plate.Element("StartSlotID") == null ? (Int16)0 : Convert.ToInt16(plate.Element("StartSlotID").Value);
                plateEntity.EndSlotID = plate.Element("EndSlotID") == null ? (Int16)0 : Convert.ToInt16(plate.Element("EndSlotID").Value);
                // A missing Debug element gives a Debug with default values rather than null.
                plateEntity.Debug = ReadDebug(plate.Element("Debug"));
                // If more than one ThicknessVector sits under the plate, including inside nested
                // elements, the last one read is kept. With none, ThicknessVector keeps its
                // default.
                foreach (XElement plateThicknessVector in plate.Descendants("ThicknessVector"))
                {
                    StruMIS.BIMReview.Interop.MBS.Point thicknessStruct = new StruMIS.BIMReview.Interop.MBS.Point();
                    thicknessStruct.X = plateThicknessVector.Element("X") == null ? 0.0 : Convert.ToDouble(plateThicknessVector.Element("X").Value, CultureInfo.InvariantCulture);
                    thicknessStruct.Y = plateThicknessVector.Element("Y") == null ? 0.0 : Convert.ToDouble(plateThicknessVector.Element("Y").Value, CultureInfo.InvariantCulture);
                    thicknessStruct.Z = plateThicknessVector.Element("Z") == null ? 0.0 : Convert.ToDouble(plateThicknessVector.Element("Z").Value, CultureInfo.InvariantCulture);
                    plateEntity.ThicknessVector = thicknessStruct;
                }
                plateEntity.NumberOfPoints = plate.Element("NumberOfPoints") == null ? (Int16)0 : Convert.ToInt16(plate.Element("NumberOfPoints").Value);
                plateEntity.Points = new Dictionary<Int16, StruMIS.BIMReview.Interop.MBS.Point>();
                foreach (XElement point in plate.Element("Points").Descendants("Point"))
                {
                    Int16 pointId = point.Element("Id") == null ? (Int16)0 : Convert.ToInt16(point.Element("Id").Value);
                    StruMIS.BIMReview.Interop.MBS.Point platePoint = new StruMIS.BIMReview.Interop.MBS.Point();
                    platePoint.X = point.Element("X") == null ? 0.0 : Convert.ToDouble(point.Element("X").Value, CultureInfo.InvariantCulture);
                    platePoint.Y = point.Element("Y") == null ? 0.0 : Convert.ToDouble(point.Element("Y").Value, CultureInfo.InvariantCulture);
                    platePoint.Z = point.Element("Z") == null ? 0.0 : Convert.ToDouble(point.Element("Z").Value, CultureInfo.InvariantCulture);
                    plateEntity.Points.Add(pointId, platePoint);
                }
                // Field locations are keyed by their Id, so two locations with the same Id, or two
                // without one, throw on Add.
                if (plate.Element("FieldGeometry") != null)
                {
                    XElement fieldGeometry = plate.Element("FieldGeometry");
                    plateEntity.FieldGeometry = new FieldGeometry();
                    plateEntity.FieldGeometry.NumberOfFieldLocations = fieldGeometry.Element("NumberOfFieldLocations") == null ? (Int16)0 : Convert.ToInt16(fieldGeometry.Element("NumberOfFieldLocations").Value);
                    plateEntity.FieldGeometry.FieldLocations = new Dictionary<Int16, FieldLocation>();
                    foreach (XElement fieldLocation in fieldGeometry.Descendants("FieldLocation"))
                    {
                        FieldLocation location = new FieldLocation();
                        location.FieldLocationID = fieldLocation.Element("Id") == null ? (Int16)0 : Convert.ToInt16(fieldLocation.Element("Id").Value);
                        location.NumberOfPoints = fieldLocation.Element("NumberOfPoints") == null ? (Int16)0 : Convert.ToInt16(fieldLocation.Element("NumberOfPoints").Value);
                        location.Points = new Dictionary<Int16, StruMIS.BIMReview.Interop.MBS.Point>();
                        // Points are collected with Descendants, so they are found at any depth
                        // below the field location.
                        foreach (XElement point in fieldLocation.Descendants("Point"))
                        {
                            Int16 fieldId = point.Element("Id") == null ? (Int16)0 : Convert.ToInt16(point.Element("Id").Value);
                            StruMIS.BIMReview.Interop.MBS.Point fieldPoint = new StruMIS.BIMReview.Interop.MBS.Point();
                            fieldPoint.X = point.Element("X") == null ? 0.0 : Convert.ToDouble(point.Element("X").Value, CultureInfo.InvariantCulture);
                            fieldPoint.Y = point.Element("Y") == null ? 0.0 : Convert.ToDouble(point.Element("Y").Value, CultureInfo.InvariantCulture);
                            fieldPoint.Z = point.Element("Z") == null ? 0.0 : Convert.ToDouble(point.Element("Z").Value, CultureInfo.InvariantCulture);
                            location.Points.Add(fieldId, fieldPoint);
                        }
                        plateEntity.FieldGeometry.FieldLocations.Add(location.FieldLocationID, location);
                    }
                }

                plateEntity.NumberOfHoles = plate.Element("NumberOfHoles") == null ? (Int16)0 : Convert.ToInt16(plate.Element("NumberOfHoles").Value);
                plateEntity.Holes = new List<StruMIS.BIMReview.Interop.MBS.Hole>();
                ReadHole(plate, plateEntity);

                plateEntity.NumberOfPlatemarks = plate.Element("NumberOfPlatemarks") == null ? (Int16)0 : Convert.ToInt16(plate.Element("NumberOfPlatemarks").Value);
                plateEntity.Platemarks = new List<StruMIS.BIMReview.Interop.MBS.Platemarks>();
                ReadPlatemarks(plate, plateEntity);

                plateEntity.NumberOfWelds = plate.Element("NumberOfWelds") == null ? (Int16)0 : Convert.ToInt16(plate.Element("NumberOfWelds").Value);
                plateEntity.Welds = new List<Weld>();
                ReadWeld(plate, plateEntity);

                plateEntity.NumberOfCuts = plate.Element("NumberOfCuts") == null ? (Int16)0 : Convert.ToInt16(plate.Element("NumberOfCuts").Value);
                plateEntity.Cuts = new List<Cut>();
                ReadCut(plate, plateEntity);


                //Segments are used when a Plate is curved, mutiple segments make up one curved plate
                if (plate.Element("Segments") != null)
                {
                    XElement segments = plate.Element("Segments");
                    plateEntity.Segments = new List<StruMIS.BIMReview.Interop.MBS.Segment>();
                    plateEntity.NumberOfSegments = segments.Element("NumberOfSegments") == null ? (Int16)0 : Convert.ToInt16(segments.Element("NumberOfSegments").Value); ;
                    // Segments are kept in file order in a list, unlike points, which are keyed by
                    // Id.
                    foreach (XElement segment in segments.Descendants("Segment"))
                    {
                        var se = new StruMIS.BIMReview.Interop.MBS.Segment();
                        se.SegmentID = segment.Element("Id") == null ? (Int16)0 : Convert.ToInt16(segment.Element("Id").Value);
                        se.NumberOfPoints = segment.Element("NumberOfPoints") == null ? (Int16)0 : Convert.ToInt16(segment.Element("NumberOfPoints").Value);
                        // A missing or blank ProfileStart or ProfileEnd becomes 0.
                        // CreateSegmentedPlateSolid treats a segment with both set to 0 as one
                        // that uses the whole profile.
                        se.ProfileStart = segment.Element("ProfileStart") == null || (string.IsNullOrWhiteSpace(segment.Element("ProfileStart").Value)) ? (0.0) : Convert.ToDouble(segment.Element("ProfileStart").Value, CultureInfo.InvariantCulture);
                        se.ProfileEnd = segment.Element("ProfileEnd") == null || (string.IsNullOrWhiteSpace(segment.Element("ProfileEnd").Value)) ? (0.0) : Convert.ToDouble(segment.Element("ProfileEnd").Value, CultureInfo.InvariantCulture);
                        se.Points = new Dictionary<Int16, StruMIS.BIMReview.Interop.MBS.Point>();
                        foreach (XElement point in segment.Descendants("Point"))
                        {
                            Int16 segmentId = point.Element("Id") == null ? (Int16)0 : Convert.ToInt16(point.Element("Id").Value);
                            StruMIS.BIMReview.Interop.MBS.Point sePoint = new StruMIS.BIMReview.Interop.MBS.Point();
                            sePoint.X = point.Element("X") == null ? 0.0 : Convert.ToDouble(point.Element("X").Value, CultureInfo.InvariantCulture);
                            sePoint.Y = point.Element("Y") == null ? 0.0 : Convert.ToDouble(point.Element("Y").Value, CultureInfo.InvariantCulture);
                            sePoint.Z = point.Element("Z") == null ? 0.0 : Convert.ToDouble(point.Element("Z").Value, CultureInfo.InvariantCulture);
                            se.Points.Add(segmentId, sePoint);
                        }
                        plateEntity.Segments.Add(se);
                    }
                }


                if (plate.Element("UserAttributes") != null)
                {
                    // Every element below UserAttributes becomes one name and text pair, and a
                    // repeated name throws on Add. A nested element adds both itself and its
                    // parent, whose Value is the joined text of its children.
                    plateEntity.UserAttributes = new Dictionary<string, string>();

                    XElement attributesElement = plate.Element("UserAttributes");
                    foreach (XElement attribute in attributesElement.Descendants())
                    {
                        string name = attribute.Name.LocalName;
                        string value = attribute.Value;

                        plateEntity.UserAttributes.Add(name, value);
                    }
                }

                entity.Plates.Add(plateEntity);
            }
        }
        /// <summary>
        /// Reads the file id, file name and unique id, each falling back to a default when absent.
        /// </summary>
        private StruMIS.BIMReview.Interop.MBS.Debug ReadDebug(XElement debugElement)
        {
            StruMIS.BIMReview.Interop.MBS.Debug debugEntity = new StruMIS.BIMReview.Interop.MBS.Debug();
            if (debugElement != null)
            {
                debugEntity.FileID = debugElement.Element("FileId") == null ? (Int16)0 : Convert.ToInt16(debugElement.Element("FileId").Value);
                debugEntity.Filename = debugElement.Element("FileName") == null ? string.Empty : debugElement.Element("FileName").Value;
                debugEntity.UniqueID = debugElement.Element("UniqueId") == null ? (Int16)0 : Convert.ToInt16(debugElement.Element("UniqueId").Value);
            }
            return debugEntity;
        }
        /// <summary>
        /// Elements, not Descendants, is used for Hole, so that the Hole entries inside a Bolt's
        /// own Holes list are not read as extra plate holes.
        /// </summary>
        private void ReadHole(XElement plate, StruMIS.BIMReview.Interop.MBS.Plate plateEntity)
        {
            foreach (XElement hole in plate.Element("Holes").Elements("Hole"))
            {
                var holeEntity = new StruMIS.BIMReview.Interop.MBS.Hole();
                holeEntity.HoleID = hole.Element("Id") == null ? (Int16)0 : Convert.ToInt16(hole.Element("Id").Value);
                holeEntity.Type = hole.Element("Type") == null ? string.Empty : hole.Element("Type").Value;
                holeEntity.Purpose = hole.Element("Purpose") == null ? string.Empty : hole.Element("Purpose").Value;
                // BoltingId is read as a 32-bit integer, unlike the 16-bit ids used elsewhere.
                holeEntity.BoltingID = hole.Element("BoltingId") == null ? 0 : Convert.ToInt32(hole.Element("BoltingId").Value);

                // Point1 and Point2 are searched at any depth under the hole. With several matches
                // the last one wins, and with none the pair keeps its default.
                foreach (XElement pointOne in hole.Descendants("Point1"))
                {
                    Int16 hId = pointOne.Element("Id") == null ? (Int16)0 : Convert.ToInt16(pointOne.Element("Id").Value);
                    StruMIS.BIMReview.Interop.MBS.Point holePoint = new StruMIS.BIMReview.Interop.MBS.Point();
                    holePoint.X = pointOne.Element("X") == null ? 0.0 : Convert.ToDouble(pointOne.Element("X").Value, CultureInfo.InvariantCulture);
                    holePoint.Y = pointOne.Element("Y") == null ? 0.0 : Convert.ToDouble(pointOne.Element("Y").Value, CultureInfo.InvariantCulture);
                    holePoint.Z = pointOne.Element("Z") == null ? 0.0 : Convert.ToDouble(pointOne.Element("Z").Value, CultureInfo.InvariantCulture);
                    holeEntity.Point1 = new KeyValuePair<Int16, StruMIS.BIMReview.Interop.MBS.Point>(hId, holePoint);
                }

                foreach (XElement pointTwo in hole.Descendants("Point2"))
                {
                    Int16 hId = pointTwo.Element("Id") == null ? (Int16)0 : Convert.ToInt16(pointTwo.Element("Id").Value);
                    StruMIS.BIMReview.Interop.MBS.Point holePoint = new StruMIS.BIMReview.Interop.MBS.Point();
                    holePoint.X = pointTwo.Element("X") == null ? 0.0 : Convert.ToDouble(pointTwo.Element("X").Value, CultureInfo.InvariantCulture);
                    holePoint.Y =pointTwo.Element("Y") == null ? 0.0 : Convert.ToDouble(pointTwo.Element("Y").Value, CultureInfo.InvariantCulture);
                    holePoint.Z = pointTwo.Element("Z") == null ? 0.0 : Convert.ToDouble(pointTwo.Element("Z").Value, CultureInfo.InvariantCulture);
                    holeEntity.Point2 = new KeyValuePair<Int16, StruMIS.BIMReview.Interop.MBS.Point>(hId, holePoint);
                }


                holeEntity.Diameter = hole.Element("Diameter") == null ? 0.0 : Convert.ToDouble(hole.Element("Diameter").Value, CultureInfo.InvariantCulture);
                foreach (XElement drillVector in hole.Descendants("DrillVector"))
                {
                    StruMIS.BIMReview.Interop.MBS.Point drillPoint = new StruMIS.BIMReview.Interop.MBS.Point();
                    drillPoint.X = drillVector.Element("X") == null ? 0.0 : Convert.ToDouble(drillVector.Element("X").Value, CultureInfo.InvariantCulture);
                    drillPoint.Y = drillVector.Element("Y") == null ? 0.0 : Convert.ToDouble(drillVector.Element("Y").Value, CultureInfo.InvariantCulture);
                    drillPoint.Z = drillVector.Element("Z") == null ? 0.0 : Convert.ToDouble(drillVector.Element("Z").Value, CultureInfo.InvariantCulture);
                    holeEntity.DrillVector = drillPoint;
                }

                // A hole without a Bolt element keeps the default Bolt.
                XElement bolt = hole.Element("Bolt");
                if (bolt != null)
                {
                    holeEntity.Bolt = ReadBolt(bolt);
                }
                plateEntity.Holes.Add(holeEntity);
            }
        }
        /// <summary>
        /// A Bolt must have a Holes element. Each Hole value is parsed as an integer, so an empty
        /// or non-numeric value throws and fails the whole read.
        /// </summary>
        private StruMIS.BIMReview.Interop.MBS.Bolt ReadBolt(XElement boltElement)
        {
            StruMIS.BIMReview.Interop.MBS.Bolt bolt = new StruMIS.BIMReview.Interop.MBS.Bolt();
            bolt.Type = boltElement.Element("Type") == null ? string.Empty : boltElement.Element("Type").Value;
            bolt.PartName = boltElement.Element("Partname") == null ? string.Empty : boltElement.Element("Partname").Value;
            bolt.Diameter = boltElement.Element("Diameter") == null ? 0.0 : Convert.ToDouble(boltElement.Element("Diameter").Value, CultureInfo.InvariantCulture);
            bolt.Length = boltElement.Element("Length") == null ? 0.0 : Convert.ToDouble(boltElement.Element("Length").Value, CultureInfo.InvariantCulture);

            bolt.Holes = new List<int>();
            foreach (XElement hole in boltElement.Element("Holes").Descendants("Hole"))
            {
                bolt.Holes.Add(Convert.ToInt32(hole.Value));
            }
            return bolt;
        }
        private void ReadPlatemarks(XElement plate, StruMIS.BIMReview.Interop.MBS.Plate plateEntity)
        {
            foreach (XElement platemark in plate.Element("Platemarks").Descendants("Platemark"))
            {
            }
        }
        /// <summary>
        /// Unlike holes, weld points are taken only from direct Point1 and Point2 children. A
        /// missing one leaves the default pair.
        /// </summary>
        private void ReadWeld(XElement plate, StruMIS.BIMReview.Interop.MBS.Plate plateEntity)
        {
            foreach (XElement weld in plate.Element("Welds").Descendants("Weld"))
            {
                var weldEntity = new StruMIS.BIMReview.Interop.MBS.Weld();
                weldEntity.WeldID = weld.Element("Id") == null ? (Int16)0 : Convert.ToInt16(weld.Element("Id").Value);
                weldEntity.WeldTableID = weld.Element("WeldTableId") == null ? (Int16)0 : Convert.ToInt16(weld.Element("WeldTableId").Value);

                XElement pOne = weld.Element("Point1");
                if (pOne != null)
                {
                    Int16 pId = pOne.Element("Id") == null ? (Int16)0 : Convert.ToInt16(pOne.Element("Id").Value);
                    StruMIS.BIMReview.Interop.MBS.Point weldPoint = new StruMIS.BIMReview.Interop.MBS.Point();
                    weldPoint.X = pOne.Element("X") == null ? 0.0 : Convert.ToDouble(pOne.Element("X").Value, CultureInfo.InvariantCulture);
                    weldPoint.Y = pOne.Element("Y") == null ? 0.0 : Convert.ToDouble(pOne.Element("Y").Value, CultureInfo.InvariantCulture);
                    weldPoint.Z = pOne.Element("Z") == null ? 0.0 : Convert.ToDouble(pOne.Element("Z").Value, CultureInfo.InvariantCulture);
                    weldEntity.Point1 = new KeyValuePair<Int16, StruMIS.BIMReview.Interop.MBS.Point>(pId, weldPoint);
                }

                XElement pTwo = weld.Element("Point2");
                if (pTwo != null)
                {
                    Int16 pId = pTwo.Element("Id") == null ? (Int16)0 : Convert.ToInt16(pTwo.Element("Id").Value);
                    StruMIS.BIMReview.Interop.MBS.Point weldPoint = new StruMIS.BIMReview.Interop.MBS.Point();
                    weldPoint.X = pTwo.Element("X") == null ? 0.0 : Convert.ToDouble(pTwo.Element("X").Value, CultureInfo.InvariantCulture);
                    weldPoint.Y = pTwo.Element("Y") == null ? 0.0 : Convert.ToDouble(pTwo.Element("Y").Value, CultureInfo.InvariantCulture);
                    weldPoint.Z = pTwo.Element("Z") == null ? 0.0 : Convert.ToDouble(pTwo.Element("Z").Value, CultureInfo.InvariantCulture);

                    weldEntity.Point2 = new KeyValuePair<Int16, StruMIS.BIMReview.Interop.MBS.Point>(pId, weldPoint);
                }

                weldEntity.Plate1 = weld.Element("Plate1") == null ? (Int16)0 : Convert.ToInt16(weld.Element("Plate1").Value);
                weldEntity.Plate2 = weld.Element("Plate2") == null ? (Int16)0 : Convert.ToInt16(weld.Element("Plate2").Value);
                plateEntity.Welds.Add(weldEntity);
            }
        }
        /// <summary>
        /// Each cut is a polygon keyed by point Id. CreatePlateSolid later sweeps it through the
        /// plate and subtracts it.
        /// </summary>
        private void ReadCut(XElement plate, StruMIS.BIMReview.Interop.MBS.Plate plateEntity)
        {
            foreach (XElement cut in plate.Element("Cuts").Descendants("Cut"))
            {
                var cutEntity = new StruMIS.BIMReview.Interop.MBS.Cut();
                cutEntity.CutID = cut.Element("Id") == null ? (Int16)0 : Convert.ToInt16(cut.Element("Id").Value);
                cutEntity.Kind = cut.Element("Kind") == null ? string.Empty : cut.Element("Kind").Value;
                cutEntity.NumberOfPoints = cut.Element("NumberOfPoints") == null ? (Int16)0 : Convert.ToInt16(cut.Element("NumberOfPoints").Value);
                cutEntity.Points = new Dictionary<Int16, StruMIS.BIMReview.Interop.MBS.Point>();
                foreach (XElement point in cut.Element("Points").Descendants("Point"))
                {
                    Int16 pointId = point.Element("Id") == null ? (Int16)0 : Convert.ToInt16(point.Element("Id").Value);
                    StruMIS.BIMReview.Interop.MBS.Point cutPoint = new StruMIS.BIMReview.Interop.MBS.Point();
                    cutPoint.X = point.Element("X") == null ? 0.0 : Convert.ToDouble(point.Element("X").Value, CultureInfo.InvariantCulture);
                    cutPoint.Y = point.Element("Y") == null ? 0.0 : Convert.ToDouble(point.Element("Y").Value, CultureInfo.InvariantCulture);
                    cutPoint.Z = point.Element("Z") == null ? 0.0 : Convert.ToDouble(point.Element("Z").Value, CultureInfo.InvariantCulture);
                    cutEntity.Points.Add(pointId, cutPoint);
                }
                plateEntity.Cuts.Add(cutEntity);
            }
        }
        #endregion

              
        /// <summary>
        /// Declares the attribute names and types used on this model's assemblies and entities.
        /// Width, Length, Length2 and Thickness are Length values, which CreatePlateEntity converts
        /// to millimetres for imperial files. The other names take plain strings, integers or
        /// doubles.
        /// </summary>
        private void CreateAttributeDefinitions()
        {

            //Model Exchange string
            mModel.AddAttributeDefinition(" ID ", typeof(Int16));
            mModel.AddAttributeDefinition("Name", typeof(string));
            mModel.AddAttributeDefinition("Kind", typeof(string));
            mModel.AddAttributeDefinition("BodyType", typeof(Body.BodyType));
            mModel.AddAttributeDefinition("Number Of Pieces", typeof(Int16));

            mModel.AddAttributeDefinition("Parent ID", typeof(Int16));
            mModel.AddAttributeDefinition("Parent Mark", typeof(string));
            mModel.AddAttributeDefinition("Parent Kind", typeof(string));

            mModel.AddAttributeDefinition("Color", typeof(string));
            mModel.AddAttributeDefinition("Parent Color", typeof(string));
            mModel.AddAttributeDefinition("Parent Type", typeof(string));
            mModel.AddAttributeDefinition("Part Name", typeof(string));
            mModel.AddAttributeDefinition("Stock Size", typeof(string));
            mModel.AddAttributeDefinition("Stock Class", typeof(string));

            mModel.AddAttributeDefinition("Mark", typeof(string));
            mModel.AddAttributeDefinition("Profile", typeof(string));
            mModel.AddAttributeDefinition("Steel Yield", typeof(Double));
            mModel.AddAttributeDefinition("Width", typeof(Length));
            mModel.AddAttributeDefinition("Length", typeof(Length));
            mModel.AddAttributeDefinition("Length2", typeof(Length));
            mModel.AddAttributeDefinition("Thickness", typeof(Length));
            mModel.AddAttributeDefinition("Grade", typeof(string));
            mModel.AddAttributeDefinition("Number Of Holes", typeof(Int16));
            mModel.AddAttributeDefinition("Number Of Platemarks", typeof(Int16));
            mModel.AddAttributeDefinition("Number Of Welds", typeof(Int16));
            mModel.AddAttributeDefinition("Number Of Cuts", typeof(Int16));

            mModel.AddAttributeDefinition("Diameter", typeof(Double));
            mModel.AddAttributeDefinition("Type", typeof(string));
            mModel.AddAttributeDefinition("Weld Table ID", typeof(Int16));
            mModel.AddAttributeDefinition("Plate1", typeof(Int16));
            mModel.AddAttributeDefinition("Plate2", typeof(Int16));


        }

        /// <summary>
        /// Creates an assembly for a piece and turns each plate that has points into an entity
        /// inside it. The assembly is then added to the model with the frame as its parent.
        /// </summary>
        private void CreatePieceAssembly(StruMIS.BIMReview.Interop.MBS.Piece piece, Assembly frame)
        {
            //Create the assembly
            Assembly pieceAssembly = new Assembly(mModel);
            //And fill in the data
            pieceAssembly.SetAttribute<Int16>(" ID ", piece.PieceID);
            pieceAssembly.SetAttribute<string>("Mark", piece.Mark);
            pieceAssembly.SetAttribute<string>("Kind", piece.Kind);
            pieceAssembly.SetAttribute<string>("Color", piece.Color);
            pieceAssembly.SetAttribute<string>("Type", piece.Type);
            pieceAssembly.SetAttribute<FileListAttribute>("FileAttachments", new FileListAttribute());


            if (piece.Plates != null)
            {
                foreach (StruMIS.BIMReview.Interop.MBS.Plate plate in piece.Plates)
                {
                    // Plates without a point dictionary are skipped. A plate whose solid could not
                    // be built gets null back and is left out too.
                    if (plate.Points != null)
                    {
                        var plateEntity = CreatePlateEntity(plate);

                        if (plateEntity != null)
                        {
                            // The plate takes the colour registered under the piece's Color name.
                            // When no such colour exists, SetInitialColor is not called.
                            if (mColours.ContainsKey(piece.Color))
                            {
                                plateEntity.SetInitialColor(mColours[piece.Color]);
                            }
                            plateEntity.SetDisplayDefaults();
                            pieceAssembly.AddEntity(plateEntity);
                        }
                    }
                }
                // Plates are emptied once converted, so the parsed plate objects are no longer
                // held by the piece.
                piece.Plates.Clear();
            }

            pieceAssembly.ParentAssembly = frame;
            //And add the piece to the assembly
            mModel.AddAssembly(pieceAssembly);
        }
        
        /// <summary>
        /// Builds a plate's solid, drills its holes, wraps the solid in a body and entity with the
        /// plate's attributes, and adds it to the model. The solid comes from the segment path when
        /// the plate has segments, from its field locations when it has any, and otherwise from the
        /// plain outline or profile. Returns null when no solid could be made.
        /// </summary>
        private Entity CreatePlateEntity(StruMIS.BIMReview.Interop.MBS.Plate plate)
        {
            Matrix4 transform = Matrix4.Identity;
            //For those plates with segments, we are going to merge all the segments together and make makeshift solids for each one and then one big one to merge it all
            Shared.Geometry.SolidModel.BrepSolid solid = null;
            if (plate.Segments != null && plate.Segments.Count > 0)
            {
                solid = CreateSegmentedPlateSolid(plate,out transform);
            }           
            //We have a plate which is filled with fields, different paths around the plates, which makes complicated lofting, so we are going to use facetted shapes and patch them up
            else if (plate.FieldGeometry.NumberOfFieldLocations > 0)
            {
                solid = CreateFieldedPlateSolid(plate);
            }
            else
            {
                solid = CreatePlateSolid(plate, out transform);
            }

            // A null solid, for example from a segment whose profile band leaves no loops, means
            // no entity is made for the plate.
            if (solid == null)
            {
                return null;
            }

            //Better create the holes because some non string plates conatin holes
            Length width = (Length)(mUnits == UnitsOfMeasurement.Imperial ? (25.4) * plate.Width : plate.Width);
            // Dimensions for attributes are in millimetres. Imperial values are multiplied by
            // 25.4, so a 12 inch width becomes 304.8, while metric values pass through unchanged.
            Length length = (Length)(mUnits == UnitsOfMeasurement.Imperial ? (25.4) * plate.Length : plate.Length);
            Length length2 = (Length)(mUnits == UnitsOfMeasurement.Imperial ? (25.4) * plate.Length2 : plate.Length2);
            Length thickness = (Length)(mUnits == UnitsOfMeasurement.Imperial ? (25.4) * plate.Thickness : plate.Thickness);
          

            if (plate.Holes != null)
            {
                foreach (StruMIS.BIMReview.Interop.MBS.Hole hole in plate.Holes)
                {
                    StruMIS.BIMReview.Interop.MBS.Hole plateHole = hole;
                    // The value kept in diameter is half of Diameter, and this is what the Hole
                    // constructors below receive.
                    double diameter = plateHole.Diameter / 2.0;
                    Vector3 pOne = new Vector3(plateHole.Point1.Value.X, plateHole.Point1.Value.Y, plateHole.Point1.Value.Z);
                    Vector3 pTwo = new Vector3(plateHole.Point2.Value.X, plateHole.Point2.Value.Y, plateHole.Point2.Value.Z);
                    Vector3 drillVector = new Vector3(plateHole.DrillVector.X, plateHole.DrillVector.Y, plateHole.DrillVector.Z);
                    // newPoint starts one plate thickness along the drill vector from point 1, on
                    // the far side of the plate.
                    Vector3 newPoint = pOne + (drillVector * thickness.Millimeters);

                    TALLENEX.Shared.Geometry.SolidModel.Face face;

                    // Each end is moved onto the nearest planar face met along its ray: point 1
                    // forward along the drill vector, the far point backward. With a unit drill
                    // vector and faces at z 0 and 10, a point 1 at z -5 moves to z 0. When no face
                    // is hit, the point stays where it is.
                    double? distance = FindDistanceToNearestPlane(solid, pOne, drillVector, out face);
                    if (distance != null)
                    {
                        pOne += drillVector * (double)distance;
                    }
                    distance = FindDistanceToNearestPlane(solid, newPoint, -drillVector, out face);
                    if (distance != null)
                    {
                        newPoint += -drillVector * (double)distance;
                    }
                    // Only the types Hole and Slot are drilled; a hole of any other type leaves
                    // the solid untouched. Each round hole is drilled from both ends, each end
                    // pointing toward the other.
                    if (plateHole.Type == "Hole")
                    {
                        Shared.Geometry.SolidModel.Drill.Hole drillHoles = new Shared.Geometry.SolidModel.Drill.Hole(Shared.Geometry.SolidModel.Drill.Hole.HoleShape.Round, pOne, drillVector, diameter);
                        Shared.Geometry.SolidModel.Drill.Hole drillHole = new Shared.Geometry.SolidModel.Drill.Hole(Shared.Geometry.SolidModel.Drill.Hole.HoleShape.Round, newPoint, -drillVector, diameter);
                        if(!Shared.Geometry.SolidModel.Drill.DrillHole(solid, drillHoles, drillHole, false))
                        {

                        }
                    }
                    else if (plateHole.Type == "Slot")
                    {

                        // The slot runs from point 2 toward point 1. Its length is the distance
                        // between them, so points 10 units apart give a slot vector of length 10,
                        // and the slot is centred half way between them.
                        Vector3 slotVector = (pOne - pTwo).GetNormalizedCopy();
                        double slotDist = (pTwo - pOne).Length();
                        Shared.Geometry.SolidModel.Drill.Hole drillHoles = new Shared.Geometry.SolidModel.Drill.Hole(Shared.Geometry.SolidModel.Drill.Hole.HoleShape.Round, pOne - slotVector * (slotDist / 2), drillVector, diameter);
                        drillHoles.SlotVector = slotVector * slotDist;
                        Shared.Geometry.SolidModel.Drill.Hole drillHole = new Shared.Geometry.SolidModel.Drill.Hole(Shared.Geometry.SolidModel.Drill.Hole.HoleShape.Round, newPoint - slotVector * (slotDist / 2), -drillVector, diameter);
                        drillHole.SlotVector = slotVector * slotDist;
                        Shared.Geometry.SolidModel.Drill.DrillHole(solid, drillHoles, drillHole, false);
                    }
                }


                // The holes list is emptied once drilled. The Number Of Holes attribute below
                // comes from the stored count, not from this list.
                plate.Holes.Clear();
            }


            Body b = new Body(mModel,solid,false);

            Entity entity = new Entity(mModel, b, Matrix4.Identity);

            entity.SetAttribute<FileListAttribute>("FileAttachments", new FileListAttribute());
            entity.SetAttribute<Int16>(" ID ", plate.PlateID);
            // Only plates whose Partname is exactly PLT get the thickness text put in front of the
            // name. All others keep the name as read.
            if(plate.Partname=="PLT")
            {
                string thicknessString= mUnits == UnitsOfMeasurement.Imperial ? thickness.ToString(mUnits, 16) : thickness.ToString("M#0", System.Globalization.NumberFormatInfo.InvariantInfo);
                if(mUnits == UnitsOfMeasurement.Imperial)
                {
                    // In imperial text, spaces become hyphens, so a value formatted with a space,
                    // such as 1 1/2, would read 1-1/2.
                    thicknessString = thicknessString.Replace(' ', '-');
                }
                entity.SetAttribute<string>("Part Name", thicknessString + plate.Partname);
            }
            else
            {
                entity.SetAttribute<string>("Part Name", plate.Partname);
            }

            string widthString = mUnits == UnitsOfMeasurement.Imperial ? width.ToString(mUnits, 16) : width.ToString("M#0", System.Globalization.NumberFormatInfo.InvariantInfo);
            string lengthString = mUnits == UnitsOfMeasurement.Imperial ? length.ToString(mUnits, 16) : length.ToString("M#0", System.Globalization.NumberFormatInfo.InvariantInfo);
            if (mUnits == UnitsOfMeasurement.Imperial)
            {
                widthString = widthString.Replace(' ', '-');
                lengthString = lengthString.Replace(' ', '-');
            }
            // Stock Size joins the width and length text as {width}X{length}PLATE. The plate's
            // Length2 plays no part in it.
            entity.SetAttribute<string>("Stock Size", String.Format("{0}X{1}PLATE", widthString, lengthString));
            // A null stock class is stored as an empty string.
            entity.SetAttribute<string>("Stock Class", plate.StockClass??string.Empty);

            entity.SetAttribute<string>("Mark", plate.Mark);
            entity.SetAttribute<string>("Kind", plate.Kind);
            entity.SetAttribute<string>("Profile", plate.Profile);
            entity.SetAttribute<Double>("Steel Yield", plate.SteelYield);

            entity.SetAttribute<Length>("Width", width);
            entity.SetAttribute<Length>("Length", length);
            entity.SetAttribute<Length>("Length2", length2);
            entity.SetAttribute<Length>("Thickness", thickness);
            entity.SetAttribute<Int16>("Number Of Holes", plate.NumberOfHoles);
            entity.SetAttribute<Int16>("Number Of Platemarks", plate.NumberOfPlatemarks);
            entity.SetAttribute<Int16>("Number Of Welds", plate.NumberOfWelds);
            entity.SetAttribute<Int16>("Number Of Cuts", plate.NumberOfCuts);

            // Platemarks and welds are emptied without being turned into entities; only their
            // counts remain, as attributes.
            if(plate.Platemarks !=null)
            {
                plate.Platemarks.Clear();
            }

            if (plate.Welds != null)
            {
                plate.Welds.Clear();
            }

            //Add the user attributes that this model supports
            if (plate.UserAttributes != null)
            {

                //Go throug and add the information if the customer has added and not set it up in the model exchange
                foreach (var attribute in plate.UserAttributes)
                {

                    // A user attribute name that is not yet defined gets a string definition
                    // first, and then its text is set on the entity.
                    var attDef = mModel.GetAttributeDefinitionByName(attribute.Key);

                    //If it is not in the model exchange
                    if (attDef == null)
                    {
                       mModel.AddAttributeDefinition(attribute.Key, typeof(string));
                    }

                    //Set the string
                    entity.SetAttribute<string>(attribute.Key, attribute.Value);
                }
            }

            //Add the final entity
            mModel.AddEntity(entity);
            // The entity is already in the model at this point; the caller also adds it to its
            // piece assembly.
            return entity;
        }

        /// <summary>
        /// Builds one solid from the plate's segments, each segment adding its own lumps to the
        /// shared B-rep. Without a known profile, each segment sweeps the plate's outline. With
        /// one, each segment extrudes the profile, or a band of it, over the plate's length and
        /// trims its ends to planes through the segment's corner points. Returns null as soon as a
        /// banded segment leaves no loops, which drops the lumps made for earlier segments.
        /// </summary>
        private Shared.Geometry.SolidModel.BrepSolid CreateSegmentedPlateSolid(StruMIS.BIMReview.Interop.MBS.Plate plate, out Matrix4 transform)
        {

            string profileName = plate.Profile;
            // A profile is used only when the name is non-empty and present in mProfiles. An
            // unknown name falls back to the plate outline.
            bool profilePlate = !String.IsNullOrEmpty(profileName);
            if (profilePlate)
            {
                profilePlate = mProfiles.ContainsKey(profileName);
            }
            transform = Matrix4.Identity;
            Shared.Geometry.SolidModel.BrepSolid brep = new Shared.Geometry.SolidModel.BrepSolid();
            foreach (StruMIS.BIMReview.Interop.MBS.Segment segment in plate.Segments)
            {

                if (profilePlate == false)
                {
                    //Create the pointlist for the face
                    Vector3[] pointList = plate.Points.Values.Select(point => point.AsVector3()).ToArray();

                    //Create the face
                    Shared.Geometry.SolidModel.Face profileFace = null;
                    Shared.Geometry.SolidModel.Construct.MakePolygonFace(pointList, out profileFace);

                    Vector3 extrusion = Vector3.Zero;
                    Shared.Geometry.SolidModel.BrepSolid sweepSolid = null;


                   
                    // A non-zero thickness vector gives the sweep direction. Otherwise the
                    // outline's normal is used, and the face is first moved back half the
                    // thickness, so a plate 10 thick spans -5 to +5 about its outline.
                    Vector3 twist = plate.ThicknessVector.AsVector3();
                    if (twist.Length() > 0.0)
                    {
                        extrusion = plate.ThicknessVector.AsVector3();
                    }
                    else
                    {
                        extrusion = Functions.CalculateNormal(new List<Vector3>(pointList));
                        Matrix4 posTransMatrix = Matrix4.TranslationMatrix(-0.5 * plate.Thickness * extrusion);
                        profileFace.Transform(posTransMatrix);
                    }
                   

                    //Create the sweep (Brep Solid)
                    Shared.Geometry.SolidModel.Sweep.SweepFace(profileFace, plate.Thickness * extrusion, out sweepSolid);

         

                    //Append the solid
                    brep.MoveLumps(sweepSolid);
                    
                }
                else
                {
                    //Get the profile cross section
                    StruMIS.BIMReview.Interop.MBS.Profile plateProfile = mProfiles[profileName];

                    //First create the pointlist for the face
                    Vector3[] pointList = plateProfile.Points.Values.Select(point => point.AsVector3()).ToArray();

                    //We are going to take the centerline that is created on the BrepWorks side our go through the points and get the lowest and highest x and y, and use these to select face
                    Vector3 mid = Vector3.Zero;
                    foreach (Vector3 point in pointList)
                    {
                        mid += point;
                    }

                    mid = mid / ((double)(pointList.Count()));

                    double minX = plateProfile.Points.Values.Select(point => point.X).Min();
                    double maxX = plateProfile.Points.Values.Select(point => point.X).Max();
                    double midX = (maxX - minX) / 2.0d;
                    double minY = plateProfile.Points.Values.Select(point => point.Y).Min();
                    double maxY = plateProfile.Points.Values.Select(point => point.Y).Max();
                    double midY = (maxY - minY) / 2.0d;

                    // The plate's points must include ids 1, 2 and 4, and the profile must have an
                    // insertion point with id 1. A missing key throws KeyNotFoundException, and
                    // nothing between here and LoadDocument catches it.
                    Vector3 VectorU = plate.Points[1].AsVector3() - plate.Points[4].AsVector3();
                    Vector3 VectorUHat = VectorU.GetNormalizedCopy();

                    // The plate and segment normals are compared with != below to choose which
                    // segment corner sets each end plane's offset.
                    Vector3 plateNormal = Functions.CalculateNormal(plate.Points.Values.Select(point => point.AsVector3()).ToList());
                    List<Vector3> segmentPoints = segment.Points.Values.Select(point => point.AsVector3()).ToList();
                    Vector3 segmentNormal = Functions.CalculateNormal(segmentPoints);

                    // Both offsets at 0 means the segment uses the whole profile; otherwise only a
                    // band of the profile is kept.
                    if (segment.ProfileStart == 0 && segment.ProfileEnd == 0)
                    {

                        //Then apply a little move to give the face some clearance in z direction to allow surfaces to intersection or work with the ellipse creation
                        for (int i = 0; i < pointList.Length; i++)
                        {
                            // Each profile point is shifted by the profile's insertion point 1
                            // before extrusion.
                            pointList[i] += plateProfile.InsertionPoints[1].AsVector3();
                        }
                        //Create the solid
                        Shared.Geometry.SolidModel.BrepSolid flat = CreateBRepFromPoints(pointList, -Vector3.ZAxis * (VectorU.Length()));

                        //Select the front and back face
                        Shared.Geometry.SolidModel.Face faceOne = flat.FaceList.FirstOrDefault(face => ((Shared.Geometry.SolidModel.Plane)face.Surface).Normal == -Vector3.ZAxis);
                        // The faces are picked by their plane normal before the transform. The -Z
                        // face is where the extrusion starts and the +Z face is where it ends.
                        Shared.Geometry.SolidModel.Face faceTwo = flat.FaceList.FirstOrDefault(face => ((Shared.Geometry.SolidModel.Plane)face.Surface).Normal == Vector3.ZAxis);

                    
                        Vector3 posCen = plate.Points[4].AsVector3();
                        Vector3 VecU = plate.Points[4].AsVector3() - plate.Points[1].AsVector3();
                        Vector3 VecUHat = VecU.GetNormalizedCopy();
                        Vector3 VecV = plate.Points[2].AsVector3() - plate.Points[1].AsVector3();
                        Vector3 VecVHat = VecV.GetNormalizedCopy();
                        // The frame is built from the unit vectors running from point 1 to point 4
                        // and from point 1 to point 2, with its origin at point 4. Only its
                        // rotation is kept, and the translation is then set to point 1.
                        Matrix4 matrix = (Matrix4)new CoordinateSystem(VecUHat * VecVHat, VecVHat, VecUHat, posCen);

                        Vector3 origin;
                        Vector3 scale;
                        Matrix3 rotation;
                        matrix.DecomposeMatrix(out rotation, out origin, out scale);
                        transform = Matrix4.RotationMatrix(rotation);
                        transform.Translation = plate.Points[1].AsVector3();
                        flat.Transform(transform);

                        //We need to clean up the edge of the segment, because we are trimming a edge fo the plate
                        if (faceOne != null)
                        {
                            // The start face is projected onto a plane whose normal comes from
                            // segment points 4 and 1 and from point 1 pushed out by ten thickness
                            // vectors. The plane's offset is the Z of segment point 1, or of point
                            // 3 when the segment normal differs from the plate normal.
                            Vector3 faceOnePlane = Functions.CalculateNormal(new List<Vector3>()
                        {
                            segment.Points[4].AsVector3(),
                            segment.Points[1].AsVector3(),
                            segment.Points[1].AsVector3()+plate.ThicknessVector.AsVector3()*10.0d,
                        });
                            double faceOneDist = (segment.Points[1].AsVector3()).Z;
                            if (segmentNormal != plateNormal)
                            {
                                faceOneDist = (segment.Points[3].AsVector3()).Z;
                            }

                            Shared.Geometry.SolidModel.Surface plane = faceOne.Surface;
                            Shared.Geometry.SolidModel.Modify.ProjectOntoSurface(faceOne, new Shared.Geometry.SolidModel.Plane(faceOnePlane, faceOneDist));
                        }

                        if (faceTwo != null)
                        {
                            // The end face uses segment points 3 and 2 in the same way. Its offset
                            // is the negated Z of segment point 2, or of point 4 when the normals
                            // differ.
                            Vector3 faceTwoPlane = Functions.CalculateNormal(new List<Vector3>()
                        {
                            segment.Points[3].AsVector3(),
                            segment.Points[2].AsVector3()+plate.ThicknessVector.AsVector3()*10.0d,
                            segment.Points[2].AsVector3(),
                        });

                            plateNormal = Functions.CalculateNormal(plate.Points.Values.Select(point => point.AsVector3()).ToList());
                            segmentNormal = Functions.CalculateNormal(segmentPoints);

                            Functions.IsClockwise(segmentPoints.Select(point => new Vector2(point.X, point.Z)).ToArray());
                            double faceTwoDist = -(segment.Points[2].AsVector3()).Z;
                            if (segmentNormal != plateNormal)
                            {
                                faceTwoDist = -(segment.Points[4].AsVector3()).Z;
                            }

                            Shared.Geometry.SolidModel.Surface plane = faceTwo.Surface;
                            Shared.Geometry.SolidModel.Modify.ProjectOntoSurface(faceTwo, new Shared.Geometry.SolidModel.Plane(faceTwoPlane, faceTwoDist));
                        }

                        //Append the solid
                        brep.MoveLumps(flat);
                    }
                    else
                    {
                        _ = segment.ProfileEnd;

                        // The outer loop is the plate's outline in XY, reversed. minX, maxX, minY
                        // and maxY come from the profile points.
                        Shared.Geometry.Boolean2D.Loop2 outerProfileLoop = Shared.Geometry.Boolean2D.Loop2.From2DPositions(true, plate.Points.Values.Select(point => new Vector2(point.X, point.Y)).Reverse().ToArray());
                        List<Vector2> internalProfilePoints = new List<Vector2>();
                        double left = minX;
                        double right = maxX;
                        // The first rectangle covers the part to remove. With profile Y from 0 to
                        // 20, ProfileStart 5 and ProfileEnd 0, bottom is 0 + (20 - 5) = 15 and top
                        // is 20, so y 15 to 20 is removed. The 0.0001 margin makes the rectangle
                        // reach just past the edges.
                        double bottom = segment.ProfileEnd == 0 ? minY + ((maxY - minY) - segment.ProfileStart) : minY;
                        double top = segment.ProfileStart == 0 ? minY + ((maxY - minY) - segment.ProfileEnd) : maxY;
                        internalProfilePoints.Add(new Vector2(left - 0.0001, bottom - 0.0001));
                        internalProfilePoints.Add(new Vector2(right + 0.0001, bottom - 0.0001));
                        internalProfilePoints.Add(new Vector2(right + 0.0001, top + 0.0001));
                        internalProfilePoints.Add(new Vector2(left - 0.0001, top + 0.0001));
                        Shared.Geometry.Boolean2D.Loop2 internalProfileLoop = Shared.Geometry.Boolean2D.Loop2.From2DPositions(true, internalProfilePoints.ToArray());

                        Shared.Geometry.Boolean2D.Loop2[] resultLoopOutput = null;
                        Shared.Geometry.Boolean2D.Boolean2.Subtract(outerProfileLoop, internalProfileLoop, ref resultLoopOutput);

                        //Resulting loop replaces the internal profile
                        List<Vector2> plateProfilePoints = new List<Vector2>();
                        left = minX;
                        right = maxX;
                        // The second rectangle is the part to keep. For the same numbers, bottom
                        // is 0 and top is 0 + (20 - 5) = 15. With ProfileStart 5 and ProfileEnd
                        // 12, it runs from 8 to 15.
                        bottom = segment.ProfileEnd == 0 ? minY : minY + ((maxY - minY) - segment.ProfileEnd);
                        top = segment.ProfileStart == 0 ? maxY : minY + ((maxY - minY) - segment.ProfileStart);
                        plateProfilePoints.Add(new Vector2(left, bottom));
                        plateProfilePoints.Add(new Vector2(right, bottom));
                        plateProfilePoints.Add(new Vector2(right, top));
                        plateProfilePoints.Add(new Vector2(left, top));
                        Shared.Geometry.Boolean2D.Loop2 inverseProfileLoop = Shared.Geometry.Boolean2D.Loop2.From2DPositions(true, plateProfilePoints.ToArray());

                        // Assume we cross at the outer loop
                        Shared.Geometry.Boolean2D.Loop2[] resultLoopOutput2 = null;
                        List<Shared.Geometry.Boolean2D.Loop2[]> resultLoopList = new List<Shared.Geometry.Boolean2D.Loop2[]>();
                        foreach (Shared.Geometry.Boolean2D.Loop2 resultLoop in resultLoopOutput)
                        {
                            // Each loop left by the subtraction is intersected with the keep
                            // rectangle. Only successful intersections contribute loops to the
                            // face.
                            if (Shared.Geometry.Boolean2D.Boolean2.Intersect(resultLoop, inverseProfileLoop, ref resultLoopOutput2) == Shared.Geometry.Boolean2D.Boolean2.Result.Success)
                            {
                                resultLoopList.Add(resultLoopOutput2);
                            }
                        }

                        //Create the pointlist for the face
                        List<Shared.Geometry.SolidModel.Loop> loopList = new List<Shared.Geometry.SolidModel.Loop>();
                        foreach (Shared.Geometry.Boolean2D.Loop2[] loopResultOutput in resultLoopList)
                        {
                            foreach (Shared.Geometry.Boolean2D.Loop2 resultLoop in loopResultOutput)
                            {
                                Shared.Geometry.SolidModel.Loop flatLoop = null;
                                // Each result loop becomes a solid-model loop built from its 2D
                                // vertex positions.
                                Shared.Geometry.SolidModel.Construct.MakePolygonLoop(resultLoop.Vertices.Select(vert => vert.Position).ToArray(), ref flatLoop);
                                loopList.Add(flatLoop);
                            }
                        }
                        Shared.Geometry.SolidModel.BrepSolid flat = null;
                        // All the loops go into one face on the z 0 plane. If there are none, the
                        // method returns null and the plate gets no entity.
                        Shared.Geometry.SolidModel.Face zeroFace = new Shared.Geometry.SolidModel.Face(new Shared.Geometry.SolidModel.Plane(Vector3.ZAxis, 0), loopList.ToArray());
                        if (loopList.Count == 0) {
                            return null;
                        }
                     

                        //Then apply a little move to give the face some clearance in z direction to allow surfaces to intersection or work with the ellipse creation
                        foreach (TALLENEX.Shared.Geometry.SolidModel.Vertex vertex in zeroFace.VertexList)
                        {
                            // Vertices are turned half a turn about Z and moved by insertion point
                            // 1, the same placement used by CreatePlateSolid's profile path.
                            vertex.Position = TALLENEX.Shared.Geometry.Matrix4.RotationMatrix(TALLENEX.Shared.Geometry.Matrix3.ZRotation(Math.PI)) * vertex.Position;
                            vertex.Position += plateProfile.InsertionPoints[1].AsVector3();
                        }
                        Vector3 VecU = plate.Points[4].AsVector3() - plate.Points[1].AsVector3();
                        // The band is swept along +Z by the distance from plate point 1 to point
                        // 4, then placed with the same frame as in the full-profile case.
                        Shared.Geometry.SolidModel.Sweep.SweepFace(zeroFace, Vector3.ZAxis * VecU.Length(), out flat);

                        Vector3 posCen = plate.Points[4].AsVector3();
                        VecU = plate.Points[4].AsVector3() - plate.Points[1].AsVector3();
                        Vector3 VecUHat = VecU.GetNormalizedCopy();
                        Vector3 VecV = plate.Points[2].AsVector3() - plate.Points[1].AsVector3();
                        Vector3 VecVHat = VecV.GetNormalizedCopy();
                        Matrix4 matrix = (Matrix4)new CoordinateSystem(VecUHat * VecVHat, VecVHat, VecUHat, posCen);

                        Vector3 origin;
                        Vector3 scale;
                        Matrix3 rotation;
                        matrix.DecomposeMatrix(out rotation, out origin, out scale);
                        transform = Matrix4.RotationMatrix(rotation);
                        transform.Translation = plate.Points[1].AsVector3();
                        flat.Transform(transform);


                        //We need to clean up the edge of the segment, because we are trimming a edge fo the plate
                        Shared.Geometry.SolidModel.Face faceOne = flat.FaceList.FirstOrDefault(face => ((Shared.Geometry.SolidModel.Plane)face.Surface).Normal == -Vector3.ZAxis);
                        // Here the faces are picked after the transform. The ends are trimmed with
                        // the same planes and offsets as in the full-profile case.
                        Shared.Geometry.SolidModel.Face faceTwo = flat.FaceList.FirstOrDefault(face => ((Shared.Geometry.SolidModel.Plane)face.Surface).Normal == Vector3.ZAxis);

                        if (faceOne != null)
                        {
                            Vector3 faceOnePlane = Functions.CalculateNormal(new List<Vector3>()
                        {
                            segment.Points[4].AsVector3(),
                            segment.Points[1].AsVector3(),
                            segment.Points[1].AsVector3()+plate.ThicknessVector.AsVector3()*10.0d,
                        });
                            double faceOneDist = (segment.Points[1].AsVector3()).Z;
                            if (segmentNormal != plateNormal)
                            {
                                faceOneDist = (segment.Points[3].AsVector3()).Z;
                            }

                            Shared.Geometry.SolidModel.Surface plane = faceOne.Surface;
                            Shared.Geometry.SolidModel.Modify.ProjectOntoSurface(faceOne, new Shared.Geometry.SolidModel.Plane(faceOnePlane, faceOneDist));
                        }

                        if (faceTwo != null)
                        {
                            Vector3 faceTwoPlane = Functions.CalculateNormal(new List<Vector3>()
                        {
                            segment.Points[3].AsVector3(),
                            segment.Points[2].AsVector3()+plate.ThicknessVector.AsVector3()*10.0d,
                            segment.Points[2].AsVector3(),
                        });

                            plateNormal = Functions.CalculateNormal(plate.Points.Values.Select(point => point.AsVector3()).ToList());
                            segmentPoints = segment.Points.Values.Select(point => point.AsVector3()).ToList();
                            segmentNormal = Functions.CalculateNormal(segmentPoints);

                            double faceTwoDist = -(segment.Points[2].AsVector3()).Z;
                            if (segmentNormal != plateNormal)
                            {
                                faceTwoDist = -(segment.Points[4].AsVector3()).Z;
                            }

                            Shared.Geometry.SolidModel.Surface plane = faceTwo.Surface;
                            Shared.Geometry.SolidModel.Modify.ProjectOntoSurface(faceTwo, new Shared.Geometry.SolidModel.Plane(faceTwoPlane, faceTwoDist));
                        }

                        //Append the solid
                        brep.MoveLumps(flat);
                    }
                }
            }
            return brep;
        }

        /// <summary>
        /// Builds the solid of a plate without segments or field locations. Without a known
        /// profile, the outline is swept by the thickness and cut. With one, the profile is
        /// extruded from plate point 1 toward point 4 and oriented by points 1, 2 and 4. Cuts are
        /// subtracted in both cases, but only the profile path catches a failure.
        /// </summary>
        private Shared.Geometry.SolidModel.BrepSolid CreatePlateSolid(StruMIS.BIMReview.Interop.MBS.Plate plate, out Matrix4 transform)
        {
            string profileName = plate.Profile;
            bool profilePlate=!String.IsNullOrEmpty(profileName);
            if(profilePlate)
            {
                profilePlate = mProfiles.ContainsKey(profileName);
            }
            transform = Matrix4.Identity;
            if (profilePlate == false)
            {
                //Create the pointlist for the face
                Vector3[] pointList = plate.Points.Values.Select(point => point.AsVector3()).ToArray();

                //Create the face
                Shared.Geometry.SolidModel.Face profileFace = null;
                Shared.Geometry.SolidModel.Construct.MakePolygonFace(pointList, out profileFace);

                Vector3 extrusion = Vector3.Zero;
                Shared.Geometry.SolidModel.BrepSolid sweepSolid = null;

                Vector3 twist = plate.ThicknessVector.AsVector3();
                if (twist.Length() > 0.0)
                {
                    extrusion = plate.ThicknessVector.AsVector3();
                }
                else
                {
                    extrusion = Functions.CalculateNormal(new List<Vector3>(pointList));
                    Matrix4 posTransMatrix = Matrix4.TranslationMatrix(-0.5 * plate.Thickness * extrusion);
                    profileFace.Transform(posTransMatrix);
                }
               

                //Create the sweep (Brep Solid)
                Shared.Geometry.SolidModel.Sweep.SweepFace(profileFace, plate.Thickness * extrusion, out sweepSolid);
                // Each cut outline is swept 1000 thickness vectors long and moved back 500, so
                // along a unit thickness vector it spans -500 to +500 about the plate. A cut whose
                // outline is empty yields null and is skipped.
                if (plate.NumberOfCuts > 0)
                {
                    List<Shared.Geometry.SolidModel.BrepSolid> cuts = new List<Shared.Geometry.SolidModel.BrepSolid>();
                    foreach (StruMIS.BIMReview.Interop.MBS.Cut cut in plate.Cuts)
                    {
                        Vector3[] cutPints = cut.Points.Values.Select(point => point.AsVector3()).ToArray();
                        Shared.Geometry.SolidModel.BrepSolid cutBrep = CreateBRepFromPoints(cutPints, plate.ThicknessVector.AsVector3() * 1000.0d);
                        if (cutBrep != null)
                        {
                            cutBrep.Transform(Matrix4.TranslationMatrix(-(plate.ThicknessVector.AsVector3() * 500.0d)));
                            cuts.Add(cutBrep);
                        }
                    }
                    sweepSolid = BREP_Boolean_Subtract.PerformBREPSubtraction(sweepSolid, cuts);
                }

                //Return the Brep Solid object
                return sweepSolid;
            }
            else
            {
                //Get the profile cross section
                StruMIS.BIMReview.Interop.MBS.Profile plateProfile = mProfiles[profileName];

                //Create the pointlist for the face
                Vector3[] pointList = plateProfile.Points.Values.Select(point => point.AsVector3()).ToArray();
                // A profile listed clockwise, which has a -Z normal, is reversed so the loop is
                // built from counter-clockwise points.
                if (Functions.CalculateNormal(pointList.ToList()) == -Vector3.ZAxis)
                {
                    pointList = pointList.Reverse().ToArray();
                }
                Shared.Geometry.Boolean2D.Loop2 profileLoop = Shared.Geometry.Boolean2D.Loop2.From2DPositions(true, pointList.Select(point => new Vector2(point.X, point.Y)).ToArray());

                Shared.Geometry.SolidModel.Loop zeroLoop = null;
                Shared.Geometry.SolidModel.Construct.MakePolygonLoop(profileLoop.Vertices.Select(vert => vert.Position).ToArray(), ref zeroLoop);
                // The profile face lies on z 0 with a -Z normal, and the sweep along +Z runs away
                // from it.
                Shared.Geometry.SolidModel.Face zeroFace = new Shared.Geometry.SolidModel.Face(new Shared.Geometry.SolidModel.Plane(-Vector3.ZAxis, 0), new Shared.Geometry.SolidModel.Loop[] { zeroLoop });

                //Then apply a little move to give the face some clearance in z direction to allow surfaces to intersection or work with the ellipse creation
                foreach (TALLENEX.Shared.Geometry.SolidModel.Vertex vertex in zeroFace.VertexList)
                {
                    vertex.Position = TALLENEX.Shared.Geometry.Matrix4.RotationMatrix(TALLENEX.Shared.Geometry.Matrix3.ZRotation(Math.PI)) * vertex.Position;
                    vertex.Position += plateProfile.InsertionPoints[1].AsVector3();
                }

                Shared.Geometry.SolidModel.BrepSolid sweepSolid = null;

                // The extrusion length is the distance from plate point 1 to point 4, so points 1,
                // 2 and 4 must exist.
                Vector3 vectorUHalf = plate.Points[4].AsVector3() - plate.Points[1].AsVector3();
                Shared.Geometry.SolidModel.Sweep.SweepFace(zeroFace, Vector3.ZAxis * vectorUHalf.Length(), out sweepSolid);
                Vector3 VecU = plate.Points[4].AsVector3() - plate.Points[1].AsVector3();
                Vector3 VecUHat = VecU.GetNormalizedCopy();
                Vector3 VecV = plate.Points[2].AsVector3() - plate.Points[1].AsVector3();
                Vector3 VecVHat = VecV.GetNormalizedCopy();
                // The rotation takes its axes from the unit vectors running from point 1 to point
                // 2 and from point 1 to point 4, and the translation is point 1.
                CoordinateSystem matrix = new CoordinateSystem(VecUHat * VecVHat, VecVHat, VecUHat, Vector3.Zero);

                transform = Matrix4.RotationMatrix(matrix.Axes);
                transform.Translation = plate.Points[1].AsVector3();
                sweepSolid.Transform(transform);

                if(sweepSolid != null)
                {
                    if (plate.NumberOfCuts > 0)
                    {
                        try
                        {
                            List<Shared.Geometry.SolidModel.BrepSolid> cuts = new List<Shared.Geometry.SolidModel.BrepSolid>();
                            foreach (StruMIS.BIMReview.Interop.MBS.Cut cut in plate.Cuts)
                            {
                                Vector3[] cutPints = cut.Points.Values.Select(point => point.AsVector3()).ToArray();
                                Shared.Geometry.SolidModel.BrepSolid cutBrep = CreateBRepFromPoints(cutPints, plate.ThicknessVector.AsVector3() * 1000.0d);
                                // Only cut solids that are closed are subtracted here, unlike in
                                // the outline path.
                                if (cutBrep != null && cutBrep.IsClosed == true)
                                {
                                    cutBrep.Transform(Matrix4.TranslationMatrix(-(plate.ThicknessVector.AsVector3() * 500.0d)));
                                    cuts.Add(cutBrep);
                                }
                            }
                            sweepSolid = BREP_Boolean_Subtract.PerformBREPSubtraction(sweepSolid, cuts);
                        }
                        catch (Exception ex) {
                            // The plate keeps its uncut solid, and the user is told its cuts are missing.
                            ErrorHandler.Instance.ReportErrorMessageBoxNoLog("The cuts of plate " + plate.Mark + " could not be made.", ex, ErrorHandler.ErrorLevel.Error);
                        }
                    }
                }
              
                return sweepSolid;
            }
        }

        /// <summary>
        /// Extrudes a polygon along a vector. Empty input returns null.
        /// </summary>
        private Shared.Geometry.SolidModel.BrepSolid CreateBRepFromPoints(Vector3[] points, Vector3 extrusionVector)
        {
            //Check the points
            if (points.Length == 0)
            {
                return null;
            }

            //Create the face
            Shared.Geometry.SolidModel.Face face;
            Shared.Geometry.SolidModel.Construct.MakePolygonFace(points, out face);

            //We need to make sure the points are in the correct order - counter clock wise
            Vector3 faceNormal = ((Shared.Geometry.SolidModel.Plane)face.Surface).Normal;
            Vector3 extrusionDirection = extrusionVector.GetNormalizedCopy();
            // The face is reversed when Acos of the % product of the two unit vectors is above
            // π/2, that is, when its normal points more than 90 degrees away from the extrusion.
            if (Math.Acos(faceNormal % extrusionDirection) > Math.PI / 2)
            {
                face.Surface.Reverse();
            }

            //Sweep the face
            Shared.Geometry.SolidModel.BrepSolid sweepSolid = null;
            Shared.Geometry.SolidModel.Sweep.SweepFace(face, extrusionVector, out sweepSolid);

            //Return the brep
            return sweepSolid;
        }

        /// <summary>
        /// Returns the midpoint of the vertices' extent on each axis. Every coordinate is compared
        /// with the extremes kept so far, and the two extremes are averaged, so x values 2, 8 and 5
        /// give 5. An empty list leaves the extremes null, and the casts then throw
        /// InvalidOperationException.
        /// </summary>
        private Vector3 GetCentrePoint(IEnumerable<TALLENEX.Shared.Geometry.SolidModel.Vertex> vertexList)
        {
            double? minX = null;
            double? maxX = null;
            double? minY = null;
            double? maxY = null;
            double? minZ = null;
            double? maxZ = null;
            foreach (TALLENEX.Shared.Geometry.SolidModel.Vertex v in vertexList)
            {
                if (!minX.HasValue || v.Position.X > minX)
                {
                    minX = v.Position.X;
                }
                if (!maxX.HasValue || v.Position.X < maxX)
                {
                    maxX = v.Position.X;
                }
                if (!minY.HasValue || v.Position.Y > minY)
                {
                    minY = v.Position.Y;
                }
                if (!maxY.HasValue || v.Position.Y < maxY)
                {
                    maxY = v.Position.Y;
                }
                if (!minZ.HasValue || v.Position.Z > minZ)
                {
                    minZ = v.Position.Z;
                }
                if (!maxZ.HasValue || v.Position.Z < maxZ)
                {
                    maxZ = v.Position.Z;
                }
            }


            double midX = (((double)minX) + ((double)maxX)) / 2.0;
            double midY = (((double)minY) + ((double)maxY)) / 2.0;
            double midZ = (((double)minZ) + ((double)maxZ)) / 2.0;

            return new Vector3(midX, midY, midZ);
        }

        /// <summary>
        /// Builds the plate as faceted prisms, one per field location, then converts them to a
        /// B-rep while merging close vertices. Each field's points are added twice, the second copy
        /// moved by the thickness vector times the plate thickness.
        /// </summary>
        private Shared.Geometry.SolidModel.BrepSolid CreateFieldedPlateSolid(StruMIS.BIMReview.Interop.MBS.Plate plate)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<List<int>> indices = new List<List<int>>();
            foreach (StruMIS.BIMReview.Interop.MBS.FieldLocation field in plate.FieldGeometry.FieldLocations.Values)
            {
                // The file's NumberOfPoints drives the faces, so it must match the number of
                // points in the field.
                int numberOfPoints = field.NumberOfPoints;
                int first = vertices.Count;
                foreach (KeyValuePair<Int16, StruMIS.BIMReview.Interop.MBS.Point> pair in field.Points)
                {
                    Vector3 pos = pair.Value.AsVector3();
                    vertices.Add(pos);
                }
                Vector3 twister = plate.ThicknessVector.AsVector3() * plate.Thickness;
                foreach (KeyValuePair<Int16, StruMIS.BIMReview.Interop.MBS.Point> pair in field.Points)
                {
                    Vector3 pos = pair.Value.AsVector3();
                    vertices.Add(pos + twister);
                }

                List<int> come = new List<int>();
                List<int> back = new List<int>();
                // Each field is extruded into a prism. From the field's first vertex, vertices
                // 0..n-1 are the field points and n..2n-1 are the same points moved by the
                // thickness vector. Each pass adds one quad side joining point i to point i+1 on
                // both copies.
                for (int i = 0; i < numberOfPoints; i++)
                {
                    List<int> indice = new List<int>();

                    if (i != numberOfPoints - 1)
                    {
                        indice.Add(first + i);
                        indice.Add(first + i + numberOfPoints);
                        indice.Add(first + i + numberOfPoints + 1);
                        indice.Add(first + i + 1);
                    }
                    else
                    {
                        // The last side wraps round to the start. With 4 points starting at 0, the
                        // sides are 0-4-5-1, 1-5-6-2, 2-6-7-3 and 3-7-4-0.
                        indice.Add(first + i);
                        indice.Add(first + i + numberOfPoints);
                        indice.Add(first + i + 1);
                        indice.Add(first);
                    }
                    indices.Add(indice);

                    come.Add(first + i);
                    back.Add(first + i + numberOfPoints);
                }
                // Two caps close the prism: the original points in order, and the moved copy in
                // order.
                indices.Add(come);
                indices.Add(back);
            }

            Shared.Geometry.SolidModel.FacetedSolid result = new Shared.Geometry.SolidModel.FacetedSolid(vertices, indices);
            return result.ConvertToBrepSolid(Shared.Geometry.SolidModel.FacetedSolid.StitchAction.MergeCloseVertices);
        }

        /// <summary>
        /// Wraps an empty body in a weld entity carrying the weld's id and table data, and adds it
        /// to the model.
        /// </summary>
        private Entity CreateWeldEntity(StruMIS.BIMReview.Interop.MBS.Weld weld)
        {

            //Create the body that contains the geometry
            Body body = new Body(mModel);

            //Create the entity
            Entity entity = new Entity(mModel, body, Matrix4.Identity);

            //Set all the parameters
            entity.SetAttribute(" ID ", weld.WeldID);
            entity.SetAttribute("BodyType", Body.BodyType.Weld);

            //Set the wleding specific attributes
            entity.SetAttribute("Weld Table ID",  weld.WeldTableID);
            entity.SetAttribute("Plate1",  weld.Plate1);
            entity.SetAttribute("Plate2", weld.Plate2);

            //Add the final entity
            mModel.AddEntity(entity);
            return entity;
        }

        Shared.Geometry.SolidModel.FacetedSolid CreateWeldSolid(StruMIS.BIMReview.Interop.MBS.Weld weld)
        {


            List<Vector3> vertices = new List<Vector3>();
            List<List<int>> indices = new List<List<int>>();

            return new Shared.Geometry.SolidModel.FacetedSolid(vertices, indices); ;
        }
        /// <summary>
        /// Draws the grids across the combined bounding box of all models, extending 10% past it on
        /// each side. With a box from y 0 to 100, X grid lines run from y -10 to 110. All lines go
        /// to the first model's grid. With no defined box, nothing is drawn and DisplayGrid is left
        /// as it was.
        /// </summary>
        private void CreateGridLines()
        {
            Box b = new Box();
            foreach (StruWalkerModel model in mDocument.Models)
            {
                b.Expand(model.BoundingBox);
            }

            if (!b.IsDefined)
            {
                return;
            }

            double topY = b.MinPoint.Y - (b.Size.Y * 0.1);
            double bottomY = b.MaxPoint.Y + (b.Size.Y * 0.1);
            double leftX = b.MinPoint.X - (b.Size.X * 0.1);
            double rightX = b.MaxPoint.X + (b.Size.X * 0.1);


            foreach (var gridEntity in mXGrids)
            {
                mDocument.Models[0].Grid.AddGridLine(gridEntity.Name, new Vector3(gridEntity.Locate, topY, 0), new Vector3(gridEntity.Locate, bottomY, 0));
            }

            foreach (var gridEntity in mYGrids)
            {
                mDocument.Models[0].Grid.AddGridLine(gridEntity.Name, new Vector3(leftX, gridEntity.Locate, 0), new Vector3(rightX, gridEntity.Locate, 0));
            }
            mDocument.DisplayGrid = true;
        }

        /// <summary>
        /// Counts the hyphens and returns true only when every character is one, so "---" gives
        /// true and "-A-" gives false. A null name throws.
        /// </summary>
        private bool CheckPartName(string partname)
        {
            //Get the length of the string
            int stringLength = 0;
            foreach (char marker in partname)
            {
                if (marker == '-')
                {
                    stringLength++;
                }
            }
            return partname.Length == stringLength;
        }

        /// <summary>
        /// Casts a ray from the start point along the direction and returns the smallest
        /// non-negative hit parameter among the planar faces, with that face as output. Non-planar
        /// faces are ignored. When no plane is hit ahead, both the result and returnFace are null.
        /// A start point lying on a face gives 0.
        /// </summary>
        private double? FindDistanceToNearestPlane(TALLENEX.Shared.Geometry.SolidModel.BrepSolid solid, Vector3 startPosition, Vector3 direction,out TALLENEX.Shared.Geometry.SolidModel.Face returnFace)
        {
            Ray Ray = new Ray(startPosition,direction);
            double t;
            double? result=null;
            returnFace=null;

            foreach(TALLENEX.Shared.Geometry.SolidModel.Face face in solid.FaceList)
            {
                if (face.Surface is Shared.Geometry.SolidModel.Plane)
                {
                    Vector3 intersect = Vector3.Zero;
                    if (((Shared.Geometry.SolidModel.Plane)face.Surface).GetIntersection(Ray, out intersect, out t))
                    {
                        if (t >= 0 && !result.HasValue)
                        {
                            result = t;
                            returnFace = face;
                        }
                        else if (t >= 0)
                        {
                            if (t < result)
                            {
                                result = (double)t;
                                returnFace = face;
                            }
                        }
                    }
                }
            }
            return result;
        }

    }
}
