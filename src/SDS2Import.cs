/*
 * Builds a StruWalker model from an SDS2 data-transfer XML export and its companion IFC file.
 * ReadXMLFile waits for the IFC import to finish and then adds to that IFC model rather than
 * creating a new one. It renames the IFC attribute definitions, adds the SDS2 ones, and indexes
 * IFC entities and assemblies by GlobalId and by piecemark in dictionaries held on the instance.
 * Member, GroupMember and Drawing elements are then written onto those entities and assemblies.
 * Drawing and CNC files found beside the XML are attached by matching their file names against the
 * piecemark indexes. Each step reads maps or attributes written by the steps before it, so their
 * order matters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using TALLENEX.Applications.StruWalker.Controls.Forms;
using TALLENEX.Shared.ModelObjects;
using TALLENEX.Shared.Utility;
using Infragistics.Win.UltraWinDataSource;
using Entity = TALLENEX.Shared.ModelObjects.Entity;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// Uses the background worker and import flags held by BaseImport. The steps of one import
    /// share the dictionaries below, which are filled as the import proceeds and are never cleared,
    /// so a second read on the same instance would start with the first read's entries.
    /// </summary>
    internal sealed class SDS2Import : BaseImport
    {
        #region Fields

        #region constants
       
        /// <summary>
        /// Path of the SDS2 XML file. Only AsynchronousReadFiles(string) sets it. ReadXMLFile also
        /// derives the default IFC path, the default model name and the Drawings and CNC folders
        /// from it.
        /// </summary>
        private string mXMLFilePath;

        /// <summary>
        /// The IFC model that becomes the import result. Only the IFC completion handler assigns
        /// it, and every step of ReadXMLFile after ReadIFCFile writes into it directly instead of
        /// into a separate model.
        /// </summary>
        private StruWalkerModel mIfcModel;
        /// <summary>
        /// Error text from a failed IFC import or from a caught Win32Exception. ReadIFCFile uses it
        /// as the exception message when no model arrived, and falls back to a path-based message
        /// when it is null.
        /// </summary>
        private string mIfcErrorMessage;
        // SDS2 stuff
        private Dictionary<string, Entity> mGuidEntityMap = new Dictionary<string, Entity>();
        /// <summary>
        /// Maps an IFC GlobalId to its assembly and is filled in ReadXMLFile before any Member is
        /// read; with a duplicate GlobalId the later assembly replaces the earlier one.
        /// ProcessMembers reuses the assembly found here for a Member's IfcGUID and creates a new
        /// one otherwise. The entity map declared above plays the same part for Submaterial, Bolt
        /// and Weld elements.
        /// </summary>
        private Dictionary<string, Assembly> mGuidAssemblyMap = new Dictionary<string, Assembly>();
        /// <summary>
        /// Groups IFC entities by the value of their IFC Material_Piecemark attribute, not by the
        /// Piecemark attribute that this import writes later. AttachDrawings and AttachCamFiles
        /// match file names against these keys, so a file named B12.nc1 reaches every entity under
        /// key B12.
        /// </summary>
        private readonly Dictionary<string, HashSet<Entity>> mPiecemarkEntityMap = new Dictionary<string, HashSet<Entity>>();
        /// <summary>
        /// Groups assemblies by piecemark. IFC assemblies go in under their IFC Name value, and
        /// assemblies that ProcessMembers creates go in under the Member's Piecemark.
        /// ProcessDrawingBOM, the detail-sheet and detail-drawing steps of AttachDrawings, and
        /// AttachCamFiles look assemblies up here.
        /// </summary>
        private readonly Dictionary<string, HashSet<Assembly>> mPiecemarkAssemblyMap = new Dictionary<string, HashSet<Assembly>>();
        /// <summary>
        /// Maps a detail sheet name to the names that CheckForDetailOrGatherSheet registered under
        /// it. Each name is either the sheet's own name or the name of a drawing whose first
        /// IncludedOnDrawing reference is that sheet.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> mPiecemarkDetailSheetMap = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Same shape as the detail sheet map, for drawings whose DrawingType is Gather Sheet.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> mPiecemarkGatherSheetMap = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Maps a drawing name to the detail or gather sheet it was first registered with; later
        /// registrations of the same name are ignored. AttachDrawings uses it to name the sheet
        /// file for a member: with B12 mapped to G3, a file G3.pdf gives the Drawing value G3.pdf
        /// and the Drawing Number G3.
        /// </summary>
        private readonly Dictionary<string, string> mNestedDrawingMap = new Dictionary<string, string>();
        /// <summary>
        /// Maps an XML element name, as XName.ToString() gives it, to the attribute name and type
        /// chosen in the user properties dialog. It is filled only when that dialog returns OK, and
        /// ProcessUserDefinedProperties reads it for every user-defined element.
        /// </summary>
        private Dictionary<string, Tuple<string, Type>> mUserProperties = new Dictionary<string, Tuple<string, Type>>();
        /// <summary>
        /// Cleared only when the user cancels the user properties dialog. While it is true,
        /// ProcessMemberProperties passes every group outside its fixed list to
        /// ProcessUserDefinedProperties.
        /// </summary>
        private bool mLoadUserProperties = true;

        /// <summary>
        /// Each constant names an attribute definition added in CreateAttributeDefinitions and is
        /// the key used with SetAttribute and GetAttribute. Several also serve as XML element names
        /// read directly: Piecemark, Description, Sequence, Zone, Main, Grade, Length, Width,
        /// Thickness, Weight, Finish, Type, Diameter and Grip. Renaming one of these changes both
        /// the model attribute and the element looked up.
        /// </summary>
        private const string PiecemarkAttributeKey = "Piecemark";
        /// <summary>
        /// Holds the text of a submaterial's AdvanceMill element, written in ProcessSubMaterials.
        /// </summary>
        private const string PrelimMarkAttributeKey = "Advanced BOM";
        private const string IfcGUIDAttributeKey = "IFC GUID";
        private const string ManufacturingGUIDAttributeKey = "Manufacturing GUID";
        private const string ActualLengthAttributeKey = "Actual Length";
        private const string DetailLengthAttributeKey = "Detail Length";
        private const string MemberNumberAttributeKey = "Member Number";
        private const string MemberTypeAttributeKey = "Member Type";
        private const string DescriptionAttributeKey = "Description";
        private const string DateModelCompletedAttributeKey = "Date Model Completed";
        private const string SequenceAttributeKey = "Sequence";
        private const string ZoneAttributeKey = "Zone";
        private const string RevisionLevelAttributeKey = "Revision Level";
        private const string IsExistingAttributeKey = "Is Existing";
        private const string MemberDescriptionAttributeKey = "Member Description";
        private const string MemberCategoryAttributeKey = "Member Category";
        private const string HoldStatusAttributeKey = "Hold Status";
        private const string DateHeldAttributeKey = "Date Held";
        private const string ReasonForHoldAttributeKey = "Reason For Hold";
        private const string SubmittedForApprovalAttributeKey = "Submitted For Approval";
        private const string ReceivedFromApprovalAttributeKey = "Received From Approval";
        private const string ApprovalStatusAttributeKey = "Approval Status";
        private const string ProjectedFabricationCompleteAttributeKey = "Projected Fabrication Complete";
        private const string ReleasedForFabricationAttributeKey = "Released For Fabrication";
        private const string FabricationCompleteAttributeKey = "Fabrication Complete";
        private const string ProjectedShippedDateAttributeKey = "Projected Shipped Date";
        private const string ActualShipDateAttributeKey = "Actual Ship Date";
        private const string ReceivedOnJobSiteAttributeKey = "Received On Job Site";
        private const string ErectedAttributeKey = "Erected";
        private const string RouteOneDescriptionAttributeKey = "Route 1 Description";
        private const string RouteTwoDescriptionAttributeKey = "Route 2 Description";
        private const string RouteThreeDescriptionAttributeKey = "Route 3 Description";
        private const string RouteFourDescriptionAttributeKey = "Route 4 Description";
        private const string MainAttributeKey = "Main";
        private const string GradeAttributeKey = "Grade";
        private const string LengthAttributeKey = "Length";
        private const string WidthAttributeKey = "Width";
        private const string ThicknessAttributeKey = "Thickness";
        private const string SizeAttributeKey = "Size";
        private const string DiameterAttributeKey = "Diameter";
        private const string GripLengthAttributeKey = "Grip";
        private const string SurfaceAreaAttributeKey = "Surface Area";
        private const string WeightAttributeKey = "Weight";
        private const string FinishAttributeKey = "Finish";
        private const string MaterialTypeAttributeKey = "Material Type";
        private const string QuantityAttributeKey = "Quantity";
        /// <summary>
        /// Bolts and welds read their Type element through this name but store its text under the
        /// Grade attribute.
        /// </summary>
        private const string TypeAttributeKey = "Type";
        /// <summary>
        /// Shared by bolts, from FieldBolt, and welds, from FieldWeld; both store a bool.
        /// </summary>
        private const string FieldAttributeKey = "Field";
        private const string AllAroundAttributeKey = "Weld All Around";
        private const string GrooveAttributeKey = "Groove Angle";
        private const string DrawingNumberAttributeKey = "Drawing Number";
        private const string MainDrawingAttributeKey = "Main Drawing";
        /// <summary>
        /// Drawing is set on an entity's Body for gather-sheet and submaterial drawings, and on
        /// assemblies for detail-sheet and detail drawings.
        /// </summary>
        private const string DrawingAttributeKey = "Drawing";
        /// <summary>
        /// Set by AttachCamFiles to the CNC file name, either on an entity's Body or on an
        /// assembly.
        /// </summary>
        private const string CamFileAttributeKey = "CamFile";
        private const string VerifySectionSizeAttributeKey = "Request Verify Section Size";
        private const string VerifyGradeAttributeKey = "Request Verify Grade";
        private const string VerifyLengthAttributeKey = "Request Verify Length";
        private const string VerifyMemberAttributeKey = "Request Verify Member Position";
        private const string VerifyCamberAttributeKey = "Request Verify Camber";
        private const string EngineerVerifyAttributeKey = "Request Engineer Verify";
        private const string CommentOneAttributeKey = "User Comment 1";
        private const string CommentTwoAttributeKey = "User Comment 2";
        private const string CommentThreeAttributeKey = "User Comment 3";
        private const string VerifyLeftConnMaterialAttributeKey = "Request Verify Left Connection Material";
        private const string VerifyLeftLoadAttributeKey = "Request Verify Left Load";
        private const string VerifyLeftConnConfigAttributeKey = "Request Verify Left Connection Config";
        private const string TieForcesLeftAttributeKey = "Tie Forces Left";
        private const string VerifyRightConnMaterialAttributeKey = "Request Verify Right Connection Material";
        private const string VerifyRightLoadAttributeKey = "Request Verify Right Load";
        private const string VerifyRightConnConfigAttributeKey = "Request Verify Right Connection Config";
        private const string TieForcesRightAttributeKey = "Tie Forces Right";
        private const string SketchLeftAttributeKey = "Sketch Left";
        private const string SketchRightAttributeKey = "Sketch Right";
        private const string SketchGeneralAttributeKey = "Sketch General";
        private const string VerifiedSectionSizeAttributeKey = "Engineer Verified Section Size";
        private const string VerifiedGradeAttributeKey = "Engineer Verified Grade";
        private const string VerifiedLengthAttributeKey = "Engineer Verified Length";
        private const string VerifiedLeftConnAttributeKey = "Engineer Verified Left Connection";
        private const string VerifiedLeftCommentsAttributeKey = "Engineer Verified Left Comments";
        private const string VerifiedRightConnAttributeKey = "Engineer Verified Right Connection";
        private const string VerifiedRightCommentsAttributeKey = "Engineer Verified Right Comments";
        private const string VerifiedBothConnsAttributeKey = "Engineer Verified Both Connections";
        private const string VerifiedSpecialAttributeKey = "Engineer Verified Special";
        private const string VerifiedSpecialCommentsAttributeKey = "Engineer Verified Special Comments";
        private const string VerifiedMemberReadyAttributeKey = "Engineer Verified Member Ready";
        private const string ApprovedByAttributeKey = "Approved By";
        private const string ApprovedByDateAttributeKey = "Approved By Date";
        private const string EngCommentAttributeKey = "Comment";
        private const string ApprovalDepartmentAttributeKey = "Approval Department";
        private const string ReApprovalByAttributeKey = "ReApproval By";
        private const string ReApprovalDateAttributeKey = "ReApproval Date";
        private const string ReApprovalDepartmentAttributeKey = "ReApproval Department";
        private const string InputByAttributeKey = "Input By";
        private const string InputDateAttributeKey = "Input Date";
        private const string ModelCheckedByAttributeKey = "Model Checked By";
        private const string ModelCheckDateAttributeKey = "Model Check Date";
        private const string DetailedByAttributeKey = "Detailed By";
        private const string DetailedDateAttributeKey = "Detailed Date";
        private const string DetailCheckedByAttributeKey = "Detail Checked By";
        private const string DetailCheckedDateAttributeKey = "Detail Checked Date";
        private const string BackCheckedByAttributeKey = "Back Checked By";
        private const string BackCheckedDateAttributeKey = "Back Checked Date";
        private const string DetailFinalCheckByAttributeKey = "Detail Final Check By";
        private const string DetailFinalCheckDateAttributeKey = "Detail Final Check Date";
        private const string FireproofedAttributeKey = "Fireproofed";
        private const string PaintedAttributeKey = "Painted";
        private const string AessAttributeKey = "Architecturally Exposed Structural Steel";
        private const string BeamPentAttributeKey = "Beam Penetration";
        private const string SpecialCutWeldAttributeKey = "Special Cutting and Welding";
        private const string RevisionCheckedByOneAttributeKey = "Revision Checked By (1)";
        private const string RevisionCheckedDateOneAttributeKey = "Revision Checked Date (1)";
        private const string RevisionCheckedByTwoAttributeKey = "Revision Checked By (2)";
        private const string RevisionCheckedDateTwoAttributeKey = "Revision Checked Date (2)";
        private const string RevisionCheckedByThreeAttributeKey = "Revision Checked By (3)";
        private const string RevisionCheckedDateThreeAttributeKey = "Revision Checked Date (3)";
        private const string ShopSequenceAttributeKey = "Shop Sequence";
        private const string LotNameAttributeKey = "Lot Name";
        private const string LoadNumberAttributeKey = "Load Number";
        private const string LoadStatusAttributeKey = "Load Status";
        private const string BatchNumberAttributeKey = "Batch Number";
        private const string PackageNumberAttributeKey = "Package Number";
        private const string HeatCertNumberAttributeKey = "Heat Certificate Number";
        private const string StockStatusAttributeKey = "Stock Status";
        private const string PONumberAttributeKey = "Purchase Order Number";
        private const string VendorAttributeKey = "Vendor";
        private const string DateDueAttributeKey = "Date Due";
        private const string DateReceivedAttributeKey = "Date Received";
        private const string NestIdAttributeKey = "Nest Id";
        private const string NestNameAttributeKey = "Nest Name";
        private const string NestStatusAttributeKey = "Nest Status";
        private const string InstanceStatusAttributeKey = "Instance Status";
        private const string BarcodeIdAttributeKey = "Barcode Id";
        private const string CostCodeReferenceAttributeKey = "Cost Code Reference";
        private const string CostCodeDescriptionAttributeKey = "Cost Code Description";
        private const string CostCodePriceAttributeKey = "Cost Code Price";
        private const string StationCodeAttributeKey = "Station Code";
        private const string StationNameAttributeKey = "Station Name";
        private const string SentToGalvAttributeKey = "Sent To Galvaniser";
        private const string GalvanisedDateAttributeKey = "Galvanised Date";
        private const string ReceivedFromGalvAttributeKey = "Received From Galvaniser";
        private const string RejectedByErectorAttributeKey = "Rejected By Erector";
        private const string RejectedByAttributeKey = "Rejected By";
        private const string ReasonRejectedAttributeKey = "Reason Rejected";
        private const string ErectorMemberPlacedAttributeKey = "Erector Member Placed";
        private const string ErectionBoltedAttributeKey = "Erection Bolted";
        private const string ErectionWeldedAttributeKey = "Erection Welded";
        private const string ErectorNonSteelSupportedAttributeKey = "Erector Non Steel Supported";
        private const string ErectorAvailableAttributeKey = "Erector Available";
        private const string ErectorSequencesAttributeKey = "Erector Sequences";
        private const string ErectorOrderAttributeKey = "Erector Order";
        private const string ErectorCityAttributeKey = "Erector City";
        private const string ErectorLatitudeAttributeKey = "Erector Latitude";
        private const string ErectorLongitudeAttributeKey = "Erector Longitude";
        private const string IFCTaskNameOneAttributeKey = "IFC Task Name 1";
        private const string IFCTaskNameTwoAttributeKey = "IFC Task Name 2";
        private const string IFCTaskNameThreeAttributeKey = "IFC Task Name 3";
        private const string IFCTaskNameFourAttributeKey = "IFC Task Name 4";
        private const string IFCTaskNameFiveAttributeKey = "IFC Task Name 5";

        #endregion constants


        #endregion

        #region Constructors

        /// <summary>
        /// Both constructors only forward their flags to BaseImport. The XML path is supplied
        /// later, through AsynchronousReadFiles(string).
        /// </summary>
        public SDS2Import(bool importToExistingDocument)
            : base(importToExistingDocument)
        {
        }

        public SDS2Import(bool importToExistingDocument, bool useAlternateImportHandling)
            : base(importToExistingDocument, useAlternateImportHandling)
        {
        }

        #endregion

        #region Protected interface

        /// <summary>
        /// Returns the enriched IFC model from ReadXMLFile. Exceptions from XML parsing, from a
        /// failed IFC read or from unparsable values in the export are not caught here and
        /// propagate to the caller.
        /// </summary>
        protected override StruWalkerModel LoadModel()
        {
            StruWalkerModel sdsTwoModel = ReadXMLFile();

            return sdsTwoModel;
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Starts the worker with whatever mXMLFilePath already holds, so it only has a path to
        /// read after the overload that takes a path has run. BackgroundWorker.RunWorkerAsync
        /// throws InvalidOperationException while the worker is still busy.
        /// </summary>
        public void AsynchronousReadFiles()
        {
            base.mBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Sets the path before starting the worker, because ReadXMLFile reads mXMLFilePath for the
        /// XML file, the IFC file and the drawing folders.
        /// </summary>
        public void AsynchronousReadFiles(string xmlFilePath)
        {
            mXMLFilePath = xmlFilePath;

            base.mBackgroundWorker.RunWorkerAsync();
        }
        #endregion

        #region Private helpers

        /// <summary>
        /// Blocks until the IFC import has finished, because ReadXMLFile uses mIfcModel straight
        /// after this returns. Without a model, from a failed read or a Win32Exception from the IFC
        /// reader, it throws with that error.
        /// </summary>
        private void ReadIFCFile(string ifcFilePath)
        {
            // Only a Win32Exception is caught here. Other exceptions from creating or starting the
            // IFC import propagate unchanged, without reaching the model check below.
            try
            {
                // read ifc file
                IfcImport ifcImport = new IfcImport(ifcFilePath, mImportToExistingDocument);
                // Subscribed before AsynchronousRead starts the worker, so the completion cannot
                // happen before a handler is attached.
                ifcImport.BackgroundWorker.RunWorkerCompleted += IFCBackgroundWorker_RunWorkerCompleted;
                ifcImport.AsynchronousRead();
                // Waits by polling IsBusy every 10 ms. Application.DoEvents keeps this thread's
                // window messages moving, so a completion event posted to this thread's message
                // loop can still run while the loop waits.
                while (ifcImport.BackgroundWorker.IsBusy)
                {
                    System.Threading.Thread.Sleep(10);
                    Application.DoEvents();
                }
            }
            catch (Win32Exception ex) { mIfcErrorMessage = ex.Message; }
            // Reached both after a normal finish and after a caught Win32Exception. Without a
            // model the import cannot go on, because ReadXMLFile writes into mIfcModel directly.
            if (mIfcModel == null)
            {
                // Falls back to a message naming the path when no error text was recorded, for
                // example when the IFC document held no models or the worker result was not an
                // ImportResult.
                throw new InvalidDataException(mIfcErrorMessage ?? "No model read from " + ifcFilePath);
            }
        }

        /// <summary>
        /// Runs when the IFC worker completes. A failed or empty import only keeps its error for
        /// ReadIFCFile and returns early, so mIfcModel is left unchanged. Only the first model of
        /// the IFC document is used.
        /// </summary>
        private void IFCBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ImportResult result;

            // Any other result type leaves both fields untouched, so ReadIFCFile then throws its
            // fallback message. Reading e.Result rethrows the worker's exception when the worker
            // failed.
            if ((result = e.Result as ImportResult) != null)
            {
                // An error message takes precedence even when a document came back with it.
                if (!String.IsNullOrEmpty(result.ErrorMessage) || result.Document == null)
                {
                    mIfcErrorMessage = result.ErrorMessage;
                    return;
                }

                var ifcDocument = result.Document;

                // A document with no models leaves mIfcModel null, which ReadIFCFile turns into an
                // InvalidDataException.
                if (ifcDocument.Models.Count > 0)
                {
                    mIfcModel = ifcDocument.Models[0];
                }
            }
        }

        /// <summary>
        /// Drives the import in a fixed order: MetaData and the IFC model first, then attribute
        /// definitions, the GUID and piecemark indexes, the user properties dialog, members, group
        /// members, drawings and CNC files. Each later step reads maps or attributes written by an
        /// earlier one. Progress is reported at 5, 45 and 50, then rises inside ProcessMembers, and
        /// ends at 89 and 98.
        /// </summary>
        private StruWalkerModel ReadXMLFile()
        {
            // read sds file
            XElement doc = XElement.Load(mXMLFilePath);
            if (doc != null)
            {
                // Defaults used when the export has no MetaData or lacks the matching child
                // element: folders named Drawings and CNC beside the XML file, and the XML file
                // name without its extension as the model name.
                string drawingDirectoryName = "Drawings";
                string cncDirectoryName = "CNC";
                string sdsTwoFileName = Path.GetFileNameWithoutExtension(mXMLFilePath);

                // Takes the first MetaData element anywhere in the document; only its direct
                // children are read.
                XElement metaData = doc.Descendants("MetaData").FirstOrDefault();
                if (metaData != null)
                {
                    var drawingDirectoryNameEle = metaData.Element("DrawingDirectory");
                    // An empty DrawingDirectory element gives an empty name, and Path.Combine then
                    // resolves it to the XML file's own folder.
                    drawingDirectoryName = drawingDirectoryNameEle != null ? drawingDirectoryNameEle.Value : drawingDirectoryName;

                    var cncDirectoryNameEle = metaData.Element("CNCDirectory");
                    cncDirectoryName = cncDirectoryNameEle != null ? cncDirectoryNameEle.Value : cncDirectoryName;

                    var fileNameEle = metaData.Element("Job");
                    // The Job element, when present, becomes the model name instead of the file
                    // name.
                    sdsTwoFileName = fileNameEle != null ? fileNameEle.Value : sdsTwoFileName;

                    //Read IFC file
                    mBackgroundWorker.ReportProgress(5, TALLENEX.Shared.StruCad.StruCadSystemStrings.ExtractingGeometryCaption);
                    // IFCFileName is combined with the XML file's folder, and Path.Combine returns
                    // an absolute IFCFileName unchanged. Without it the path is derived from the
                    // XML path: the extension becomes .ifc and SDS2DataTransfer is replaced by
                    // SDS2IFC anywhere in the full path, case-sensitively. So
                    // C:\jobs\SDS2DataTransfer_A.xml gives C:\jobs\SDS2IFC_A.ifc.
                    var ifcFileNameEle = metaData.Element("IFCFileName");
                    string ifcFilePath = ifcFileNameEle != null ? Path.Combine(Path.GetDirectoryName(mXMLFilePath), ifcFileNameEle.Value) : Path.ChangeExtension(mXMLFilePath, ".ifc").Replace("SDS2DataTransfer", "SDS2IFC");
                    // Blocks until the IFC import ends and throws if it produced no model, so
                    // mIfcModel is set for everything below.
                    ReadIFCFile(ifcFilePath);
                }
                else
                {
                    // Same derived IFC path as when MetaData lacks IFCFileName; the job name and
                    // folder names keep their defaults.
                    ReadIFCFile(Path.ChangeExtension(mXMLFilePath, ".ifc").Replace("SDS2DataTransfer", "SDS2IFC"));
                }

                // Only mIfcModel is used from here on. Without MetaData the IFC file is the one
                // derived from the XML path, as without an IFCFileName entry.
                mIfcModel.Source = StruWalkerModel.ModelSource.SDSTwo;
                mIfcModel.Name = sdsTwoFileName;

                // add attribute defni
                CreateAttributeDefinitions(mIfcModel);

                // create map from guid to entities
                mBackgroundWorker.ReportProgress(45, TALLENEX.Shared.StruCad.StruCadSystemStrings.ProcessingAttributesCaption);
                // These names come from the prefixing done by CreateAttributeDefinitions just
                // above, so that call has to stay before these lookups. IFC Name and IFC
                // Material_Piecemark become the piecemark keys for assemblies and entities.
                AttributeDefinition ifcGlobalIdAttributeDefinition = mIfcModel.GetAttributeDefinitionByName("IFC GlobalId");
                AttributeDefinition ifcNameAttributeDefinition = mIfcModel.GetAttributeDefinitionByName("IFC Name");
                AttributeDefinition ifcMaterialPieceMarkAttributeDefinition = mIfcModel.GetAttributeDefinitionByName("IFC Material_Piecemark");
                // Indexes every IFC entity: by GlobalId for the Submaterial, Bolt and Weld steps,
                // and by IFC Material_Piecemark for matching drawing and CNC files. An entity
                // lacking one of the two attributes is left out of that one map only.
                foreach (var entity in mIfcModel.Entities)
                {
                    string ifcGUID = null;
                    if (entity.Attributes.TryGetValue(ifcGlobalIdAttributeDefinition, ref ifcGUID))
                    {
                        // A duplicate GlobalId replaces the earlier entity, so only the last
                        // entity with that id receives SDS2 data.
                        mGuidEntityMap[ifcGUID] = entity;
                    }

                    string piecemark = null;
                    // One set per piecemark, so several entities sharing a mark, such as two
                    // plates marked p12, are all tagged when a file named p12 is found.
                    if (entity.Attributes.TryGetValue(ifcMaterialPieceMarkAttributeDefinition, ref piecemark))
                    {
                        if (!mPiecemarkEntityMap.ContainsKey(piecemark))
                        {
                            mPiecemarkEntityMap[piecemark] = new HashSet<Entity>();
                        }
                        mPiecemarkEntityMap[piecemark].Add(entity);
                    }

                }
                // create map from guid to assemblies
                foreach (var assembles in mIfcModel.Assemblies)
                {
                    // Assemblies are indexed the same way, but by IFC Name, which stands in for
                    // the piecemark when drawings, bills of material and CNC files are matched to
                    // assemblies.
                    string ifcGUID = null;
                    if (assembles.Attributes.TryGetValue(ifcGlobalIdAttributeDefinition, ref ifcGUID))
                    {
                        mGuidAssemblyMap[ifcGUID] = assembles;
                    }

                    string ifcName = null;
                    if (assembles.Attributes.TryGetValue(ifcNameAttributeDefinition, ref ifcName))
                    {
                        if (!mPiecemarkAssemblyMap.ContainsKey(ifcName))
                        {
                            mPiecemarkAssemblyMap[ifcName] = new HashSet<Assembly>();
                        }
                        mPiecemarkAssemblyMap[ifcName].Add(assembles);
                    }
                }

                // ProcessMembers continues upward from this value, one step per batch of members.
                mBackgroundWorker.ReportProgress(50, TALLENEX.Shared.StruCad.StruCadSystemStrings.ProcessingAttributesCaption);

                // let the user choose which user defined properties to import
                using (var userPropertiesForm = new SDS2UserPropertiesImportForm())
                {
                    // The fixed groups handled by dedicated methods. Other is not in this list, so
                    // the names of its children are offered in the dialog too, besides being typed
                    // by ProcessOtherProperties.
                    var usedElementNames = new List<XName>() { "Engineer", "Detailer", "Fabricator", "Erector", "Tasks" };
                    var userPropertyNames = new HashSet<XName>();
                    // Collects the names of elements at any depth under each remaining group,
                    // across all members. The HashSet keeps one row per name, even when many
                    // members carry it.
                    foreach (var propertiesElement in doc.Descendants("MemberProperties"))
                    {
                        foreach (var element in propertiesElement.Elements())
                        {
                            if (!usedElementNames.Contains(element.Name))
                            {
                                foreach (var propertyElement in element.Descendants())
                                {
                                    userPropertyNames.Add(propertyElement.Name);
                                }
                            }
                        }
                    }

                    foreach (var propertyName in userPropertyNames)
                    {
                        // Each row holds the element name, the attribute name and a type caption.
                        // The first two start equal, the type starts as the string caption, and
                        // the dialog may change the attribute name and the type.
                        userPropertiesForm.UltraDataSource1.Rows.Add(new object[] { propertyName.ToString(), propertyName.ToString(), TALLENEX.Shared.StruCad.StruCadSystemStrings.StringCaption });
                    }

                    // With no candidate names the dialog is not shown and mUserProperties stays
                    // empty.
                    if (userPropertiesForm.UltraDataSource1.Rows.Count != 0)
                    {
                        DialogResult dialogResult = userPropertiesForm.ShowDialog();
                        if (dialogResult == DialogResult.OK)
                        {
                            // Every row in the grid is imported. The type caption is turned back
                            // into a Type through the form's mDataTypes map, and a definition is
                            // added to the model under the attribute name from the second column.
                            foreach (UltraDataRow row in userPropertiesForm.UltraDataSource1.Rows)
                            {
                                Type dataType = userPropertiesForm.mDataTypes[row[2].ToString()];
                                string attributeName = row[1].ToString();
                                string elementName = row[0].ToString();
                                var userProperty = Tuple.Create(attributeName, dataType);
                                mUserProperties.Add(elementName, userProperty);
                                mIfcModel.AddAttributeDefinition(row[1].ToString(), userPropertiesForm.mDataTypes[row[2].ToString()]);
                            }
                        }
                        else if (dialogResult == DialogResult.Cancel)
                        {
                            // Cancel skips all user-defined groups for the whole import. Any
                            // result other than OK or Cancel leaves mLoadUserProperties true with
                            // no rows recorded.
                            mLoadUserProperties = false;
                        }
                    }
                }

                // read member elements 
                ProcessMembers(doc.Descendants("Member"));

                // create and read group members
                ProcessGroupMembers(doc.Descendants("GroupMember"));

                //Read Drawing XML
                string dxfFilePath = Path.GetDirectoryName(mXMLFilePath);
                // Drawing and CNC folder names from MetaData are taken relative to the XML file's
                // folder.
                string drawingDirectory = Path.Combine(dxfFilePath, drawingDirectoryName);
                string cncDirectory = Path.Combine(dxfFilePath, cncDirectoryName);
                // ProcessDrawings runs only when the drawing folder exists, so the BOM updates and
                // the sheet maps are skipped together with the attachment. It has to run before
                // AttachDrawings, which reads the maps it fills.
                if (Directory.Exists(drawingDirectory))
                {
                    ProcessDrawings(doc.Descendants("Drawing"));
                    AttachDrawings(drawingDirectory, mIfcModel);
                }

                mBackgroundWorker.ReportProgress(89, TALLENEX.Shared.StruCad.StruCadSystemStrings.AttachingDrawingsCaption);
                if (Directory.Exists(cncDirectory))
                {
                    AttachCamFiles(cncDirectory, mIfcModel);
                }

                mBackgroundWorker.ReportProgress(98, TALLENEX.Shared.StruCad.StruCadSystemStrings.AttachingCamFilesCaption);
                return mIfcModel;
            }

            return null;
        }

        /// <summary>
        /// Renames the IFC definitions and inserts the SDS2 definitions. Each insert goes to index
        /// 3 and pushes the earlier inserts down, so the final order from index 3 is the reverse of
        /// the calls: Piecemark ends at 3, Advanced BOM at 4, IFC GUID at 5, and CamFile last. A
        /// new definition goes in at the mirrored place of the position it should take.
        /// </summary>
        private void CreateAttributeDefinitions(StruWalkerModel sdsTwoModel)
        {
            // prepend IFC to all default IFC definitions
            foreach (var attribute in sdsTwoModel.AttributeDefinitions)
            {
                // Definitions are matched by Key, which the rename leaves unchanged; only Name
                // gains the prefix. A new three-element array is built for every definition.
                if (!new string[3] { "Model", "FileAttachments", "LinkAttachments" }.Contains(attribute.Key))
                {
                    // For example GlobalId becomes IFC GlobalId, the name that ReadXMLFile then
                    // looks up.
                    attribute.Name = "IFC " + attribute.Name;
                }
            }

            sdsTwoModel.InsertAttributeDefinition(3, CamFileAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, DrawingAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, MainDrawingAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, DrawingNumberAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, GrooveAttributeKey, typeof(float), false);
            sdsTwoModel.InsertAttributeDefinition(3, AllAroundAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, FieldAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, TypeAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, QuantityAttributeKey, typeof(int), false);
           
            // The task and erector definitions follow the same reverse pattern, so IFC Task Name 1
            // ends up before names 2 to 5.
            sdsTwoModel.InsertAttributeDefinition(3, IFCTaskNameFiveAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, IFCTaskNameFourAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, IFCTaskNameThreeAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, IFCTaskNameTwoAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, IFCTaskNameOneAttributeKey, typeof(string), false);

            sdsTwoModel.InsertAttributeDefinition(3, ErectorLongitudeAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ErectorLatitudeAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ErectorCityAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ErectorOrderAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ErectorSequencesAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ErectorAvailableAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, ErectorNonSteelSupportedAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, ErectionWeldedAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ErectionBoltedAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ErectorMemberPlacedAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ReasonRejectedAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, RejectedByAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, RejectedByErectorAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ReceivedFromGalvAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, GalvanisedDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, SentToGalvAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, StationNameAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, StationCodeAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, CostCodePriceAttributeKey, typeof(double), false);
            sdsTwoModel.InsertAttributeDefinition(3, CostCodeDescriptionAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, CostCodeReferenceAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, BarcodeIdAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, InstanceStatusAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, NestStatusAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, NestNameAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, NestIdAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, DateReceivedAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, DateDueAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, VendorAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, PONumberAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, StockStatusAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, HeatCertNumberAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, PackageNumberAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, BatchNumberAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, LoadStatusAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, LoadNumberAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, LotNameAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ShopSequenceAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, RevisionCheckedDateThreeAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, RevisionCheckedByThreeAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, RevisionCheckedDateTwoAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, RevisionCheckedByTwoAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, RevisionCheckedDateOneAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, RevisionCheckedByOneAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, SpecialCutWeldAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, BeamPentAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, AessAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, PaintedAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, FireproofedAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, DetailFinalCheckDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, DetailFinalCheckByAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, BackCheckedDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, BackCheckedByAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, DetailCheckedDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, DetailCheckedByAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, DetailedDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, DetailedByAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ModelCheckDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ModelCheckedByAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, InputDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, InputByAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ReApprovalDepartmentAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ReApprovalDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ReApprovalByAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ApprovalDepartmentAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, EngCommentAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ApprovedByDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ApprovedByAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedMemberReadyAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedSpecialCommentsAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedSpecialAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedBothConnsAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedRightCommentsAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedRightConnAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedLeftCommentsAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedLeftConnAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedLengthAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedGradeAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifiedSectionSizeAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, SketchGeneralAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, SketchRightAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, SketchLeftAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, TieForcesRightAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifyRightConnConfigAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifyRightLoadAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifyRightConnMaterialAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, TieForcesLeftAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifyLeftConnConfigAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifyLeftLoadAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifyLeftConnMaterialAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, CommentThreeAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, CommentTwoAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, CommentOneAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, EngineerVerifyAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifyCamberAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifyMemberAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifyLengthAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifyGradeAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, VerifySectionSizeAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, MaterialTypeAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, FinishAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, GradeAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, MainAttributeKey, typeof(bool), false);
            sdsTwoModel.InsertAttributeDefinition(3, RouteFourDescriptionAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, RouteThreeDescriptionAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, RouteTwoDescriptionAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, RouteOneDescriptionAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ErectedAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ReceivedOnJobSiteAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ActualShipDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ProjectedShippedDateAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, FabricationCompleteAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ReleasedForFabricationAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ProjectedFabricationCompleteAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ApprovalStatusAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ReceivedFromApprovalAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, SubmittedForApprovalAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, ReasonForHoldAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, DateHeldAttributeKey, typeof(DateTime), false);
            sdsTwoModel.InsertAttributeDefinition(3, HoldStatusAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, MemberCategoryAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, MemberDescriptionAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, IsExistingAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, RevisionLevelAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, ZoneAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, SequenceAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, DateModelCompletedAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, MemberTypeAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, MemberNumberAttributeKey, typeof(string), false);
            // These are the unit-typed definitions. The import stores Mass, Area and Length values
            // under them after converting the exported inch and pound figures.
            sdsTwoModel.InsertAttributeDefinition(3, WeightAttributeKey, typeof(TALLENEX.Shared.Utility.Mass), false);
            sdsTwoModel.InsertAttributeDefinition(3, SurfaceAreaAttributeKey, typeof(TALLENEX.Shared.Utility.Area), false);
            sdsTwoModel.InsertAttributeDefinition(3, GripLengthAttributeKey, typeof(Length), false);
            sdsTwoModel.InsertAttributeDefinition(3, DiameterAttributeKey, typeof(Length), false);
            sdsTwoModel.InsertAttributeDefinition(3, SizeAttributeKey, typeof(Length), false);
            sdsTwoModel.InsertAttributeDefinition(3, ThicknessAttributeKey, typeof(Length), false);
            sdsTwoModel.InsertAttributeDefinition(3, WidthAttributeKey, typeof(Length), false);
            sdsTwoModel.InsertAttributeDefinition(3, LengthAttributeKey, typeof(Length), false);
            sdsTwoModel.InsertAttributeDefinition(3, DetailLengthAttributeKey, typeof(Length), false);
            sdsTwoModel.InsertAttributeDefinition(3, ManufacturingGUIDAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, IfcGUIDAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, PrelimMarkAttributeKey, typeof(string), false);
            sdsTwoModel.InsertAttributeDefinition(3, PiecemarkAttributeKey, typeof(string), false);
        }

        /// <summary>
        /// Registers detail and gather sheets, links other drawings to the sheet they are included
        /// on, and applies each drawing's bill of material. For example, a drawing B12 whose first
        /// IncludedOnDrawing reference is the gather sheet G3 adds B12 under G3 in the gather map
        /// and records B12 to G3 in the nested map.
        /// </summary>
        private void ProcessDrawings(IEnumerable<XElement> drawings)
        {
            foreach (var drawing in drawings)
            {
                // Check if drawing is a Detail or Gather sheet
                string parentName = null;
                // This first call also sets parentName to this drawing's Name, and the second call
                // below keeps it, so a referenced sheet is registered against this drawing.
                if (!CheckForDetailOrGatherSheet(drawing, ref parentName))
                {
                    // if the drawing isnt a detail or gather sheet will look for a linked drawing
                    var attachedDrawingReferenceCollection = drawing.Element("IncludedOnDrawing");
                    // Only drawings that are not themselves sheets look at their references.
                    if (attachedDrawingReferenceCollection != null)
                    {
                        string drawingParentName = string.Empty;

                        // Descendants finds DrawingReference elements at any depth under
                        // IncludedOnDrawing.
                        var drawingReferenceCollection = attachedDrawingReferenceCollection.Descendants("DrawingReference");
                        //we should only have one attached drawing reference at the moment
                        if (drawingReferenceCollection.Count() > 0)
                        {
                            foreach (var drawingReference in drawingReferenceCollection)
                            {
                                // Check if our attached drawing is a Detail or Gather sheet
                                CheckForDetailOrGatherSheet(drawingReference, ref parentName);
                                // Only the first reference is used; any further ones are ignored.
                                break;
                            }
                        }
                    }
                }

                // get members in drawing BOM
                ProcessDrawingBOM(drawing);
            }
        }

        /// <summary>
        /// Registers a drawing whose DrawingType is Detail Sheet or Gather Sheet under its Name and
        /// returns true; any other or missing type returns false. parentName is the name recorded
        /// under the sheet. When it arrives null it becomes the sheet's own name, so a sheet D5
        /// records D5 under D5 and maps D5 to itself in the nested map.
        /// </summary>
        private bool CheckForDetailOrGatherSheet(XElement drawing, ref string parentName)
        {
            var drawingNameElement = drawing.Element("Name");
            // A missing Name gives the empty string, which is then used as a map key like any
            // other name.
            string piecemark = drawingNameElement != null ? drawingNameElement.Value : string.Empty;

            parentName = parentName ?? piecemark;

            var drawingTypeElement = drawing.Element("DrawingType");
            // Braceless if: the whole block below belongs to this null check.
            if(drawingTypeElement != null)
                if (drawingTypeElement.Value == "Detail Sheet" || drawingTypeElement.Value == "Gather Sheet")
                {
                    // for correct hierachy, detail sheet name is piecemark, child/parent is main member
                    if (drawingTypeElement.Value == "Detail Sheet")
                    {
                        if (!mPiecemarkDetailSheetMap.ContainsKey(piecemark))
                        {
                            mPiecemarkDetailSheetMap[piecemark] = new HashSet<string>();
                        }
                        mPiecemarkDetailSheetMap[piecemark].Add(parentName);
                    }
                    else if (drawingTypeElement.Value == "Gather Sheet")
                    {
                        if (!mPiecemarkGatherSheetMap.ContainsKey(piecemark))
                        {
                            mPiecemarkGatherSheetMap[piecemark] = new HashSet<string>();
                        }
                        mPiecemarkGatherSheetMap[piecemark].Add(parentName);
                    }
                    // If the same parent name reaches here again, the first sheet recorded for it
                    // is kept.
                    if (!mNestedDrawingMap.ContainsKey(parentName))
                    {
                        mNestedDrawingMap.Add(parentName, piecemark);
                    }
                    
                    return true;
                }
           
            return false;
        }

        /// <summary>
        /// Updates entities from the bill of material of a drawing whose Name is an assembly
        /// piecemark. For each BillLine with a CreatedByModelMark, entities in every assembly with
        /// that piecemark are matched on their Piecemark attribute, first against the model mark
        /// and, if none match, against MinorMark. Description, Piecemark, Grade, Length and Weight
        /// are changed only where the attribute already exists and differs; Quantity is set
        /// whenever UnitQuantity parses.
        /// </summary>
        private void ProcessDrawingBOM(XElement drawing)
        {

            var drawingNameelement = drawing.Element("Name");
            if (drawingNameelement != null)
            {
                string piecemark = drawingNameelement.Value;
                // A drawing whose name matches no assembly piecemark contributes nothing here.
                if (mPiecemarkAssemblyMap.ContainsKey(piecemark))
                {
                    var drawingBOM = drawing.Element("BillOfMaterial");
                    
                    if (drawingBOM != null)
                    {
                        // Get all assemblies with our piecemark
                        var drawingAssemblies = mPiecemarkAssemblyMap[piecemark];
                        // Lines without a CreatedByModelMark are skipped.
                        foreach (var bomLine in drawingBOM.Elements("BillLine"))
                        {
                            
                            var modelElement = bomLine.Element("CreatedByModelMark");
                            if (modelElement != null)
                            {
                                // Both lambdas below use this as their out target; its value after
                                // the queries is not read.
                                string modelPiecemark = null;
                                string modelMark = modelElement.Value;

                                var descriptionElement = bomLine.Element("Description");
                                string description = descriptionElement != null ? descriptionElement.Value : null;

                                var totalWeightElement = bomLine.Element("TotalWeight");
                                string totalWeight = totalWeightElement != null ? totalWeightElement.Value : null;

                                var weightElement = bomLine.Element("UnitWeight");
                                string weight = weightElement != null ? weightElement.Value : null;

                                var qtyTotalElement = bomLine.Element("TotalQuantity");
                                string qtyTotal = qtyTotalElement != null ? qtyTotalElement.Value : null;

                                var qtyElement = bomLine.Element("UnitQuantity");
                                string qty = qtyElement != null ? qtyElement.Value : null;

                                var pieceMarkElement = bomLine.Element("Piecemark");
                                string bomPieceMark = pieceMarkElement != null ? pieceMarkElement.Value : null;

                                var minorMarkElement = bomLine.Element("MinorMark");
                                string minorMark = minorMarkElement != null ? minorMarkElement.Value : null;

                                var gradeElement = bomLine.Element("Grade");
                                string grade = gradeElement != null ? gradeElement.Value : null;

                                var lengthElement = bomLine.Element("Length");
                                string length = lengthElement != null ? lengthElement.Value : null;

                                foreach (var assemblie in drawingAssemblies)
                                {
                                    // Where is lazy: Any evaluates it once and the foreach
                                    // evaluates it again, so each entity's Piecemark is tested
                                    // when iteration reaches it.
                                    var modelEntities = 
                                        assemblie.Entities.Where(entity => entity.GetAttribute(PiecemarkAttributeKey, out modelPiecemark) && modelPiecemark == modelMark);

                                    // Falls back to MinorMark only when no entity in this assembly
                                    // carries the model mark.
                                    if (!modelEntities.Any())
                                    {
                                        modelEntities =
                                        assemblie.Entities.Where(entity => entity.GetAttribute(PiecemarkAttributeKey, out modelPiecemark) && modelPiecemark == minorMark);
                                    }

                                    foreach (var entity in modelEntities)
                                    {
                                        string oldValue = null;
                                        // A missing Description element gives null, and the ??
                                        // fallback then keeps the old value, so the call rewrites
                                        // the same value.
                                        if (entity.GetAttribute(DescriptionAttributeKey, out oldValue) && oldValue != description)
                                        {
                                            entity.SetAttribute(DescriptionAttributeKey, description ?? oldValue);
                                        }

                                        // The Piecemark is replaced by MinorMark, so an entity
                                        // found through the model mark carries the minor mark from
                                        // then on.
                                        if (entity.GetAttribute(PiecemarkAttributeKey, out oldValue) && oldValue !=  minorMark)
                                        {
                                            entity.SetAttribute(PiecemarkAttributeKey, minorMark ?? oldValue);
                                        }

                                        if (entity.GetAttribute(GradeAttributeKey, out oldValue) && oldValue != grade)
                                        {
                                            entity.SetAttribute(GradeAttributeKey, grade ?? oldValue);
                                        }

                                        Length oldLength;
                                        Length newLength = new Length(String.IsNullOrEmpty(length) ? 0 : Convert.ToDouble(length, CultureInfo.InvariantCulture)  * 25.4, UnitSystem.Metric);
                                        if (entity.GetAttribute(LengthAttributeKey, out oldLength) && oldLength != newLength)
                                        {
                                            // A new length equal to new Length(), as for an empty
                                            // value, keeps the old length.
                                            entity.SetAttribute(LengthAttributeKey, newLength == new Length() ? oldLength : newLength);
                                        }

                                        Mass oldWeight;
                                        // The weight text goes to Mass.Parse without a conversion
                                        // factor, unlike the other weights in this import; a
                                        // result equal to new Mass() keeps the old weight.
                                        Mass newWeight = Mass.Parse(weight);
                                        if (entity.GetAttribute(WeightAttributeKey, out oldWeight) && oldWeight != newWeight)
                                        {
                                            entity.SetAttribute(WeightAttributeKey, newWeight == new Mass() ? oldWeight : newWeight);
                                        }

                                        int qtyInt;
                                        // Quantity is written even when the entity had none
                                        // before, but only for whole numbers: 2 sets 2, while 2.5
                                        // or a missing UnitQuantity leaves it as it was.
                                        if (int.TryParse(qty, NumberStyles.Integer, CultureInfo.InvariantCulture, out qtyInt))
                                        {
                                            entity.SetAttribute(QuantityAttributeKey, qtyInt);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes each Member onto its IFC assembly, found by IfcGUID, or onto a new assembly when
        /// the GUID is unknown. It then hands the member's status, properties, submaterials, bolts
        /// and welds to the other methods. Progress starts at 50 and rises by one every
        /// memberUpdateCount members.
        /// </summary>
        private void ProcessMembers(IEnumerable<XElement> members)
        {
            int memberCount = 0;
            int totalProgress = 50;
            // Count walks the Member descendants once before the loop walks them again. The gap
            // keeps the reports under 30: 300 members give a gap of 11 and 27 reports, valued 50
            // to 76, and 10 members give a gap of 1 and 10 reports. Progress therefore stays below
            // the 89 reported after the drawings.
            int memberUpdateCount = members.Count() / 30 + 1;
            // sets piecemark and guid values on iFc assembly
            foreach (var member in members)
            {
                // A missing IfcGUID gives the empty string, which finds an assembly only if an IFC
                // assembly had an empty GlobalId.
                XElement ifcGuidEle = member.Element("IfcGUID");
                string ifcGuid = ifcGuidEle != null ? ifcGuidEle.Value : string.Empty;

                XElement pieccemarkEleement = member.Element(PiecemarkAttributeKey);
                string piecemark = pieccemarkEleement != null ? pieccemarkEleement.Value : string.Empty;

                Assembly assembly = null;
                // An IFC assembly found here is already in the piecemark map under its IFC Name,
                // so only new assemblies are added under the SDS2 Piecemark.
                if (mGuidAssemblyMap.ContainsKey(ifcGuid))
                {
                    assembly = mGuidAssemblyMap[ifcGuid];
                }
                else
                {
                    // A new assembly starts empty and is added to the model at once;
                    // ProcessSubMaterials may then attach IFC entities to it.
                    assembly = new Assembly(mIfcModel);
                    mIfcModel.AddAssembly(assembly);
                    if (!mPiecemarkAssemblyMap.ContainsKey(piecemark))
                    {
                        mPiecemarkAssemblyMap[piecemark] = new HashSet<Assembly>();
                    }
                    mPiecemarkAssemblyMap[piecemark].Add(assembly);
                }

                // These attributes are written for every member, with empty strings for missing
                // elements, and overwrite values from an earlier Member with the same GUID.
                assembly.SetAttribute(IfcGUIDAttributeKey, ifcGuid);

                assembly.SetAttribute(PiecemarkAttributeKey, piecemark);

                XElement manufacturingGuidEle = member.Element("ManufacturingGUID");
                string manufacturingGuid = manufacturingGuidEle != null ? manufacturingGuidEle.Value : string.Empty;
                assembly.SetAttribute(ManufacturingGUIDAttributeKey, manufacturingGuid);

                // ActualLength and DetailLength are inches stored as millimetres, so 240 becomes
                // 6096. An empty or missing value gives 0, and non-numeric text throws.
                XElement lengthEle = member.Element("ActualLength");
                string length = lengthEle != null ? lengthEle.Value : string.Empty;
                Length lengthVal = new Length(string.IsNullOrEmpty(length) ? 0 : Convert.ToDouble(length, CultureInfo.InvariantCulture) * 25.4, UnitSystem.Metric);
                assembly.SetAttribute(LengthAttributeKey, lengthVal);

                XElement detailLengthEle = member.Element("DetailLength");
                string detailLength = detailLengthEle != null ? detailLengthEle.Value : string.Empty;
                Length detailLengthVal = new Length(string.IsNullOrEmpty(detailLength) ? 0 : Convert.ToDouble(detailLength, CultureInfo.InvariantCulture) * 25.4, UnitSystem.Metric);
                assembly.SetAttribute(DetailLengthAttributeKey, detailLengthVal);

                XElement memberNumberEle = member.Element("MemberNumber");
                string memberNumber = memberNumberEle != null ? memberNumberEle.Value : string.Empty;
                assembly.SetAttribute(MemberNumberAttributeKey, memberNumber);

                XElement memberTypeEle = member.Element("MemberType");
                string memberType = memberTypeEle != null ? memberTypeEle.Value : string.Empty;
                assembly.SetAttribute(MemberTypeAttributeKey, memberType);

                XElement descriptionEle = member.Element(DescriptionAttributeKey);
                string description = descriptionEle != null ? descriptionEle.Value : string.Empty;
                assembly.SetAttribute(DescriptionAttributeKey, description);

                XElement sequenceEle = member.Element(SequenceAttributeKey);
                string sequence = sequenceEle != null ? sequenceEle.Value : string.Empty;
                assembly.SetAttribute(SequenceAttributeKey, sequence);

                XElement zoneEle = member.Element(ZoneAttributeKey);
                string zone = zoneEle != null ? zoneEle.Value : string.Empty;
                assembly.SetAttribute(ZoneAttributeKey, zone);
                

                // Status and properties come first. Submaterials have to follow the Sequence, Zone
                // and DetailLength writes above, because ProcessSubMaterials copies them to the
                // member's entities.
                ProcessMemberStatus(member.Element("MemberStatus"), assembly);

                ProcessMemberProperties(member.Element("MemberProperties"), assembly);

                // Descendants, so Submaterial, Bolt and Weld elements nested at any depth inside
                // the Member are found. Bolts and welds only update the entities they match and
                // are not attached to the assembly.
                ProcessSubMaterials(member.Descendants("Submaterial"), assembly, member);

                ProcessBolts(member.Descendants("Bolt"));

                ProcessWelds(member.Descendants("Weld"));

                memberCount++;

                if(memberCount % memberUpdateCount == 0)
                    mBackgroundWorker.ReportProgress(totalProgress++, TALLENEX.Shared.StruCad.StruCadSystemStrings.ProcessingAttributesCaption);
            }
        }

        /// <summary>
        /// Applies the fixed groups through their own methods, then, unless the dialog was
        /// cancelled, every other child group through ProcessUserDefinedProperties. Other is
        /// outside that list, so when user properties are on, it is passed both to
        /// ProcessOtherProperties and to ProcessUserDefinedProperties.
        /// </summary>
        private void ProcessMemberProperties(XElement propertiesElement, Assembly memberAssembly)
        {
            if (propertiesElement != null)
            {
                ProcessEngineerProperties(propertiesElement.Element("Engineer"), memberAssembly);
                ProcessDetailerProperties(propertiesElement.Element("Detailer"), memberAssembly);
                ProcessFabricatorProperties(propertiesElement.Element("Fabricator"), memberAssembly);
                ProcessErectorProperties(propertiesElement.Element("Erector"),memberAssembly);
                ProcessTasksProperties(propertiesElement.Element("Tasks"), memberAssembly);
                ProcessOtherProperties(propertiesElement.Element("Other"), memberAssembly);

                if (mLoadUserProperties)
                {
                    var usedElementNames = new List<XName>() { "Engineer", "Detailer", "Fabricator", "Erector", "Tasks" };
                    foreach (var element in propertiesElement.Elements())
                    {
                        if (!usedElementNames.Contains(element.Name))
                        {
                            ProcessUserDefinedProperties(element, memberAssembly);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps Engineer children onto assembly attributes under rules shared by every fixed group.
        /// A missing string element gives an empty string. A missing flag gives false, while a
        /// present one goes through bool.Parse. A date is set only when DateTime.TryParse succeeds
        /// in the current culture; otherwise the attribute is left as it was, so an empty date
        /// never clears an earlier value.
        /// </summary>
        private void ProcessEngineerProperties(XElement engineerElement, Assembly memberAssembly)
        {
            if (engineerElement == null)
            {
                return;
            }

            var temporaryElement = engineerElement.Element("RequestVerifySectionSize");
            // bool.Parse accepts True or false in any case with surrounding spaces; yes, 1 or an
            // empty element throws FormatException and ends the whole import.
            var temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifySectionSizeAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("RequestVerifyGrade");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifyGradeAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("RequestVerifyLength");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifyLengthAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("RequestVerifyMemberPosition");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifyMemberAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("RequestVerifyCamber");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifyCamberAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("RequestEngineerVerify");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(EngineerVerifyAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("UserComment1");
            string temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(CommentOneAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("UserComment2");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(CommentTwoAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("UserComment3");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(CommentThreeAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("RequestVerifyLeftConnMaterial");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifyLeftConnMaterialAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("RequestVerifyLeftLoad");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifyLeftLoadAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("RequestVerifyLeftConnConfig");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifyLeftConnConfigAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("TieForcesLeft");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(TieForcesLeftAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("RequestVerifyRightConnMaterial");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifyRightConnMaterialAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("RequestVerifyRightLoad");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifyRightLoadAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("RequestVerifyRightConnConfig");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifyRightConnConfigAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("TieForcesRight");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(TieForcesRightAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("SketchLeft");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(SketchLeftAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("SketchRight");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(SketchRightAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("SketchGeneral");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(SketchGeneralAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("EngineerVerifiedSectionSize");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifiedSectionSizeAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("EngineerVerifiedGrade");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifiedGradeAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("EngineerVerifiedLength");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifiedLengthAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("EngineerVerifiedLeftConn");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifiedLeftConnAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("EngineerVerifiedLeftComments");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(VerifiedLeftCommentsAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("EngineerVerifiedRightConn");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifiedRightConnAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("EngineerVerifiedRightComments");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(VerifiedRightCommentsAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("EngineerVerifiedBothConns");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifiedBothConnsAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("EngineerVerifiedSpecial");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifiedSpecialAttributeKey, temporaryBool);

            // Element names do not always follow the attribute names:
            // EngineerVerifiedSpecial_comments, ENG_Comment and ReApprovalByDate feed Engineer
            // Verified Special Comments, Comment and ReApproval Date.
            temporaryElement = engineerElement.Element("EngineerVerifiedSpecial_comments");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(VerifiedSpecialCommentsAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("EngineerVerifiedMemberReady");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(VerifiedMemberReadyAttributeKey, temporaryBool);

            temporaryElement = engineerElement.Element("ApprovedBy");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ApprovedByAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("ApprovedByDate");
            DateTime outputDate = default(DateTime);
            // DateTime.TryParse uses the current culture, so the same numeric text can be read as
            // a different day and month on machines with other regional settings.
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ApprovedByDateAttributeKey, outputDate);
            }

            temporaryElement = engineerElement.Element("ENG_Comment");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(EngCommentAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("ApprovalDepartment");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ApprovalDepartmentAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("ReApprovalBy");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ReApprovalByAttributeKey, temporaryString);

            temporaryElement = engineerElement.Element("ReApprovalByDate");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ReApprovalDateAttributeKey, outputDate);
            }

            temporaryElement = engineerElement.Element("ReApprovalDepartment");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ReApprovalDepartmentAttributeKey, temporaryString);
        }

        /// <summary>
        /// Same rules as the Engineer group. The element names for the flags and the revision
        /// checks, such as aess and RevisionCheckedBy_1, differ from the attribute names they feed.
        /// </summary>
        private void ProcessDetailerProperties(XElement detailerElement, Assembly memberAssembly)
        {
            if (detailerElement == null)
            {
                return;
            }

            var temporaryElement = detailerElement.Element("InputBy");
            string temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(InputByAttributeKey, temporaryString);

            temporaryElement = detailerElement.Element("InputDate");
            DateTime outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(InputDateAttributeKey, outputDate);
            }

            temporaryElement = detailerElement.Element("ModelCheckedBy");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ModelCheckedByAttributeKey, temporaryString);

            temporaryElement = detailerElement.Element("ModelCheckDate");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ModelCheckDateAttributeKey, outputDate);
            }

            temporaryElement = detailerElement.Element("DetailedBy");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(DetailedByAttributeKey, temporaryString);

            temporaryElement = detailerElement.Element("DetailedDate");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(DetailedDateAttributeKey, outputDate);
            }

            temporaryElement = detailerElement.Element("DetailCheckedBy");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(DetailCheckedByAttributeKey, temporaryString);


            temporaryElement = detailerElement.Element("DetailCheckedDate");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(DetailCheckedDateAttributeKey, outputDate);
            }

            temporaryElement = detailerElement.Element("BackCheckedBy");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(BackCheckedByAttributeKey, temporaryString);

            temporaryElement = detailerElement.Element("BackCheckedDate");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(BackCheckedDateAttributeKey, outputDate);
            }

            temporaryElement = detailerElement.Element("DetailFinalCheckBy");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(DetailFinalCheckByAttributeKey, temporaryString);

            temporaryElement = detailerElement.Element("DetailFinalCheckDate");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(DetailFinalCheckDateAttributeKey, outputDate);
            }

            temporaryElement = detailerElement.Element("Fireproofed");
            var temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(FireproofedAttributeKey, temporaryBool);

            temporaryElement = detailerElement.Element("Painted");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(PaintedAttributeKey, temporaryBool);

            // The element is the lower-case aess; XML names are case-sensitive, so an element
            // spelled AESS would not be read.
            temporaryElement = detailerElement.Element("aess");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(AessAttributeKey, temporaryBool);

            temporaryElement = detailerElement.Element("BeamPent");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(BeamPentAttributeKey, temporaryBool);

            temporaryElement = detailerElement.Element("SpecialCutWeld");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(SpecialCutWeldAttributeKey, temporaryBool);

            temporaryElement = detailerElement.Element("RevisionCheckedBy_1");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(RevisionCheckedByOneAttributeKey, temporaryString);

            temporaryElement = detailerElement.Element("RevisionCheckedDate_1");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(RevisionCheckedDateOneAttributeKey, outputDate);
            }

            temporaryElement = detailerElement.Element("RevisionCheckedBy_2");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(RevisionCheckedByTwoAttributeKey, temporaryString);

            temporaryElement = detailerElement.Element("RevisionCheckedDate_2");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(RevisionCheckedDateTwoAttributeKey, outputDate);
            }

            temporaryElement = detailerElement.Element("RevisionCheckedBy_3");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(RevisionCheckedByThreeAttributeKey, temporaryString);

            temporaryElement = detailerElement.Element("RevisionCheckedDate_3");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(RevisionCheckedDateThreeAttributeKey, outputDate);
            }
        }

        /// <summary>
        /// Same rules as the other groups, except CostCodePrice, which goes through double.Parse in
        /// the invariant culture. A missing price gives 0.
        /// </summary>
        private void ProcessFabricatorProperties(XElement fabricatorElement, Assembly memberAssembly)
        {
            if (fabricatorElement != null)
            {
                var temporaryElement = fabricatorElement.Element("ShopSequence");
                string temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(ShopSequenceAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("LotName");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(LotNameAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("LoadNumber");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(LoadNumberAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("LoadStatus");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(LoadStatusAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("BatchNumber");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(BatchNumberAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("PackageNumber");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(PackageNumberAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("HeatCertNumber");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(HeatCertNumberAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("StockStatus");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(StockStatusAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("PONumber");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(PONumberAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("Vendor");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(VendorAttributeKey, temporaryString);

                // The date fields follow the same rule as in the other groups: an unparsable or
                // missing date leaves the attribute unset.
                temporaryElement = fabricatorElement.Element("DateDue");
                DateTime outputDate = default(DateTime);
                if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
                {
                    memberAssembly.SetAttribute(DateDueAttributeKey, outputDate);
                }

                temporaryElement = fabricatorElement.Element("DateReceived");
                outputDate = default(DateTime);
                if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
                {
                    memberAssembly.SetAttribute(DateReceivedAttributeKey, outputDate);
                }

                temporaryElement = fabricatorElement.Element("NestId");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(NestIdAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("NestName");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(NestNameAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("NestStatus");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(NestStatusAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("InstanceStatus");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(InstanceStatusAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("BarcodeId");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(BarcodeIdAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("CostCodeReference");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(CostCodeReferenceAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("CostCodeDescription");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(CostCodeDescriptionAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("CostCodePrice");
                // double.Parse throws FormatException on empty or non-numeric text, so an empty
                // CostCodePrice element stops the import. The invariant culture makes 1,250.5 read
                // as 1250.5 whatever the current culture.
                double temporaryDouble = temporaryElement != null ? double.Parse(temporaryElement.Value, CultureInfo.InvariantCulture) : 0;
                memberAssembly.SetAttribute(CostCodePriceAttributeKey, temporaryDouble);

                temporaryElement = fabricatorElement.Element("StationCode");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(StationCodeAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("StationName");
                temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
                memberAssembly.SetAttribute(StationNameAttributeKey, temporaryString);

                temporaryElement = fabricatorElement.Element("SentToGalv");
                outputDate = default(DateTime);
                if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
                {
                    memberAssembly.SetAttribute(SentToGalvAttributeKey, outputDate);
                }

                // The element is spelled GalvanizedDate while the attribute is Galvanised Date.
                temporaryElement = fabricatorElement.Element("GalvanizedDate");
                outputDate = default(DateTime);
                if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
                {
                    memberAssembly.SetAttribute(GalvanisedDateAttributeKey, outputDate);
                }

                temporaryElement = fabricatorElement.Element("ReceivedFromGalv");
                outputDate = default(DateTime);
                if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
                {
                    memberAssembly.SetAttribute(ReceivedFromGalvAttributeKey, outputDate);
                }
            }
        }

        /// <summary>
        /// Same rules as the Engineer group. Rejected By Erector holds a date, and latitude and
        /// longitude are kept as the exported text rather than as numbers.
        /// </summary>
        private void ProcessErectorProperties(XElement erectorElement, Assembly memberAssembly)
        {
            if (erectorElement == null)
            {
                return;
            }

            var temporaryElement = erectorElement.Element("RejectedByErector");
            DateTime outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(RejectedByErectorAttributeKey, outputDate); 
            }

            temporaryElement = erectorElement.Element("RejectedBy");
            var temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(RejectedByAttributeKey, temporaryString);

            temporaryElement = erectorElement.Element("ReasonRejected");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ReasonRejectedAttributeKey, temporaryString);

            temporaryElement = erectorElement.Element("ErectorMemberPlaced");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ErectorMemberPlacedAttributeKey, outputDate); 
            }

            temporaryElement = erectorElement.Element("ErectionBolted");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ErectionBoltedAttributeKey, outputDate); 
            }

            temporaryElement = erectorElement.Element("ErectionWelded");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ErectionWeldedAttributeKey, outputDate); 
            }

            temporaryElement = erectorElement.Element("ErectorNonSteelSupported");
            var temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(ErectorNonSteelSupportedAttributeKey, temporaryBool);

            temporaryElement = erectorElement.Element("ErectorAvailable");
            temporaryBool = temporaryElement != null ? bool.Parse(temporaryElement.Value) : false;
            memberAssembly.SetAttribute(ErectorAvailableAttributeKey, temporaryBool);

            temporaryElement = erectorElement.Element("ErectorSequences");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ErectorSequencesAttributeKey, temporaryString);

            temporaryElement = erectorElement.Element("ErectorOrder");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ErectorOrderAttributeKey, temporaryString);

            temporaryElement = erectorElement.Element("ErectorCity");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ErectorCityAttributeKey, temporaryString);

            temporaryElement = erectorElement.Element("ErectorLatitude");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ErectorLatitudeAttributeKey, temporaryString);

            temporaryElement = erectorElement.Element("ErectorLongitude");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ErectorLongitudeAttributeKey, temporaryString);
        }
        /// <summary>
        /// Copies IFCTaskName_1 to IFCTaskName_5 into the five IFC Task Name attributes, each empty
        /// when its element is missing.
        /// </summary>
        private void ProcessTasksProperties(XElement tasksElement, Assembly memberAssembly)
        {
            if (tasksElement == null)
            {
                return;
            }

            var temporaryElement = tasksElement.Element("IFCTaskName_1");
            var temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(IFCTaskNameOneAttributeKey, temporaryString);

            temporaryElement = tasksElement.Element("IFCTaskName_2");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(IFCTaskNameTwoAttributeKey, temporaryString);

            temporaryElement = tasksElement.Element("IFCTaskName_3");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(IFCTaskNameThreeAttributeKey, temporaryString);

            temporaryElement = tasksElement.Element("IFCTaskName_4");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(IFCTaskNameFourAttributeKey, temporaryString);

            temporaryElement = tasksElement.Element("IFCTaskName_5");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(IFCTaskNameFiveAttributeKey, temporaryString);
        }

        /// <summary>
        /// Adds every child of Other as an attribute named by the child's local name. A definition
        /// is created the first time a name is met, typed from that first value, and later members
        /// reuse it, so the type depends on which member came first.
        /// </summary>
        private void ProcessOtherProperties(XElement otherElement, Assembly memberAssembly)
        {
            if (otherElement != null)
            {
                // Type inference order: float first, in the invariant culture with thousands
                // separators; then exactly True or False; then **NOT SET** or any parsable date;
                // otherwise string. So 1,250 becomes float, 12 becomes float, and lower-case true
                // is not a bool and ends as string.
                foreach (XElement element in otherElement.Elements())
                {
                    // Local name only, so a namespace on the element does not become part of the
                    // attribute name.
                    string temporaryString = element.Name.LocalName;
                    string temporaryStringValue = element.Value;

                    DateTime outputDate = default(DateTime);
                    bool outputBool = false;
                    float outputFloat = 0;

                    //Get the current user attribute definition
                    AttributeDefinition ad = mIfcModel.GetAttributeDefinitionByName(temporaryString);
                    //If there is no matching attribute defintion then we need to consider adding a definition
                    if (ad == null)
                    {
                        //If typeof is null then none of the other conditions below were satisfied so fallback to the default
                        Type t = null;
                        //Check if the values parse to one of the more strictly typed definitions
                        //Test for float or double
                        if (float.TryParse(temporaryStringValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out outputFloat))
                        {
                            t = typeof(float);
                        }
                        //Test for bool
                        else if ((temporaryStringValue == "True" || temporaryStringValue == "False") && bool.TryParse(temporaryStringValue, out outputBool))
                        {
                            t = typeof(bool);
                        }
                        //Test for DateTime, empty value is treated as empty datetime
                        else if (temporaryStringValue == "**NOT SET**" || DateTime.TryParse(temporaryStringValue, out outputDate))
                        {
                            t = typeof(DateTime);
                        }
                        //Default to string value
                        else
                        {
                            t = typeof(string);
                        }
                        //Add a new attribute definition
                        ad = mIfcModel.AddUserAttributeDefinition(temporaryString, t);
                    }

                    //Default output value to temporaryStringValue as default is always string type
                    object outputObj = temporaryStringValue;

                    // The value is converted to the definition's type when it parses and otherwise
                    // stored as the raw string. **NOT SET** under a DateTime definition stays
                    // text, as does abc under a float definition created from an earlier member's
                    // 12.
                    if (ad.DataType == typeof(float) && float.TryParse(temporaryStringValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out outputFloat))
                    {
                        outputObj = outputFloat;
                    }
                    else if (ad.DataType == typeof(bool) && bool.TryParse(temporaryStringValue, out outputBool))
                    {
                        outputObj = outputBool;
                    }
                    else if (ad.DataType == typeof(DateTime) && DateTime.TryParse(temporaryStringValue, out outputDate))
                    {
                        outputObj = outputDate;
                    }

                    memberAssembly.Attributes.Add(ad, outputObj);
                }
            }
        }

        /// <summary>
        /// Converts each child of a user-defined group to the type chosen in the dialog and sets it
        /// under the chosen attribute name. Unit types are read as imperial figures and stored as
        /// metric ones; other types are converted as plain values.
        /// </summary>
        private void ProcessUserDefinedProperties(XElement userDefinedElement, Assembly memberAssembly)
        {
            if (userDefinedElement == null)
            {
                return;
            }

            foreach (var element in userDefinedElement.Elements())
            {
                // Keyed by the full XName string, the same form used for the dialog rows, so an
                // element in a namespace carries it in braces.
                var properties = mUserProperties[element.Name.ToString()];
                if (properties != null)
                {
                    var attributeName = properties.Item1;
                    object attributeValue = null;
                    if (element.Value != null)
                    {
                        if (properties.Item2 == typeof(string))
                        {
                            attributeValue = Convert.ToString(element.Value);
                        }
                        else if (properties.Item2 == typeof(bool))
                        {
                            attributeValue = Convert.ToBoolean(element.Value);
                        }
                        else if (properties.Item2 == typeof(int))
                        {
                            attributeValue = Convert.ToInt32(element.Value);
                        }
                        else if (properties.Item2 == typeof(Length))
                        {
                            // Inches to millimetres: 10 gives 254.
                            attributeValue = new Length(Convert.ToDouble(element.Value, CultureInfo.InvariantCulture) * 25.4, UnitSystem.Metric);
                        }
                        else if (properties.Item2 == typeof(Area))
                        {
                            // Square inches to square millimetres, 25.4 squared: 2 gives 1290.32.
                            attributeValue = new Area(Convert.ToDouble(element.Value, CultureInfo.InvariantCulture) * 645.16, UnitSystem.Metric);
                        }
                        else if (properties.Item2 == typeof(Volume))
                        {
                            // Cubic inches to cubic millimetres, 25.4 cubed: 1 gives 16387.064.
                            attributeValue = new Volume(Convert.ToDouble(element.Value, CultureInfo.InvariantCulture) * 16387.064, UnitSystem.Metric);
                        }
                        else if (properties.Item2 == typeof(Mass))
                        {
                            // Applies the pounds-to-kilograms factor: 100 gives 45.359237.
                            attributeValue = new Mass(Convert.ToDouble(element.Value, CultureInfo.InvariantCulture) * 0.45359237, UnitSystem.Metric);
                        }
                        else if (properties.Item2 == typeof(DateTime))
                        {
                            // Convert.ToDateTime uses the current culture; numbers are read in the
                            // invariant culture. The Convert methods throw on text they cannot parse.
                            attributeValue = Convert.ToDateTime(element.Value);
                        }
                        else if (properties.Item2 == typeof(float))
                        {
                            attributeValue = Convert.ToSingle(element.Value, CultureInfo.InvariantCulture);
                        }
                    }

                    // A type outside the list above leaves attributeValue null, and nothing is set
                    // for that element.
                    if (attributeValue != null)
                    {
                        // Set by the attribute name from the dialog, which ReadXMLFile added as a
                        // definition when the dialog was accepted.
                        memberAssembly.SetAttribute(attributeName, attributeValue);
                    }
                }
            }
        }

        /// <summary>
        /// Writes MemberStatus under the same rules as the property groups: strings default to
        /// empty, and dates are set only when they parse, so a missing or **NOT SET** date leaves
        /// the attribute unset.
        /// </summary>
        private void ProcessMemberStatus(XElement memberStatus, Assembly memberAssembly)
        {
            if (memberStatus == null)
            {
                return;
            }

            var temporaryElement = memberStatus.Element("RevisionLevel");
            var temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(RevisionLevelAttributeKey, temporaryString);

            temporaryElement = memberStatus.Element("IsExisting");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(IsExistingAttributeKey, temporaryString);

            temporaryElement = memberStatus.Element("MemberDescription");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(MemberDescriptionAttributeKey, temporaryString);

            temporaryElement = memberStatus.Element("MemberCategory");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(MemberCategoryAttributeKey, temporaryString);

            temporaryElement = memberStatus.Element("HoldStatus");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(HoldStatusAttributeKey, temporaryString);

            temporaryElement = memberStatus.Element("DateHeld");
            DateTime outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(DateHeldAttributeKey, outputDate);
            }

            temporaryElement = memberStatus.Element("ReasonForHold");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ReasonForHoldAttributeKey, temporaryString);
            
            temporaryElement = memberStatus.Element("SubmittedForApproval");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(SubmittedForApprovalAttributeKey, outputDate);
            }

            temporaryElement = memberStatus.Element("ReceivedFromApproval");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ReceivedFromApprovalAttributeKey, outputDate);
            }

            temporaryElement = memberStatus.Element("ApprovalStatus");
            temporaryString = temporaryElement != null ? temporaryElement.Value : string.Empty;
            memberAssembly.SetAttribute(ApprovalStatusAttributeKey, temporaryString);

            temporaryElement = memberStatus.Element("ProjectedFabricationComplete");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ProjectedFabricationCompleteAttributeKey, outputDate);
            }

            temporaryElement = memberStatus.Element("ReleasedForFabrication");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ReleasedForFabricationAttributeKey, outputDate);
            }

            temporaryElement = memberStatus.Element("FabricationComplete");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(FabricationCompleteAttributeKey, outputDate);
            }

            temporaryElement = memberStatus.Element("ProjectedShippedDate");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ProjectedShippedDateAttributeKey, outputDate);
            }

            temporaryElement = memberStatus.Element("ActualShipDate");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ActualShipDateAttributeKey, outputDate);
            }

            temporaryElement = memberStatus.Element("ReceivedOnJobSite");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ReceivedOnJobSiteAttributeKey, outputDate);
            }

            temporaryElement = memberStatus.Element("Erected");
            outputDate = default(DateTime);
            if (temporaryElement != null && DateTime.TryParse(temporaryElement.Value, out outputDate))
            {
                memberAssembly.SetAttribute(ErectedAttributeKey, outputDate);
            }
        }

        /// <summary>
        /// Builds one parent assembly per GroupMember, named by its Piecemark, which is empty when
        /// missing. It becomes the ParentAssembly of each assembly whose Manufacturing GUID equals
        /// the text of a MainMember or Member element inside the group, compared after trimming. It
        /// runs after ProcessMembers, which writes those GUIDs.
        /// </summary>
        private void ProcessGroupMembers(IEnumerable<XElement> groupmembers)
        {
                foreach (var groupmember in groupmembers)
                {
                    XElement pieccemarkEleement = groupmember.Element(PiecemarkAttributeKey);
                    string piecemark = pieccemarkEleement != null ? pieccemarkEleement.Value : string.Empty;
                    if (piecemark != null)
                    {
                        // The parent is built before its children are found, and it is added to
                        // the model only after all of them are linked.
                        var parent = new Assembly(mIfcModel);
                        parent.SetAttribute(PiecemarkAttributeKey, piecemark);

                        object val;
                        var mainmember = groupmember.Descendants("MainMember");
                        foreach (var mmember in mainmember)
                        {
                            pieccemarkEleement = mmember;
                            piecemark = pieccemarkEleement != null ? pieccemarkEleement.Value : string.Empty;
                            if (piecemark != null)
                            {
                                // Linear search through all assemblies for every reference; the
                                // first match wins, and an unmatched reference is ignored. The out
                                // variable val is shared by both queries.
                                var assemblie = mIfcModel.Assemblies
                                    .Where(a => a.GetAttribute(ManufacturingGUIDAttributeKey, out val)
                                        && val.ToString().Trim() == mmember.Value.Trim()).FirstOrDefault();
                                // Assigning ParentAssembly replaces any earlier parent, so an
                                // assembly listed in two groups ends under the later one.
                                if (assemblie != null)
                                {
                                    assemblie.ParentAssembly = parent;
                                }                        
                            }
                        }

                        // Descendants, so Member elements at any depth inside the group count,
                        // just as MainMember ones do, and both kinds become children in the same
                        // way.
                        var members = groupmember.Descendants("Member");
                        foreach (var mmember in members)
                        {
                            pieccemarkEleement = mmember;
                            piecemark = pieccemarkEleement != null ? pieccemarkEleement.Value : string.Empty;
                            if (piecemark != null)
                            {
                                var assemblie = mIfcModel.Assemblies
                                    .Where(a => a.GetAttribute(ManufacturingGUIDAttributeKey, out val)
                                            && val.ToString().Trim() == mmember.Value.Trim()).FirstOrDefault();
                                if (assemblie != null)
                                {
                                    assemblie.ParentAssembly = parent;
                                }
                            }
                        }

                        mIfcModel.AddAssembly(parent);
                    }
                }
            
        }

        /// <summary>
        /// Writes each Submaterial onto the IFC entity with the same IfcGUID and attaches that
        /// entity to the member's assembly; submaterials with no matching entity are skipped.
        /// Lengths are read as inches and stored in millimetres, surface areas as square inches and
        /// weights as pounds.
        /// </summary>
        private void ProcessSubMaterials(IEnumerable<XElement> subMaterials, Assembly memberAssembly, XElement memberElement)
        {
            foreach (var submaterial in subMaterials)
            {
                XElement ifcGuidEle = submaterial.Element("IfcGUID");
                string ifcGuid = ifcGuidEle != null ? ifcGuidEle.Value : string.Empty;
                if (mGuidEntityMap.ContainsKey(ifcGuid))
                {
                    var entity = mGuidEntityMap[ifcGuid];
                    entity.SetAttribute(IfcGUIDAttributeKey, ifcGuid);

                    XElement pieccemarkEleement = submaterial.Element(PiecemarkAttributeKey);
                    string piecemark = pieccemarkEleement != null ? pieccemarkEleement.Value : string.Empty;
                    entity.SetAttribute(PiecemarkAttributeKey, piecemark);

                    XElement mainEle = submaterial.Element(MainAttributeKey);
                    // bool.Parse throws on anything but true or false; a missing Main element
                    // means the piece is not main.
                    bool isMain = mainEle != null ? bool.Parse(mainEle.Value) : false;
                    entity.SetAttribute(MainAttributeKey, isMain);

                    XElement mfgGuidEle = submaterial.Element("ManufacturingGUID");
                    string mfgGuid = mfgGuidEle != null ? mfgGuidEle.Value : string.Empty;                    
                    entity.SetAttribute(ManufacturingGUIDAttributeKey, mfgGuid);
                    // The Manufacturing GUID also becomes the entity's instance id, empty when the
                    // element is missing.
                    entity.SetInstanceID(mfgGuid);

                    XElement descriptionEle = submaterial.Element(DescriptionAttributeKey);
                    string description = descriptionEle != null ? descriptionEle.Value : string.Empty;
                    entity.SetAttribute(DescriptionAttributeKey, description);

                    XElement gradeEle = submaterial.Element(GradeAttributeKey);
                    string grade = gradeEle != null ? gradeEle.Value : string.Empty;
                    entity.SetAttribute(GradeAttributeKey, grade);

                    XElement lengthEle = submaterial.Element(LengthAttributeKey);
                    string length = lengthEle != null ? lengthEle.Value : string.Empty;
                    // inf and empty both give 0, while 120 gives 3048 mm.
                    Length lengthVal = new Length(string.IsNullOrEmpty(length) || length == "inf" ? 0 : Convert.ToDouble(length, CultureInfo.InvariantCulture) * 25.4, UnitSystem.Metric);
                    // A main piece with no usable length takes the member's Detail Length, which
                    // ProcessMembers writes before calling this method.
                    if (lengthVal.Millimeters == 0 && memberAssembly != null && isMain)
                    {
                        memberAssembly.GetAttribute(DetailLengthAttributeKey, out lengthVal);
                    }
                    entity.SetAttribute(LengthAttributeKey, lengthVal);

                    XElement widthEle = submaterial.Element(WidthAttributeKey);
                    string width = widthEle != null ? widthEle.Value : string.Empty;
                    Length widthVal = new Length(string.IsNullOrEmpty(width) ? 0 : Convert.ToDouble(width, CultureInfo.InvariantCulture) * 25.4, UnitSystem.Metric);
                    entity.SetAttribute(WidthAttributeKey, widthVal);

                    XElement thicknessEle = submaterial.Element(ThicknessAttributeKey);
                    string thickness = thicknessEle != null ? thicknessEle.Value : string.Empty;
                    Length thicknessVal = new Length(string.IsNullOrEmpty(thickness) ? 0 : Convert.ToDouble(thickness, CultureInfo.InvariantCulture) * 25.4, UnitSystem.Metric);
                    entity.SetAttribute(ThicknessAttributeKey, thicknessVal);

                    XElement surfaceAreaEle = submaterial.Element("SurfaceArea");
                    string surfaceArea = surfaceAreaEle != null ? surfaceAreaEle.Value : string.Empty;
                    // 2 square inches give 1290.32 square millimetres.
                    Area areaVal = new Area(string.IsNullOrEmpty(surfaceArea) ? 0 : Convert.ToDouble(surfaceArea, CultureInfo.InvariantCulture) * 645.16, UnitSystem.Metric);
                    entity.SetAttribute(SurfaceAreaAttributeKey, areaVal);

                    XElement weightEle = submaterial.Element(WeightAttributeKey);
                    string weight = weightEle != null ? weightEle.Value : string.Empty;
                    // Pounds times 0.45359237: 50 gives 22.6796185.
                    Mass weightVal = new Mass(string.IsNullOrEmpty(weight) ? 0 : Convert.ToDouble(weight, CultureInfo.InvariantCulture) * 0.45359237, UnitSystem.Metric);
                    entity.SetAttribute(WeightAttributeKey, weightVal);

                    XElement finishEle = submaterial.Element(FinishAttributeKey);
                    string finish = finishEle != null ? finishEle.Value : string.Empty;
                    entity.SetAttribute(FinishAttributeKey, finish);

                    XElement materialTypeEle = submaterial.Element("MaterialType");
                    string materialType = materialTypeEle != null ? materialTypeEle.Value : string.Empty;
                    entity.SetAttribute(MaterialTypeAttributeKey, materialType);

                    XElement advanceMillEle = submaterial.Element("AdvanceMill");
                    string advanceMill = advanceMillEle != null ? advanceMillEle.Value : string.Empty;
                    // AdvanceMill is stored under the Advanced BOM attribute.
                    entity.SetAttribute(PrelimMarkAttributeKey, advanceMill);

                    if (memberAssembly != null)
                    {
                        // The entity takes the assembly's Sequence and Zone. The description
                        // variable is reused as the out target after the entity's Description has
                        // already been written.
                        if (memberAssembly.GetAttribute(SequenceAttributeKey, out description))
                        {
                            entity.SetAttribute(SequenceAttributeKey, description);
                        }

                        if (memberAssembly.GetAttribute(ZoneAttributeKey, out description))
                        {
                            entity.SetAttribute(ZoneAttributeKey, description);
                        }

                        // attach child to assembly
                        if (!memberAssembly.Entities.Contains(entity))
                        {
                            // The Contains check keeps an entity listed once when several
                            // Submaterial elements of the member point at it.
                            memberAssembly.AddEntity(entity);
                        }
                    }
                    else if (memberElement != null)
                    {
                        var sequenceElement = memberElement.Element(SequenceAttributeKey);
                        description = sequenceElement != null ? sequenceElement.Value : string.Empty;
                        entity.SetAttribute(SequenceAttributeKey, description);

                        var zoneElement = memberElement.Element(ZoneAttributeKey);
                        description = zoneElement != null ? zoneElement.Value : string.Empty;
                        entity.SetAttribute(ZoneAttributeKey, description);
                    }
                }
            }
        }

        /// <summary>
        /// Writes each Bolt onto the IFC entity with the same IfcGuid; unmatched bolts are skipped,
        /// and matched ones are not attached to any assembly. Length, diameter and grip are inches
        /// stored in millimetres.
        /// </summary>
        private void ProcessBolts(IEnumerable<XElement> bolts)
        {
            foreach (var bolt in bolts)
            {
                // The element is IfcGuid here, while Member and Submaterial use IfcGUID; XML names
                // are case-sensitive, so the two spellings are not interchangeable.
                XElement ifcGuidEle = bolt.Element("IfcGuid");
                string ifcGuid = ifcGuidEle != null ? ifcGuidEle.Value : string.Empty;
                if (mGuidEntityMap.ContainsKey(ifcGuid))
                {
                    var entity = mGuidEntityMap[ifcGuid];
                    entity.SetAttribute(IfcGUIDAttributeKey, ifcGuid);

                    XElement mfgGuidEle = bolt.Element("ManufacturingGUID");
                    string mfgGuid = mfgGuidEle != null ? mfgGuidEle.Value : string.Empty;
                    entity.SetAttribute(ManufacturingGUIDAttributeKey, mfgGuid);

                    // The bolt's Type text is stored as its Grade.
                    XElement typeEle = bolt.Element(TypeAttributeKey);
                    string type = typeEle != null ? typeEle.Value : string.Empty;
                    entity.SetAttribute(GradeAttributeKey, type);

                    XElement finishEle = bolt.Element(FinishAttributeKey);
                    string finish = finishEle != null ? finishEle.Value : string.Empty;
                    entity.SetAttribute(FinishAttributeKey, finish);

                    XElement lengthEle = bolt.Element(LengthAttributeKey);
                    string length = lengthEle != null ? lengthEle.Value : string.Empty;
                    Length lengthVal = new Length(string.IsNullOrEmpty(length) ? 0 : Convert.ToDouble(length, CultureInfo.InvariantCulture) * 25.4, UnitSystem.Metric);
                    entity.SetAttribute(LengthAttributeKey, lengthVal);

                    XElement diameterEle = bolt.Element(DiameterAttributeKey);
                    string diameter = diameterEle != null ? diameterEle.Value : string.Empty;
                    // A 0.75 inch diameter becomes 19.05 mm.
                    Length diameterVal = new Length(string.IsNullOrEmpty(diameter) ? 0 : Convert.ToDouble(diameter, CultureInfo.InvariantCulture) * 25.4, UnitSystem.Metric);
                    entity.SetAttribute(DiameterAttributeKey, diameterVal);

                    XElement gripLengthEle = bolt.Element(GripLengthAttributeKey);
                    string gripLength = gripLengthEle != null ? gripLengthEle.Value : string.Empty;
                    Length gripLengthVal = new Length(string.IsNullOrEmpty(gripLength) ? 0 : Convert.ToDouble(gripLength, CultureInfo.InvariantCulture) * 25.4, UnitSystem.Metric);
                    entity.SetAttribute(GripLengthAttributeKey, gripLengthVal);

                    // FieldBolt goes through bool.Parse, and a missing element means false.
                    XElement fieldBoltEle = bolt.Element("FieldBolt");
                    bool isField = fieldBoltEle != null ? bool.Parse(fieldBoltEle.Value) : false;
                    entity.SetAttribute(FieldAttributeKey, isField);
                }
            }
        }

        /// <summary>
        /// Matches welds by IfcGuid as ProcessBolts does: Type goes to Grade, Size and Length are
        /// inches stored in millimetres, and WeldAllAround and FieldWeld are bools parsed with
        /// bool.Parse.
        /// </summary>
        private void ProcessWelds(IEnumerable<XElement> welds)
        {
            foreach (var weld in welds)
            {
                XElement ifcGuidEle = weld.Element("IfcGuid");
                string ifcGuid = ifcGuidEle != null ? ifcGuidEle.Value : string.Empty;
                if (mGuidEntityMap.ContainsKey(ifcGuid))
                {
                    var entity = mGuidEntityMap[ifcGuid];
                    entity.SetAttribute(IfcGUIDAttributeKey, ifcGuid);

                    XElement mfgGuidEle = weld.Element("ManufacturingGUID");
                    string mfgGuid = mfgGuidEle != null ? mfgGuidEle.Value : string.Empty;
                    entity.SetAttribute(ManufacturingGUIDAttributeKey, mfgGuid);

                    XElement typeEle = weld.Element(TypeAttributeKey);
                    string type = typeEle != null ? typeEle.Value : string.Empty;
                    entity.SetAttribute(GradeAttributeKey, type);

                    XElement sizeEle = weld.Element("Size");
                    string size = sizeEle != null ? sizeEle.Value : string.Empty;
                    // A 0.25 inch weld size becomes 6.35 mm.
                    Length sizeVal = new Length(string.IsNullOrEmpty(size) ? 0 : Convert.ToDouble(size, CultureInfo.InvariantCulture) * 25.4D, UnitSystem.Metric);
                    entity.SetAttribute(SizeAttributeKey, sizeVal);

                    XElement lengthEle = weld.Element(LengthAttributeKey);
                    string length = lengthEle != null ? lengthEle.Value : string.Empty;
                    Length lengthVal = new Length(String.IsNullOrEmpty(length) ? 0 : Convert.ToDouble(length, CultureInfo.InvariantCulture) * 25.4, UnitSystem.Metric);
                    entity.SetAttribute(LengthAttributeKey, lengthVal);

                    XElement isAllAroundEle = weld.Element("WeldAllAround");
                    bool isAllAround = isAllAroundEle != null ? bool.Parse(isAllAroundEle.Value) : false;
                    entity.SetAttribute(AllAroundAttributeKey, isAllAround);

                    XElement isFieldEle = weld.Element("FieldWeld");
                    bool isField = isFieldEle != null ? bool.Parse(isFieldEle.Value) : false;
                    entity.SetAttribute(FieldAttributeKey, isField);

                    XElement grooveEle = weld.Element("GrooveAngle");
                    string groove = grooveEle != null ? grooveEle.Value : string.Empty;
                    // The groove angle is stored as a plain float with no unit conversion.
                    // Convert.ToSingle uses the invariant culture.
                    float grooveVal = string.IsNullOrEmpty(groove) ? 0 : Convert.ToSingle(groove, CultureInfo.InvariantCulture);
                    entity.SetAttribute(GrooveAttributeKey, grooveVal);
                }
            }
        }

        /// <summary>
        /// Attaches drawing files from five subfolders in a fixed order. Gather and detail sheet
        /// files overwrite the Drawing attribute of the members registered under the sheet, while
        /// submaterial and detail drawings only fill a Drawing that is still empty, so a sheet
        /// drawing takes precedence over a piece drawing. Erection sheets are only registered with
        /// the model's DrawingsContainer.
        /// </summary>
        private void AttachDrawings(string drawingDirectory, StruWalkerModel sdsTwoModel)
        {
            // Gather Sheet Drawings
            var gatherSheetDrawingsPath = Path.Combine(drawingDirectory, "GatherSheetDrawings");
            // Gather sheet files are matched by file name to the sheet names from ProcessDrawings;
            // a file with no registered sheet is not added to the container.
            if (Directory.Exists(gatherSheetDrawingsPath))
            {
                // Getting all drawing files in GatherSheetDrawings
                foreach (var filePath in GetMultipleFiles(gatherSheetDrawingsPath, "*.dxf|*.dwg|*.pdf"))
                {
                    // The file name without its extension is the sheet name: G3.pdf gives G3.
                    string piecemark = Path.GetFileNameWithoutExtension(filePath);
                    if (mPiecemarkGatherSheetMap.ContainsKey(piecemark))
                    {
                        // Each name under the sheet is matched against the IFC piecemark index.
                        // With B12 mapped to G3, entities marked B12 get Drawing G3.pdf on their
                        // Body and Drawing Number G3. When the sheet exists as both dxf and pdf,
                        // both are processed, and the pdf, listed last by GetMultipleFiles, sets
                        // the final Drawing value.
                        foreach (var entityPiecemark in mPiecemarkGatherSheetMap[piecemark])
                        {
                            if (mPiecemarkEntityMap.ContainsKey(entityPiecemark))
                            {
                                // Set drawing attributes
                                mPiecemarkEntityMap[entityPiecemark].ToList().ForEach(entity => entity.Body.SetAttribute(DrawingAttributeKey, mNestedDrawingMap.ContainsKey(entityPiecemark) ? mNestedDrawingMap[entityPiecemark] + Path.GetExtension(filePath) : Path.GetFileName(filePath)));

                                // Set DrawingNumber
                                if (mNestedDrawingMap.ContainsKey(entityPiecemark))
                                {
                                    mPiecemarkEntityMap[entityPiecemark].ToList().ForEach(entity => entity.SetAttribute(DrawingNumberAttributeKey, mNestedDrawingMap.ContainsKey(entityPiecemark) ? mNestedDrawingMap[entityPiecemark] : Path.GetFileNameWithoutExtension(filePath)));
                                }
                            }

                            // Called for every name under the sheet, including names that match no
                            // entity, with the same file path each time.
                            var drawingfile = sdsTwoModel.DrawingsContainer.GetOrAddDrawingFile(filePath, DrawingFile.DrawingType.DetailFile);
                        }
                    }
                }
            }

            // Sub Material Drawings
            var subMaterialDrawingsPath = Path.Combine(drawingDirectory, "SubmaterialDrawings");
            // Submaterial drawings are matched directly on the entity piecemark and registered
            // whether or not any entity matches.
            if (Directory.Exists(subMaterialDrawingsPath))
            {
                foreach (string filePath in GetMultipleFiles(subMaterialDrawingsPath, "*.dxf|*.dwg|*.pdf"))
                {
                    var piecemark = Path.GetFileNameWithoutExtension(filePath);
                    if (mPiecemarkEntityMap.ContainsKey(piecemark))
                    {
                        foreach (var entity in mPiecemarkEntityMap[piecemark].ToList())
                        {
                            // Set drawing attribute to sub material drawing if main drawing doesnt exist
                            string temp = null;
                            // Only an absent or empty Drawing is filled, so gather-sheet values
                            // stay. With both p12.dxf and p12.pdf present, the dxf is listed first
                            // and wins.
                            if(!entity.Body.GetAttribute(DrawingAttributeKey, ref temp) || String.IsNullOrEmpty(temp))
                                entity.Body.SetAttribute(DrawingAttributeKey, Path.GetFileName(filePath));
                        }
                    }
                    sdsTwoModel.DrawingsContainer.GetOrAddDrawingFile(filePath, DrawingFile.DrawingType.DetailFile);
                }
            }

            // Detail Sheet Drawings
            var detailSheetDrawingsPath = Path.Combine(drawingDirectory, "DetailSheetDrawings");
            // Assemble the drawings for detail sheets
            if (Directory.Exists(detailSheetDrawingsPath))
            {
                // Getting all drawing files in Detail-sheet
                foreach (var filePath in GetMultipleFiles(detailSheetDrawingsPath, "*.dxf|*.dwg|*.pdf"))
                {
                    var piecemarkNoExtension = Path.GetFileNameWithoutExtension(filePath);
                    // A file D5 is matched to the names registered under detail sheet D5, which
                    // are D5 itself or the drawings included on it.
                    if (mPiecemarkDetailSheetMap.ContainsKey(piecemarkNoExtension))
                    {
                        foreach (var piecemark in mPiecemarkDetailSheetMap[piecemarkNoExtension])
                        {
                            // Assemblies are found by piecemark, and each gets Drawing set to the
                            // sheet file name: from the nested map when D5 is registered there,
                            // otherwise from the file name itself.
                            if (mPiecemarkAssemblyMap.ContainsKey(piecemark))
                            {
                                // Set drawing attributes
                                mPiecemarkAssemblyMap[piecemark].ToList().ForEach(assembly => assembly.SetAttribute(DrawingAttributeKey, mNestedDrawingMap.ContainsKey(piecemarkNoExtension) ? mNestedDrawingMap[piecemarkNoExtension] + Path.GetExtension(filePath) : Path.GetFileName(filePath)));
                                
                                // Set drawing attributes for main assembly specifically
                                if (mNestedDrawingMap.ContainsKey(piecemark))
                                {
                                    // Main Drawing and Drawing Number are set only when the
                                    // assembly's piecemark was itself linked to a sheet. For
                                    // example, B12 included on D5 gives Main Drawing D5.pdf and
                                    // Drawing Number D5.
                                    mPiecemarkAssemblyMap[piecemark].ToList().ForEach(assembly => assembly.SetAttribute(MainDrawingAttributeKey, mNestedDrawingMap.ContainsKey(piecemarkNoExtension) ? mNestedDrawingMap[piecemarkNoExtension] + Path.GetExtension(filePath) : Path.GetFileName(filePath)));
                                    mPiecemarkAssemblyMap[piecemark].ToList().ForEach(assembly => assembly.SetAttribute(DrawingNumberAttributeKey, mNestedDrawingMap.ContainsKey(piecemarkNoExtension) ? mNestedDrawingMap[piecemarkNoExtension] : Path.GetFileNameWithoutExtension(filePath)));
                                }
                            }

                            // Added as a detail and shop file, unlike gather sheets, which are
                            // added as detail files.
                            var drawingfile = sdsTwoModel.DrawingsContainer.GetOrAddDrawingFile(filePath, DrawingFile.DrawingType.DetailAndShopFile);
                        }
                    }
                    
                }
            }

            // Detail Drawings
            var detailDrawingsPath = Path.Combine(drawingDirectory, "DetailDrawings");
            if (Directory.Exists(detailDrawingsPath))
            {
                foreach (string filePath in GetMultipleFiles(detailDrawingsPath, "*.dxf|*.dwg|*.pdf"))
                {
                    var piecemark = Path.GetFileNameWithoutExtension(filePath);
                    // Detail drawings are matched on the assembly piecemark and, like submaterial
                    // drawings, only fill an empty Drawing; the file is registered in any case.
                    if (mPiecemarkAssemblyMap.ContainsKey(piecemark))
                    {
                        foreach (var assembly in mPiecemarkAssemblyMap[piecemark].ToList())
                        {
                            // Set drawing attribute to detail drawing if main drawing doesnt exist
                            string temp;
                            if (!assembly.GetAttribute(DrawingAttributeKey, out temp) || String.IsNullOrEmpty(temp))
                                assembly.SetAttribute(DrawingAttributeKey, Path.GetFileName(filePath));
                        }
                    }
                    sdsTwoModel.DrawingsContainer.GetOrAddDrawingFile(filePath, DrawingFile.DrawingType.DetailAndShopFile);
                }
            }

            // Erection Sheet Drawings
            var erectionSheetDrawingsPath = Path.Combine(drawingDirectory, "ErectionSheetDrawings");
            if (Directory.Exists(erectionSheetDrawingsPath))
            {
                foreach (string drawingPath in GetMultipleFiles(erectionSheetDrawingsPath, "*.dxf|*.dwg|*.pdf"))
                {
                    // Erection sheets are registered as general arrangements and attached to no
                    // member.
                    sdsTwoModel.DrawingsContainer.GetOrAddDrawingFile(drawingPath, DrawingFile.DrawingType.GeneralErectionArrangement);
                }
            }
        }

        /// <summary>
        /// Runs a recursive Directory.GetFiles for each pattern in the |-separated filter and
        /// concatenates the results in pattern order. So for *.dxf|*.dwg|*.pdf every dxf comes
        /// before every dwg and pdf, and a file matched by two patterns would appear twice.
        /// </summary>
        private IEnumerable<string> GetMultipleFiles(string drawingDirectory, string filters)
        {
            return filters.Split('|').SelectMany(filter => Directory.GetFiles(drawingDirectory, filter, System.IO.SearchOption.AllDirectories));
        }

        /// <summary>
        /// Attaches CNC files found anywhere under the CNC folder. The file name without extension
        /// is looked up first among entity piecemarks and, only when absent there, among assembly
        /// piecemarks. B12.nc1 tags the entities marked B12, or the assemblies marked B12 if there
        /// are no such entities. Files matching neither are not added to CamFileContainer.
        /// </summary>
        private void AttachCamFiles(string cncDirectory, StruWalkerModel sdsTwoModel)
        {
            // *.nc* matches any extension starting with nc, such as .nc or .nc1.
            string[] files = Directory.GetFiles(cncDirectory, "*.nc*", System.IO.SearchOption.AllDirectories);

            for (int i = 0; i < files.Length; i++)
            {
                string filePath = files[i];
                var fileNameNoExtension = Path.GetFileNameWithoutExtension(filePath);
                if (mPiecemarkEntityMap.ContainsKey(fileNameNoExtension))
                {
                    // The CNC file name goes on each matching entity's Body, as the Drawing
                    // attribute does for gather sheets.
                    mPiecemarkEntityMap[fileNameNoExtension].ToList().ForEach(entity => entity.Body.SetAttribute(CamFileAttributeKey, Path.GetFileName(filePath)));
                    sdsTwoModel.CamFileContainer.AddCamFile(Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
                }
                else if (mPiecemarkAssemblyMap.ContainsKey(fileNameNoExtension))
                {
                    // Reached only when no entity carries the name, so a mark used by both
                    // entities and assemblies tags only the entities.
                    mPiecemarkAssemblyMap[fileNameNoExtension].ToList().ForEach(assembly => assembly.SetAttribute(CamFileAttributeKey, Path.GetFileName(filePath)));
                    sdsTwoModel.CamFileContainer.AddCamFile(Path.GetDirectoryName(filePath), Path.GetFileName(filePath));
                }
            }
        }
        #endregion
    }
}
