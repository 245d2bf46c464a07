/*
 * Imports a VRML scene, with an optional HTML report, into a new StruWalkerModel. ReadVrmlFile
 * parses the VRML and walks its node tree depth-first, carrying a cumulative transform and a stack
 * of anchor descriptions; face sets and extrusions become entities, and lines inside GRID switches
 * become model grid lines. With a report, its tables are read into DataTables by position.
 * Assemblies are built from the third table, and the first table (the part list) is matched
 * against ID codes in each entity's description, tagging entities as parts, holes, bolts or welds.
 * Hole entities are then drilled into their parent parts, one assembly at a time. The steps share
 * instance state (scale, paths, description stack, grid flags, body cache and the static body-type
 * definition), so they run in this order on one instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using Hole = TALLENEX.Shared.Geometry.SolidModel.Drill.Hole;
using HtmlAgilityPack;
using TALLENEX.Shared.ModelObjects;
using TALLENEX.Shared.ModelObjects.PieceImplementations.Fitting;
using TALLENEX.Shared.StruCad;
using TALLENEX.Shared.Utility;

namespace TALLENEX.Applications.StruWalker.Controls
{
    internal class VrmlImport:BaseImport
    {
        /// <summary>
        /// Column headers are matched by exact text after the header cell is HTML-decoded and
        /// trimmed, so these strings must equal the report's wording, including case and spacing.
        /// </summary>
        private const string PartIdColumnName = "Part ID";
        private const string LocatedPartIdColumnName = "Located Part ID";
        private const string AssemblyIdColumnName = "Assembly ID";
        private const string ElementIdColumnName = "Element ID";
        private const string DesignPartIdColumnName = "Design Part ID";
        private const string ParentPartIdColumnName = "Parent Part ID";
        private const string ParentLocatedPartIdColumnName = "Parent Located Part ID";
        private const string LocatedJointSystemIdColumnName = "Located Joint System ID";
        private const string BoltIdColumnName = "Bolt ID";
        private const string BoltDiameterColumnName = "Diameter";
        private const string WeldIdColumnName = "Weld ID";
        private const string WeldWidthColumnName = "Width";
        private const string WeldTypeColumnName = "Type";
        private const string LengthColumnName = "Length";
        private const string OwnerShipColumnName = "Ownership";
        private const string BoltGradeColumnName = "Grade";
        private const string HoleIdColumnName = "Hole ID";
        private const string IsHoleColumnName = "Is Hole";
        private const string SizeColumnName = "Size";
        /// <summary>
        /// Also the key of the model's body-type attribute, written on entities and assemblies
        /// alike.
        /// </summary>
        private const string BodyTypeColumnName = "BodyType";

        /// <summary>
        /// Passed to ProgressHelper.GetTotalProgress together with 85 while entities are
        /// cross-referenced; the stage before it reports 20 and the stage after it reports 85.
        /// </summary>
        private const int CrossReferenceProgressPercentage = 30;
        /// <summary>
        /// The model being built. It is replaced on each ReadVrmlFile call and read by every later
        /// step of that call.
        /// </summary>
        private StruWalkerModel mModel;
        private string mVrmlPath;
        private string mHtmlPath;
        /// <summary>
        /// Set only by AsynchronousReadVrmlFile. ReadVrmlFile applies it to all geometry and
        /// ProcessBolt applies it to bolt sizes, so a direct ReadVrmlFile call uses whatever value
        /// the field already holds.
        /// </summary>
        private double mScale;
        /// <summary>
        /// Descriptions of the Anchor nodes currently being walked, innermost on top. Each Anchor
        /// pushes its description before its children are walked and pops it afterwards, so a shape
        /// takes the description of its nearest enclosing Anchor.
        /// </summary>
        private Stack<string> mDescriptionStack = new Stack<string>();
        /// <summary>
        /// Caches one Body per geometry node object, so a geometry node reached by several shapes
        /// is tessellated once; the entities share that Body and differ only in their transforms.
        /// </summary>
        private Dictionary<VrmlNode, Body> mVrmlNodeBodyMap = new Dictionary<VrmlNode, Body>();
        /// <summary>
        /// Label text from the most recent Text geometry read under a GRID switch. It names the
        /// next grid line and carries over until another Text replaces it.
        /// </summary>
        private string mPreviousGridText = string.Empty;
        /// <summary>
        /// True while the children of a Switch whose name starts with GRID are being walked. Only
        /// then do Text geometry and two-point IndexedLineSets feed the model grid.
        /// </summary>
        private bool mReadingGridLines = false;

        /// <summary>
        /// Static, but reassigned on every ReadVrmlFile call to the definition in that call's
        /// model. The instance methods write body types through it, so they rely on ReadVrmlFile
        /// having set it first.
        /// </summary>
        private static AttributeDefinition BodyTypeDefinition = null;
        /// <summary>
        /// Matches ID codes in descriptions: upper-case letters, then '#', then digits. For
        /// example, "P#12 LP#7" yields the pairs (P, 12) and (LP, 7).
        /// </summary>
        private static readonly Regex DescriptionIdRegex = new Regex("([A-Z]+)#(\\d+)");

        public VrmlImport(bool importToExistingDocument)
            : base(importToExistingDocument)
        {
        }

        public VrmlImport(bool importToExistingDocument, bool useAlternateImportHandling)
            : base(importToExistingDocument, useAlternateImportHandling)
        {
        }

        #region Model Loader Overrides
        /// <summary>
        /// Reads the paths stored by AsynchronousReadVrmlFile, so those fields must be set before
        /// this runs.
        /// </summary>
        protected override StruWalkerModel LoadModel()
        {
            return ReadVrmlFile(mVrmlPath, mHtmlPath);
        }
        #endregion

        /// <summary>
        /// Stores the scale and both paths in fields, which LoadModel and ReadVrmlFile read, then
        /// starts mBackgroundWorker. The fields are set before the worker starts.
        /// </summary>
        public void AsynchronousReadVrmlFile(string vrmlPath, string htmlPath, double scale)
        {
            mScale = scale;
            mVrmlPath = vrmlPath;
            mHtmlPath = htmlPath;
            
            mBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Builds a fresh model. Geometry is always read; assemblies, part data and drilled holes
        /// are added only when a report path is given. Without a report, entities keep only
        /// geometry and colour, and progress stops at 50.
        /// </summary>
        public StruWalkerModel ReadVrmlFile(string vrmlPath, string htmlPath)
        {
            mModel = new StruWalkerModel(StruWalkerModel.ModelSource.Walk);
            string modelName = Path.GetFileNameWithoutExtension(vrmlPath);
            // Strips a trailing "_ctv" from the file name. For example, "frame_ctv.wrl" gives the
            // model name "frame"; other names are used unchanged.
            if (modelName.EndsWith("_ctv"))
            {
                modelName = modelName.Remove(modelName.Length - 4);
            }
            mModel.Name = modelName;
            mModel.DataValidityUncertain = true;
            // Created for this model and kept in the static field, so every later step of this
            // read tags bodies through the same definition.
            BodyTypeDefinition = mModel.AddAttributeDefinition(BodyTypeColumnName, typeof (Body.BodyType));
            if (string.IsNullOrEmpty(mModel.Identifier))
            {
                mModel.Identifier = Guid.NewGuid().ToString();
            }
            // Temporary definition. ExtractShape stores each entity's anchor description under
            // this key, PopulateAttributesFromPartListTable reads the ID codes from it, and it is
            // deleted again before the model is returned.
            AttributeDefinition descriptionDefinition = mModel.AddAttributeDefinition("Description", typeof (string));

            VrmlParser parser = new VrmlParser();
            mBackgroundWorker.ReportProgress(0, StruCadSystemStrings.ParsingVRMLFileCaption);
            parser.ReadVrmlFile(vrmlPath);
            // With a report, the geometry stage is reported at 10 on a 0–100 scale. Without one it
            // shows 50, because no later stage reports progress.
            if (htmlPath != null)
            {
                mBackgroundWorker.ReportProgress(10, StruCadSystemStrings.ExtractingGeometryCaption);
            }
            else
            {
                mBackgroundWorker.ReportProgress(50, StruCadSystemStrings.ExtractingGeometryCaption);
            }
            // Base transform for the whole scene: a quarter turn about X combined with the uniform
            // import scale. Every Transform node composes onto it.
            Matrix4 transform = Matrix4.Identity;
            transform.Matrix3 = Matrix3.XRotation(Math.PI / 2);
            transform *= Matrix4.ScaleMatrix(mScale);
            // Top-level nodes are walked in file order. Entities and grid lines are created during
            // the walk, so all geometry exists before any report data is matched against it.
            foreach (VrmlNode node in parser.Nodes)
            {
                TraverseHierarchy(node, transform);
            }

            if (htmlPath != null)
            {
                mBackgroundWorker.ReportProgress(20, StruCadSystemStrings.ExtractingMaterialDataCaption);
                // Tables are kept in document order, and PopulateAttributesFromTables picks them
                // by position.
                List<DataTable> tables = ExtractTablesFromHtml(htmlPath);
                PopulateAttributesFromTables(tables);
                mBackgroundWorker.ReportProgress(95, StruCadSystemStrings.DrillingHolesCaption);
                // Runs only after part data has been applied, because drilling needs the Is Hole
                // tags, parent entities and assembly membership set there.
                DrillHolesInModel(mModel);
                mBackgroundWorker.ReportProgress(100, StruCadSystemStrings.ImportCompleteCaption);
            }
            // Deleted whether or not a report was read; by this point the ID codes have been used.
            mModel.DeleteAttributeDefinition(descriptionDefinition);

            return mModel;
        }

        /// <summary>
        /// Unit read from a header cell's font caption. It decides both the DataTable column type
        /// and how GetValueAsType converts each cell in that column.
        /// </summary>
        private enum HTMLUnits
        {
            Unknown,
            Inch,
            Foot,
            Millimiters,
            Lbs,
            InchSquared,
        };

        /// <summary>
        /// Turns every HTML table into a DataTable: the first row supplies column names and units,
        /// and each later row becomes one DataRow. Cells are matched to columns by position, so a
        /// row with more cells than the header throws when its unit is looked up.
        /// </summary>
        private List<DataTable> ExtractTablesFromHtml(string htmlPath)
        {
            HtmlDocument doc = new HtmlDocument();
            // SelectNodes gives an empty set, not null, where nothing matches, e.g. a table with
            // only its header row.
            doc.OptionEmptyCollection = true;
            doc.Load(htmlPath);
            int tableCount = 0;
            List<DataTable> dTables = new List<DataTable>();
            foreach (HtmlNode htmlTable in doc.DocumentNode.SelectNodes("//table"))
            {
                // Names given to repeated headers. Those columns are filled and then dropped, so
                // only the first column of a given name survives.
                List<string> duplicates = new List<string>();
                List<HTMLUnits> htmlUnits = new List<HTMLUnits>();
                // Named by position ("Table 0", "Table 1", ...), so tables can be told apart only
                // by index.
                DataTable dTable = new DataTable("Table " + tableCount);
                // Headers come from the td cells of the first tr directly under the table element.
                HtmlNodeCollection columnCells = htmlTable.SelectNodes("tr[1]/td");
                {
                    int columnId = 0;
                    foreach (HtmlNode td in columnCells)
                    {
                        // Header text is the bold cell text, either wrapped in nobr or placed
                        // directly inside b. A header with neither keeps the positional name set
                        // below.
                        HtmlTextNode text = td.SelectSingleNode("b/nobr/text()") as HtmlTextNode;
                        if (text == null)
                        {
                            text = td.SelectSingleNode("b/text()") as HtmlTextNode;
                        }

                        HTMLUnits units = HTMLUnits.Unknown;
                        Type columnType = typeof (String);
                        // A recognised unit caption in a font element sets the column type. Any
                        // other caption, or no font element, leaves the column as strings.
                        HtmlNode fontElement = td.SelectSingleNode("font");
                        if (fontElement != null)
                        {
                            switch (fontElement.InnerText)
                            {
                                case "(Inch)":
                                case "(Inch per part)":
                                    columnType = typeof (Length);
                                    units = HTMLUnits.Inch;
                                    break;
                                case "(Foot)":
                                    columnType = typeof (Length);
                                    units = HTMLUnits.Foot;
                                    break;
                                case "(Millimeters)":
                                    columnType = typeof (Length);
                                    units = HTMLUnits.Millimiters;
                                    break;
                                case "(Lbs)":
                                    columnType = typeof (Mass);
                                    units = HTMLUnits.Lbs;
                                    break;
                                case "(Inch2 per part)":
                                    columnType = typeof (Area);
                                    units = HTMLUnits.InchSquared;
                                    break;
                            }
                        }

                        // Fallback name for a header without bold text. For example, the fourth
                        // cell in the row becomes "Column 3".
                        string columnName = "Column " + columnId;

                        if (text != null)
                        {
                            columnName = HttpUtility.HtmlDecode(text.Text).Trim();
                            // A repeated name gets dots appended until it is unique: a second
                            // "Length" becomes "Length." and a third "Length..". The new name is
                            // recorded so the column can be removed later.
                            if (dTable.Columns.Contains(columnName))
                            {
                                while (dTable.Columns.Contains(columnName))
                                {
                                    columnName += ".";
                                }
                                duplicates.Add(columnName);
                            }
                        }

                        dTable.Columns.Add(columnName, columnType);
                        // Kept in step with the columns, so htmlUnits[i] is the unit of column i.
                        htmlUnits.Add(units);
                        columnId++;
                    }
                }

                // Every row after the first is data. Cells are assigned by position, and a cell
                // that yields no value stays DBNull.
                foreach (HtmlNode htmlRow in htmlTable.SelectNodes("tr[position()>1]"))
                {
                    DataRow row = dTable.NewRow();
                    int columnId = 0;
                    foreach (HtmlNode td in htmlRow.SelectNodes("td"))
                    {
                        // Decoded and trimmed, so entities such as &nbsp; and surrounding padding
                        // don't defeat the numeric parse or the later exact-text matches.
                        string innerText = HttpUtility.HtmlDecode(td.InnerText).Trim();

                        object objectValue = GetValueAsType(innerText, htmlUnits[columnId]);

                        // Empty or unparsable cells are skipped and stay DBNull.
                        if (objectValue != null)
                        {
                            row[columnId] = objectValue;
                        }

                        columnId++;
                    }

                    dTable.Rows.Add(row);
                }

                // Duplicates are dropped only after all rows are filled, because cells are
                // assigned by column position and removing a column earlier would shift those
                // positions.
                foreach (string column in duplicates)
                {
                    dTable.Columns.Remove(column);
                }

                // Every table is kept, including ones with no data rows, so later table indexes
                // stay aligned with the document.
                dTables.Add(dTable);
                tableCount++;
            }

            // A report without any table is rejected here.
            if (dTables.Count == 0)
            {
                throw new HtmlParseException(string.Format("Expecting to find at least one table in {0} but found {1} instead", htmlPath, dTables.Count));
            }

            return dTables;
        }

        /// <summary>
        /// Converts one cell for its column. An empty cell gives null, a column without units keeps
        /// the text, and a unit column gets a Length, Mass or Area, or null when the number doesn't
        /// parse. Each result type matches the column type that ExtractTablesFromHtml chose for
        /// that unit.
        /// </summary>
        private object GetValueAsType(string stringValue, HTMLUnits units)
        {
            object objectValue = null;
            if (stringValue != String.Empty)
            {
                if (units == HTMLUnits.Unknown)
                {
                    objectValue = stringValue;
                }
                else
                {
                    // A leading "T=" is dropped before parsing. For example, "T=0.375" in an inch
                    // column gives a Length of 0.375 inches.
                    if (stringValue.StartsWith("T="))
                    {
                        stringValue = stringValue.Remove(0, 2);
                    }
                    double doubleValue;
                    // NumberStyles.Any with the invariant culture accepts signs, thousands
                    // separators and exponents. So "1,250" reads as 1250, and a period is always
                    // the decimal point.
                    if (
                        Double.TryParse(stringValue, NumberStyles.Any, NumberFormatInfo.InvariantInfo,
                                        out doubleValue))
                    {
                        Length toSet = new Length();
                        Area aToSet = new Area();
                        Mass mToSet = new Mass();

                        switch (units)
                        {
                            case HTMLUnits.Inch:
                                toSet.TotalInches = doubleValue;
                                objectValue = toSet;
                                break;
                            case HTMLUnits.Foot:
                                toSet.TotalFeet = doubleValue;
                                objectValue = toSet;
                                break;
                            case HTMLUnits.Millimiters:
                                toSet.Millimeters = doubleValue;
                                objectValue = toSet;
                                break;
                            case HTMLUnits.Lbs:
                                mToSet.Pounds = doubleValue;
                                objectValue = mToSet;
                                break;
                            case HTMLUnits.InchSquared:
                                aToSet.TotalInchesSquared = doubleValue;
                                objectValue = aToSet;
                                break;
                        }
                    }
                }
            }
            return objectValue;
        }

        /// <summary>
        /// Picks tables by position: index 2 builds assemblies, index 0 is the part list, and index
        /// 3 is passed along with it; table 1 isn't read. Assemblies are built first so entities
        /// can be added to them while the part list is matched.
        /// </summary>
        private void PopulateAttributesFromTables(List<DataTable> tables)
        {
            if (tables.Count > 2)
            {
                DataTable assemblyList = tables[2];
                CreateAssembliesFromTable(assemblyList);
            }

            if (tables.Count > 0)
            {
                DataTable partList = tables[0];
                // Null when the report has fewer than four tables.
                DataTable boltList = tables.Count > 3 ? tables[3] : null;
                PopulateAttributesFromPartListTable(partList, boltList);
            }
        }

        /// <summary>
        /// Creates one Assembly per integer token in each row's Assembly ID cell and gives each one
        /// the row's other cells as attributes. Nothing happens when the table has no Assembly ID
        /// column.
        /// </summary>
        private void CreateAssembliesFromTable(DataTable assemblyList)
        {
            if (assemblyList.Columns.Contains(AssemblyIdColumnName))
            {
                List<AttributeDefinition> definitions = new List<AttributeDefinition>();
                // One definition per column, kept by column index so that definitions[idx] goes
                // with column idx.
                foreach (DataColumn col in assemblyList.Columns)
                {
                    AttributeDefinition attDef = mModel.AddAttributeDefinition(col.ColumnName, col.DataType);
                    definitions.Add(attDef);
                }

                foreach (DataRow row in assemblyList.Rows)
                {
                    // A DBNull or non-string Assembly ID cell makes the whole row produce no
                    // assembly.
                    string rowVal = row[AssemblyIdColumnName] as string;
                    if (rowVal != null)
                    {
                        // A cell may list several IDs. For example, "12 15" makes two assemblies
                        // with IDs "12" and "15" and otherwise identical attributes. Tokens that
                        // don't parse, including empty ones from double spaces, are skipped.
                        string[] adIds = rowVal.Trim().Split(' ');
                        foreach (string adId in adIds)
                        {
                            int aid;
                            if (Int32.TryParse(adId, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out aid))
                            {
                                Assembly assem = new Assembly(mModel);
                                assem.Attributes[BodyTypeDefinition] = Body.BodyType.Assembly;
                                for (int idx = 0; idx < assemblyList.Columns.Count; ++idx)
                                {
                                    if (assemblyList.Columns[idx].ColumnName == AssemblyIdColumnName)
                                    {
                                        // The ID is stored as the single token's string, not the
                                        // whole cell, so FindAssembly can match it by exact text.
                                        assem.Attributes[definitions[idx]] = aid.ToString();
                                    }
                                    else if (row[idx] != DBNull.Value)
                                    {
                                        // DBNull cells are skipped, so those attributes stay unset
                                        // on the assembly.
                                        assem.Attributes[definitions[idx]] = row[idx];
                                    }
                                }
                                mModel.AddAssembly(assem);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cross-references every entity with the part list. The ID codes in an entity's
        /// description decide how it is tagged, and the matched row's cells are copied onto it as
        /// attributes. A second pass then links each hole entity to its parent part entity.
        /// </summary>
        private void PopulateAttributesFromPartListTable(DataTable partList, DataTable boltList)
        {
            List<AttributeDefinition> partDefinitions = new List<AttributeDefinition>();

            DataColumn partIdColumn = null;
            DataColumn locPartIdColumn = null;
            DataColumn elementIdColumn = null;
            DataColumn designPartIdColumn = null;
            DataColumn sizeColumn = null;

            // Key columns are optional. An absent column leaves its variable null, which disables
            // every match strategy that needs it.
            if (partList.Columns.Contains(PartIdColumnName))
            {
                partIdColumn = partList.Columns[PartIdColumnName];
            }
            if (partList.Columns.Contains(LocatedPartIdColumnName))
            {
                locPartIdColumn = partList.Columns[LocatedPartIdColumnName];
            }
            if (partList.Columns.Contains(ElementIdColumnName))
            {
                elementIdColumn = partList.Columns[ElementIdColumnName];
            }
            if (partList.Columns.Contains(DesignPartIdColumnName))
            {
                designPartIdColumn = partList.Columns[DesignPartIdColumnName];
            }
            if (partList.Columns.Contains(SizeColumnName))
            {
                sizeColumn = partList.Columns[SizeColumnName];
            }

            // Definitions are reused by key when the assembly table already created them, so parts
            // and assemblies share attributes of the same name. partDefinitions[i] belongs to
            // column i.
            foreach (DataColumn column in partList.Columns)
            {
                AttributeDefinition attDef = mModel.AttributeDefinitions.FirstOrDefault(x => x.Key == column.ColumnName);
                if (attDef == null)
                {
                    attDef = mModel.AddAttributeDefinition(column.ColumnName, column.DataType);
                }
                partDefinitions.Add(attDef);
            }

            // The count of entities already matched to each part-list row, keyed by the row.
            Dictionary<DataRow, int> currentIdIndex = new Dictionary<DataRow, int>();

            foreach (DataRow row in partList.Rows)
            {
                // Every row starts at zero. The counter picks which ID of a multi-ID cell the next
                // matching entity receives.
                currentIdIndex.Add(row, 0);
            }

            AttributeDefinition holeDefinition = mModel.AddAttributeDefinition(IsHoleColumnName, typeof(bool));
            AttributeDefinition parentPartIdDefiniton = mModel.AddAttributeDefinition(ParentPartIdColumnName, typeof (string));
            AttributeDefinition parentLocPartIdDefiniton = mModel.AddAttributeDefinition(ParentLocatedPartIdColumnName, typeof (string));
            AttributeDefinition locJointSystemIdDefiniton = mModel.AddAttributeDefinition(LocatedJointSystemIdColumnName, typeof (int));
            AttributeDefinition boltIdDefiniton = mModel.AddAttributeDefinition(BoltIdColumnName, typeof (int));
            AttributeDefinition weldIdDefiniton = mModel.AddAttributeDefinition(WeldIdColumnName, typeof (int));
            AttributeDefinition holeIdDefinition = mModel.AddAttributeDefinition(HoleIdColumnName, typeof(int));
            // Looked up rather than added, because it exists only if the assembly table had an
            // Assembly ID column.
            AttributeDefinition parentAssemblyIdDefiniton = mModel.GetAttributeDefinition(AssemblyIdColumnName);

            int index = 0;

            for (int index1 = 0; index1 < mModel.Entities.Count; index1++)
            {
                Entity entity = mModel.Entities[index1];
                // Each entity gets an empty file-attachment list, whatever kind of entity it turns
                // out to be.
                entity.SetAttribute("FileAttachments", new FileListAttribute());
                index++;
                // Progress is reported once per entity, using its 1-based position and the entity
                // count.
                int progressPercentage = ProgressHelper.GetTotalProgress(index, mModel.Entities.Count, VrmlImport.CrossReferenceProgressPercentage, 85);
                mBackgroundWorker.ReportProgress(progressPercentage, string.Format(StruCadSystemStrings.FetchingEntityMaterialDataCaption, index, mModel.Entities.Count));
                int partId = -1;
                int parentPartId = -1;
                int parentAssemblyId = -1;
                int elementId = -1;
                int designPartId = -1;
                int locJointSystemId = -1;
                int jntSysModelPartId = -1;
                int fasteningMechanismId = -1;
                int fastenerId = -1;
                int weldingProcessId = -1;
                int weldId = -1;
                int fittingPresentationId = -1;
                int fittingVisualHelperId = -1;
                string description;
                // Codes not listed below are ignored, and a repeated code keeps its last value; -1
                // marks a code that was absent. A digit run too long for int makes int.Parse
                // throw.
                if (entity.GetAttribute("Description", out description))
                {
                    foreach (Match match in DescriptionIdRegex.Matches(description))
                    {
                        string interpretation = match.Groups[1].Value;
                        int giid = int.Parse(match.Groups[2].Value);
                        switch (interpretation)
                        {
                            case "P":
                                partId = giid;
                                break;
                            case "LP":
                                parentPartId = giid;
                                break;
                            case "LA":
                                parentAssemblyId = giid;
                                break;
                            case "E":
                                elementId = giid;
                                break;
                            case "DP":
                                designPartId = giid;
                                break;
                            case "LJS":
                                locJointSystemId = giid;
                                break;
                            case "JSM":
                                jntSysModelPartId = giid;
                                break;
                            case "FM":
                                fasteningMechanismId = giid;
                                break;
                            case "F":
                                fastenerId = giid;
                                break;
                            case "JSW":
                                weldingProcessId = giid;
                                break;
                            case "WM":
                                weldId = giid;
                                break;
                            case "LF":
                                fittingPresentationId = giid;
                                break;
                            case "FVH":
                                fittingVisualHelperId = giid;
                                break;
                        }
                    }
                }

                DataRow tableRow = null;

                // Branches are tried in order, and the first whose codes are all present wins. A
                // hole needs P, LP, LF and FVH. Its part and located-part IDs are kept so the
                // second pass can find its parent, and the FVH value becomes its Hole ID. A hole
                // gets no table row.
                if (parentPartId != -1 && partId != -1 && fittingPresentationId!=-1 && fittingVisualHelperId!=-1) //Process Hole
                {
                    entity.Attributes[BodyTypeDefinition] = Body.BodyType.Geometry;
                    entity.Attributes[holeDefinition] = true;
                    entity.Attributes[parentAssemblyIdDefiniton] = parentAssemblyId.ToString();
                    entity.Attributes[parentPartIdDefiniton] = partId.ToString();
                    entity.Attributes[parentLocPartIdDefiniton] = parentPartId.ToString();
                    entity.Attributes[holeIdDefinition] = fittingVisualHelperId;
                }
                else if (partIdColumn != null && locPartIdColumn != null && partId != -1 && parentPartId != -1)
                {
                    // An entity with both P and LP is matched on Part ID and Located Part ID
                    // together. For example, P#12 LP#7 needs a row whose Part ID cell contains
                    // token 12 and whose Located Part ID cell contains token 7.
                    tableRow = FindTableRow(partList,
                                        new List<Pair<DataColumn, int>>
                                            {
                                                new Pair<DataColumn, int>
                                                    {
                                                        First = partIdColumn,
                                                        Second = partId
                                                    },
                                                new Pair<DataColumn, int>
                                                    {
                                                        First = locPartIdColumn,
                                                        Second = parentPartId
                                                    }
                                            });
                    // Every row-matched entity starts as Geometry; the Size column can refine this
                    // below.
                    entity.Attributes[BodyTypeDefinition] = Body.BodyType.Geometry;
                }
                else if (elementIdColumn != null && elementId != -1)
                {
                    // Without the P/LP pair, an E code alone is matched on Element ID.
                    tableRow = FindTableRow(partList,
                                        new List<Pair<DataColumn, int>>
                                            {
                                                new Pair<DataColumn, int>
                                                    {
                                                        First = elementIdColumn,
                                                        Second = elementId
                                                    },
                                            });
                    entity.Attributes[BodyTypeDefinition] = Body.BodyType.Geometry;
                }
                else if (partIdColumn != null && designPartIdColumn != null && partId != -1 && designPartId != -1)
                {
                    // The last row-based strategy: P with DP, matched on Part ID and Design Part
                    // ID.
                    tableRow = FindTableRow(partList,
                                        new List<Pair<DataColumn, int>>
                                            {
                                                new Pair<DataColumn, int>
                                                    {
                                                        First = partIdColumn,
                                                        Second = partId
                                                    },
                                                new Pair<DataColumn, int>
                                                    {
                                                        First = designPartIdColumn,
                                                        Second = designPartId
                                                    }
                                            });
                    entity.Attributes[BodyTypeDefinition] = Body.BodyType.Geometry;
                }
                else if (locJointSystemId != -1 && jntSysModelPartId != -1 && fasteningMechanismId != -1)
                {
                    // An entity that fits no row strategy but carries LJS, JSM and FM is a bolt.
                    // Its sizes come from the description text, not the table.
                    ProcessBolt(description, entity, parentAssemblyIdDefiniton, parentAssemblyId, locJointSystemIdDefiniton, locJointSystemId, boltIdDefiniton, fasteningMechanismId);
                }
                else if (locJointSystemId != -1 && weldingProcessId != -1 && weldId != -1)
                {
                    // Otherwise, LJS, JSW and WM mark a weld, which is also read from the
                    // description.
                    ProcessWeld(description, entity, parentAssemblyIdDefiniton, parentAssemblyId, locJointSystemIdDefiniton, locJointSystemId, weldIdDefiniton, weldId);
                }

                // An entity whose strategy found no row, or that has no strategy, keeps only the
                // attributes set above.
                if (tableRow != null)
                {
                    for (int index2 = 0; index2 < partList.Columns.Count; index2++)
                    {
                        if (tableRow[index2] != DBNull.Value)
                        {
                            // For Part ID and Located Part ID cells that list one ID per instance,
                            // successive matching entities take successive IDs. With Qty 3 and "4
                            // 5 6", the first entity gets "4", the second "5" and the third "6". A
                            // fourth gets the whole string, because the counter stops at Qty.
                            if (partIdColumn == partList.Columns[index2] || locPartIdColumn == partList.Columns[index2])
                            {
                                string[] components = tableRow[index2].ToString().Split(new char[]
                                                                                             {
                                                                                                 ' '
                                                                                             },
                                                                                         StringSplitOptions.
                                                                                             RemoveEmptyEntries);
                                // The row needs a Qty column holding an integer, or the conversion
                                // throws.
                                if (Convert.ToInt32(tableRow["Qty"].ToString()) <= components.Length &&
                                    components.Length > 1)
                                {
                                    int num2 = currentIdIndex[tableRow];
                                    if (num2 <= components.Length - 1)
                                    {
                                        entity.Attributes[partDefinitions[index2]] = components[num2];
                                        continue;
                                    }
                                }
                            }
                            // Size text starting with PL tags the entity as a plate, and any other
                            // size as a member, replacing the Geometry type set during matching.
                            // The size itself is still copied below.
                            if (sizeColumn == partList.Columns[index2])
                            {
                                if (tableRow[index2].ToString().StartsWith("PL"))
                                {
                                    entity.Attributes[BodyTypeDefinition] = Body.BodyType.Plate;
                                }
                                else
                                {
                                    entity.Attributes[BodyTypeDefinition] = Body.BodyType.Member;
                                }
                            }
                            // Every other non-null cell, including a multi-ID cell that didn't
                            // qualify for splitting, is copied as is under its column's
                            // definition.
                            entity.Attributes[partDefinitions[index2]] = tableRow[index2];
                        }
                    }
                    // Advanced once per entity matched to this row, and capped at Qty.
                    if (currentIdIndex[tableRow] < Convert.ToInt32(tableRow["Qty"].ToString()))
                    {
                        int num2 = currentIdIndex[tableRow];
                        currentIdIndex[tableRow] = num2 + 1;
                    }
                }

                // Any entity with an LA code joins the assembly whose Assembly ID attribute equals
                // that number. If no such assembly exists, the entity stays unassigned.
                if (parentAssemblyId != -1)
                {
                    Assembly assembly = FindAssembly(parentAssemblyId, parentAssemblyIdDefiniton);
                    if (assembly != null)
                    {
                        assembly.AddEntity(entity);
                    }
                }
            }

            // Looked up after the loop; these definitions exist only if the part list had these
            // columns.
            AttributeDefinition partIdDefinition = this.mModel.GetAttributeDefinition(VrmlImport.PartIdColumnName);
            AttributeDefinition locatedPartIdDefinition = this.mModel.GetAttributeDefinition(VrmlImport.LocatedPartIdColumnName);
            this.mBackgroundWorker.ReportProgress(85, StruCadSystemStrings.ProcessingAttributesCaption);

            // Second pass, after every entity has its attributes. Parents are resolved here
            // because a part may come after its holes in entity order.
            foreach (Entity holeEntity in
                this.mModel.Entities.Where(entity => entity.Attributes.ContainsKey(holeDefinition)))
            {
                // These attributes hold the hole's P and LP values as strings, set when the hole
                // was tagged.
                string partId = holeEntity.Attributes[parentPartIdDefiniton].ToString();
                string locatedPartId = holeEntity.Attributes[parentLocPartIdDefiniton].ToString();

                // The parent part is matched by whole IDs in the stored space-separated ID strings,
                // as FindTableRow does. The first match in the hole's own assembly wins.
                var partsEntities =
                    this.mModel.Entities.Where(entity => entity.Attributes.ContainsKey(partIdDefinition) && entity.Attributes.ContainsKey(locatedPartIdDefinition))
                    .Where(
                        part =>
                        part.Attributes[partIdDefinition].ToString().Trim().Split(' ').Contains(partId) &&
                        part.Attributes[locatedPartIdDefinition].ToString().Trim().Split(' ').Contains(locatedPartId));

                var sameAssemblyPartEntities = partsEntities.Where(parent => parent.ParentAssembly == holeEntity.ParentAssembly);
                // If no matching part is in the same assembly, ParentEntity stays null, and
                // DrillHolesInAssembly then passes the hole over.
                holeEntity.ParentEntity = sameAssemblyPartEntities.FirstOrDefault();
            }
            currentIdIndex.Clear();
        }

        /// <summary>
        /// Returns the first row in which every given column's cell contains its ID as a whole
        /// space-separated token, or null if there is none. "12 120" matches ID 12, but "120" alone
        /// does not. Cells that aren't strings, such as unit-typed ones, never match.
        /// </summary>
        private DataRow FindTableRow(DataTable table, List<Pair<DataColumn, int>> columnIds)
        {
            var ids = columnIds.Select(x => x.Second.ToString()).ToList();
            foreach (DataRow row in table.Rows)
            {
                int addFlags = 0;
                for (int index = 0; index < columnIds.Count; ++index)
                {
                    DataColumn col = columnIds[index].First;
                    var value= row[col] as string;
                    if (value != null && value.Trim().Split(' ').Contains(ids[index]))
                    {
                        addFlags++;
                    }
                }
                if (addFlags == columnIds.Count)
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan by exact text. The first assembly with that ID wins, and assemblies without
        /// the attribute are passed over.
        /// </summary>
        private Assembly FindAssembly(int assemblyId, AttributeDefinition assemblyIdDefinition)
        {
            string compString = assemblyId.ToString();
            foreach (Assembly assembly in mModel.Assemblies)
            {
                if (assembly.Attributes.ContainsKey(assemblyIdDefinition) && assembly.Attributes[assemblyIdDefinition].ToString() == compString)
                {
                    return assembly;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks one node and then its children depth-first. *= assigns only to this call's
        /// parameter, so siblings and the parent keep their own transform. The description stack
        /// and grid flag are set before the children are walked and restored afterwards, so they
        /// apply to exactly this subtree.
        /// </summary>
        private void TraverseHierarchy(VrmlNode node, Matrix4 transform)
        {
            bool addedDescription = false;
            bool isGridNode = false;
            List<VrmlNode> childNodeList = null;
            switch (node.NodeType)
            {
                case "Anchor":
                    {
                        VrmlElement anchorDescriptionElem = node.GetElement("description");
                        string anchorDescription = string.Empty;
                        if (anchorDescriptionElem != null)
                        {
                            anchorDescription = anchorDescriptionElem.FieldValue.StringValue;
                        }

                        // The first url entry may embed text in a p.document.write('...') call,
                        // and that text is appended to the description. For example, description
                        // "Beam " with p.document.write('P#3 LP#4'); in the url gives "Beam P#3
                        // LP#4".
                        VrmlElement anchorUrlElem = node.GetElement("url");
                        if (anchorUrlElem != null)
                        {
                            List<string> stringValue = anchorUrlElem.FieldValue.StringListValue;
                            if (stringValue.Count > 0)
                            {
                                string extra = stringValue[0];
                                int start = extra.IndexOf("p.document.write('");
                                if (start != -1)
                                {
                                    start += ("p.document.write('").Length;
                                    int end = extra.IndexOf("');", start);
                                    if (end != -1)
                                    {
                                        string desc = extra.Substring(start, end - start);
                                        anchorDescription += desc;
                                    }
                                }
                            }
                        }
                        // Only a non-empty description is pushed, and the flag ensures that only
                        // this push is popped.
                        if (anchorDescription != string.Empty)
                        {
                            mDescriptionStack.Push(anchorDescription);
                            addedDescription = true;
                        }

                        childNodeList = node.GetChildNodeList("children");
                        break;
                    }
                // Grouping nodes add nothing themselves; their children inherit the current
                // transform and description.
                case "Collision":
                case "Billboard":
                    childNodeList = node.GetChildNodeList("children");
                    break;
                case "Group":
                    childNodeList = node.GetChildNodeList("children");
                    break;
                // Every LOD level is walked, not just one of them.
                case "LOD":
                    childNodeList = node.GetChildNodeList("level");
                    break;
                case "Shape":
                    ExtractShape(node, transform);
                    break;
                // Every choice is walked; the whichChoice field isn't read.
                case "Switch":
                    childNodeList = node.GetChildNodeList("choice");

                    // A Switch whose name starts with GRID turns on grid reading for its subtree.
                    // Grid lines and their labels are recognised only inside such a switch.
                    if (node.NodeName.StartsWith("GRID"))
                    {
                        mReadingGridLines = true;
                        isGridNode = true;
                    }
                    break;
                // All fields are collected first so the matrices can be composed in the fixed
                // order below, whatever order the fields appear in the file.
                case "Transform":
                    {
                        Vector3? translation = null;
                        Matrix3? rotation = null;
                        Vector3? scale = null;
                        Vector3? center = null;
                        Matrix3? scaleOrientation = null;
                        foreach (VrmlElement elem in node.Elements)
                        {
                            switch (elem.FieldId)
                            {
                                case "translation":
                                    translation = elem.FieldValue.Vector3Value;
                                    break;
                                case "rotation":
                                    rotation = ToRotation(elem.FieldValue.Vector4Value);
                                    break;
                                case "scale":
                                    scale = elem.FieldValue.Vector3Value;
                                    break;
                                case "center":
                                    center = elem.FieldValue.Vector3Value;
                                    break;
                                case "scaleOrientation":
                                    scaleOrientation = ToRotation(elem.FieldValue.Vector4Value);
                                    break;
                                case "children":
                                case "bboxCenter":
                                case "bboxSize":
                                case "addChildren":
                                case "removeChildren":
                                    //Do nothing
                                    break;
                                // Any other field stops the import with an exception.
                                default:
                                    throw new VrmlException("Unrecognised transform field: " + elem.FieldId);
                            }
                        }
                        // Composed as translation, center, rotation, scaleOrientation, scale,
                        // inverse scaleOrientation, negated center, which matches the VRML97
                        // Transform formula. The scale therefore acts about center in the
                        // scaleOrientation frame. Changing the order moves every descendant.
                        if (translation != null)
                        {
                            transform *= Matrix4.TranslationMatrix(translation.Value);
                        }
                        if (center != null)
                        {
                            transform *= Matrix4.TranslationMatrix(center.Value);
                        }
                        if (rotation != null)
                        {
                            transform *= Matrix4.RotationMatrix(rotation.Value);
                        }
                        if (scaleOrientation != null)
                        {
                            transform *= Matrix4.RotationMatrix(scaleOrientation.Value);
                        }
                        if (scale != null)
                        {
                            transform *= Matrix4.ScaleMatrix(scale.Value);
                        }
                        if (scaleOrientation != null)
                        {
                            Matrix3 invScaleOrientation;
                            // The inverse rotation undoes the scale orientation after scaling, so
                            // only the scale is applied in that frame.
                            scaleOrientation.Value.GetInverse(out invScaleOrientation);
                            transform *= Matrix4.RotationMatrix(invScaleOrientation);
                        }
                        if (center != null)
                        {
                            transform *= Matrix4.TranslationMatrix(-center.Value);
                        }
                        // Children are walked with the transform composed above.
                        childNodeList = node.GetChildNodeList("children");
                        break;
                    }
                // These node types are accepted but ignored, along with their children. Any type
                // not listed throws.
                case "Background":
                case "Button":
                case "ColorInterpolator":
                case "CoordinateInterpolator":
                case "CylinderSensor":
                case "DirectionalLight":
                case "Fog":
                case "Inline":
                case "NavigationInfo":
                case "NormalInterpolator":
                case "OrientationInterpolator":
                case "PlaneSensor":
                case "PointLight":
                case "PositionInterpolator":
                case "ProximitySensor":
                case "ScalarInterpolator":
                case "Script":
                case "Sound":
                case "SpotLight":
                case "SphereSensor":
                case "TimeSensor":
                case "TouchSensor":
                case "Viewpoint":
                case "VisibilitySensor":
                case "WorldInfo":
                    break;
                default:
                    throw new VrmlException("Unrecognised node type: " + node.NodeType);
            }

            // Children are walked after this node has set its transform, description and grid
            // flag.
            if (childNodeList != null)
            {
                foreach (VrmlNode childNode in childNodeList)
                {
                    TraverseHierarchy(childNode, transform);
                }
            }

            if (addedDescription)
            {
                mDescriptionStack.Pop();
            }
            if (isGridNode)
            {
                mReadingGridLines = false;
            }
        }

        /// <summary>
        /// Builds the geometry for one Shape. For face sets and extrusions, it adds an entity that
        /// places the cached Body with the current transform. Grid text and grid lines are recorded
        /// only while mReadingGridLines is set, and the listed primitive types are ignored.
        /// </summary>
        private void ExtractShape(VrmlNode shapeNode, Matrix4 transform)
        {
            // White unless the appearance's material gives a diffuseColor; no other material field
            // is read.
            Color color = Color.White;
            VrmlNode appearanceNode = shapeNode.GetChildNode("appearance");
            if (appearanceNode != null)
            {
                VrmlNode materialNode = appearanceNode.GetChildNode("material");
                if (materialNode != null)
                {
                    VrmlElement colorElem = materialNode.GetElement("diffuseColor");
                    if (colorElem != null)
                    {
                        color = colorElem.FieldValue.ColorValue;
                    }
                }
            }

            VrmlNode geometryNode = shapeNode.GetChildNode("geometry");

            List<Vector3> vertices = null;
            List<List<int>> faces = null;
            // A shape is solid unless it says solid FALSE. Non-solid bodies are still built, but
            // CreateBody flags them invalid.
            bool isSolid = true;
            switch (geometryNode.NodeType)
            {
                case "IndexedFaceSet":
                    VrmlElement isSolidElem = geometryNode.GetElement("solid");
                    if (isSolidElem != null && !isSolidElem.FieldValue.BoolValue)
                    {
                        isSolid = false;
                    }
                    // A face set without coord produces no entity.
                    if (geometryNode.GetElement("coord") != null)
                    {
                        vertices = geometryNode.GetElement("coord").FieldValue.NodeValue.GetElement("point").FieldValue.Vector3ListValue;
                        // Faces are the runs of coordIndex separated by -1.
                        faces = SplitFaceList(geometryNode.GetElement("coordIndex").FieldValue.IntListValue);
                    }
                    break;
                case "Extrusion":
                    VrmlElement regionIsSolidElem = geometryNode.GetElement("solid");
                    if (regionIsSolidElem != null && !regionIsSolidElem.FieldValue.BoolValue)
                    {
                        isSolid = false;
                    }

                    // A cross-section that repeats its first point at the end is opened; for
                    // example, a 5-point closed square becomes 4 points. The side faces below
                    // close the loop themselves by wrapping with a modulo.
                    List<Vector2> unclosedCrossSection = geometryNode.GetElement("crossSection").FieldValue.Vector2ListValue;
                    if (unclosedCrossSection[0] == unclosedCrossSection.Last())
                    {
                        unclosedCrossSection.RemoveAt(unclosedCrossSection.Count - 1);
                    }
                    List<Vector3> spine = geometryNode.GetElement("spine").FieldValue.Vector3ListValue;
                    List<Vector2> scale = null;
                    List<Matrix3> orientation = null;
                    // scale and orientation are optional. When present, spine point i uses entry i
                    // modulo the list length, so a single entry applies to every point.
                    VrmlElement scaleElem = geometryNode.GetElement("scale");
                    if (scaleElem != null)
                    {
                        scale = scaleElem.FieldValue.Vector2ListValue;
                    }
                    VrmlElement orientationElem = geometryNode.GetElement("orientation");
                    if (orientationElem != null)
                    {
                        orientation = new List<Matrix3>();
                        foreach (var vec in orientationElem.FieldValue.Vector4ListValue)
                        {
                            orientation.Add(ToRotation(vec));
                        }
                    }

                    vertices = new List<Vector3>();
                    faces = new List<List<int>>();

                    // Each spine point gets a frame: Y is the tangent, Z the binormal, and X their
                    // cross product, following the VRML97 Extrusion spine-aligned cross-section
                    // plane.
                    if (spine.Count >= 2)
                    {
                        int sPCount = spine.Count;
                        Vector3[] tangents = new Vector3[sPCount];
                        Vector3[] binormals = new Vector3[sPCount];
                        // At interior points, the tangent runs from the previous point to the
                        // next. The binormal is the cross product of the vectors to the next and
                        // previous points, which is zero where the three points are collinear.
                        for (int i = 1; i < sPCount - 1; i++)
                        {
                            tangents[i] = spine[i + 1] - spine[i - 1];
                            tangents[i].Normalize();
                            binormals[i] = (spine[i + 1] - spine[i])*(spine[i - 1] - spine[i]);
                            binormals[i].Normalize();
                        }
                        // A spine whose ends coincide is treated as closed. Both ends share a
                        // tangent from spine[1] and spine[n-2], and a binormal from the two
                        // segments meeting at the joint.
                        if (spine[0] == spine[sPCount - 1])
                        {
                            Vector3 tangents0 = spine[1] - spine[sPCount - 2];
                            tangents0.Normalize();
                            tangents[0] = tangents0;
                            tangents[sPCount - 1] = tangents0;

                            Vector3 binormal0 = (spine[1] - spine[0]) * (spine[sPCount - 2] - spine[sPCount - 1]);
                            binormal0.Normalize();
                            binormals[0] = binormal0;
                            binormals[sPCount - 1] = binormal0;

                        }
                        else
                        {
                            // For an open spine, the end tangents follow the first and last
                            // segments, and the end binormals copy their neighbours.
                            tangents[0] = spine[1] - spine[0];
                            tangents[0].Normalize();
                            tangents[sPCount - 1] = spine[sPCount - 1] - spine[sPCount - 2];
                            tangents[sPCount - 1].Normalize();
                            binormals[0] = binormals[1];
                            binormals[sPCount - 1] = binormals[sPCount - 2];
                        }

                        // A binormal pointing against the previous one (negative dot product) is
                        // flipped, so the cross-section doesn't turn over between neighbouring
                        // points.
                        for (int i = 1; i < sPCount; i++)
                        {
                            if (binormals[i] % binormals[i - 1] < 0.0)
                            {
                                binormals[i] = -binormals[i];
                            }
                        }
                        // Zero-length binormals from collinear stretches are filled from the
                        // nearest earlier non-zero one, or from the first non-zero one for a
                        // leading stretch.
                        Vector3 tempNormal = binormals.FirstOrDefault(x => x.LengthSquared() > 0.5);
                        if (tempNormal.LengthSquared() > 0.5)
                        {
                            for (int i = 0; i < sPCount; i++)
                            {
                                if (binormals[i].LengthSquared() < 0.5)
                                {
                                    binormals[i] = tempNormal;
                                }
                                else
                                {
                                    tempNormal = binormals[i];
                                }
                            }
                        }
                        else
                        {
                            // A spine with no usable binormal at all gets one fixed binormal for
                            // every point: Z turned by the rotation that takes Y onto the first
                            // tangent. The straight two-point spine (0,0,0),(0,1,0) takes this
                            // path.
                            Vector3 rotationAxis = Vector3.YAxis;
                            tempNormal = rotationAxis.GetRotationTo(tangents[0]) * Vector3.ZAxis;
                            for (int i = 0; i < sPCount; i++)
                            {
                                binormals[i] = tempNormal;
                            }
                        }

                        for (int i = 0; i < spine.Count; i++)
                        {
                            Vector3 tangent = tangents[i];
                            Vector3 binormal = binormals[i];
                            // A cross-section point (x, y) is placed at (x, 0, y), scaled,
                            // oriented, mapped into the spine frame and then moved to the spine
                            // point. Vertex k of ring i lands at index i*crossCount + k.
                            Matrix3 offsetTransform = Matrix3.AxesRotation(tangent*binormal, tangent, binormal);
                            foreach (Vector2 shapePoint in unclosedCrossSection)
                            {
                                var shapePoint2 = new Vector3(shapePoint.X, 0.0, shapePoint.Y);
                                if (scale != null)
                                {
                                    Vector2 shapeScale = scale[i%scale.Count];
                                    shapePoint2.X *= shapeScale.X;
                                    shapePoint2.Z *= shapeScale.Y;
                                }
                                if (orientation != null)
                                {
                                    shapePoint2 = orientation[i%orientation.Count]*shapePoint2;
                                }
                                shapePoint2 = offsetTransform*shapePoint2;
                                shapePoint2 += spine[i];
                                vertices.Add(shapePoint2);
                            }
                        }
                    }
                    else
                    {
                        throw new VrmlException("Spine count must be greater than or equal to 2");
                    }
                    // The cap faces are ring 0 in reverse order and the last ring in forward
                    // order, so the two caps face opposite ways. Caps are always added; beginCap
                    // and endCap aren't read.
                    var endFace = new List<int>();
                    var startFace = new List<int>();
                    for (int index = 0; index < unclosedCrossSection.Count; index++)
                    {
                        endFace.Add(index);
                        startFace.Add(index + (spine.Count - 1) * unclosedCrossSection.Count);
                    }
                    endFace.Reverse();
                    faces.Add(endFace);
                    faces.Add(startFace);
                    // One quad per cross-section edge per spine segment joins ring i to ring i+1,
                    // with the modulo wrapping the last point back to the first. For example, 4
                    // points and 3 spine points give 12 vertices, 2 caps and 8 quads.
                    for (int index1 = 0; index1 < unclosedCrossSection.Count; index1++)
                    {
                        for (int index2 = 0; index2 < spine.Count - 1; index2++)
                        {
                            var newFace = new List<int>();
                            newFace.Add(index1 + index2 * unclosedCrossSection.Count);
                            newFace.Add((index1 + 1) % unclosedCrossSection.Count + index2 * unclosedCrossSection.Count);
                            newFace.Add(
                                (index1 + 1) % unclosedCrossSection.Count + (index2 + 1) * unclosedCrossSection.Count);
                            newFace.Add(index1 + (index2 + 1) * unclosedCrossSection.Count);

                            faces.Add(newFace);
                        }
                    }
                    break;
                case "IndexedLineSet":
                    {
                        List<Vector3> lineVertices = geometryNode.GetElement("coord").FieldValue.NodeValue.GetElement("point").FieldValue.Vector3ListValue;
                        List<int> lineEdges = geometryNode.GetElement("coordIndex").FieldValue.IntListValue;
                        // Only a single segment becomes a grid line: exactly two points, indexed 0
                        // then 1, plus one more index entry. The segment is transformed into model
                        // space and named by the last grid text; any other line set is skipped.
                        if (mReadingGridLines && lineVertices.Count == 2 && lineEdges.Count == 3 && lineEdges[0]==0 && lineEdges[1]==1)
                        {
                            Vector3 start = transform*lineVertices[0];
                            Vector3 end = transform*lineVertices[1];
                            mModel.Grid.AddGridLine(mPreviousGridText, start, end);
                        }
                        break;
                    }
                case "Text":
                    if (mReadingGridLines)
                    {
                        // A label must come before its line in walk order, because a line takes
                        // whatever text was seen last.
                        mPreviousGridText = geometryNode.GetElement("string").FieldValue.StringValue;
                    }
                    break;
                case "Box":
                case "Cone":
                case "Cylinder":
                case "ElevationGrid":
                case "PointSet":
                case "Sphere":
                    break;
                default:
                    // Unknown geometry throws VrmlParseException, whereas unknown node types throw
                    // VrmlException.
                    throw new VrmlParseException("Unrecognised geometry type: " + geometryNode.NodeType);
            }

            if (vertices != null && faces != null)
            {
                Body body;

                // Bodies are shared per geometry node object; the entity transform, not the body,
                // carries the placement.
                if (!mVrmlNodeBodyMap.TryGetValue(geometryNode, out body))
                {
                    body = CreateBody(vertices, faces, isSolid);
                    mVrmlNodeBodyMap[geometryNode] = body;
                }

                string description = string.Empty;

                var entity = new Entity(mModel, body, transform);
                entity.SetInitialColor(color);
                // The entity takes the innermost anchor description. A shape with no enclosing
                // anchor gets no Description attribute and can't be matched to the report.
                if (mDescriptionStack.Count > 0)
                {
                    description = mDescriptionStack.Peek();
                    entity.SetAttribute("Description", description);
                }
                entity.SetDisplayDefaults();
                // An entity whose description contains FCP is built but never added to the model.
                if (!description.Contains("FCP"))
                {
                    mModel.AddEntity(entity);
                }
            }
        }

        /// <summary>
        /// Splits a coordIndex list into faces at each -1, keeping a final face that has no
        /// trailing -1. For example, [0,1,2,-1,2,3,0] gives [0,1,2] and [2,3,0]; two -1s in a row
        /// give an empty face.
        /// </summary>
        private List<List<int>> SplitFaceList(List<int> indices)
        {
            var ret = new List<List<int>>();
            var currentList = new List<int>();
            foreach (int i in indices)
            {
                if (i == -1)
                {
                    ret.Add(currentList);
                    currentList = new List<int>();
                }
                else
                {
                    currentList.Add(i);
                }
            }
            if (currentList.Count > 0)
            {
                ret.Add(currentList);
            }

            return ret;
        }

        /// <summary>
        /// Both branches stitch the facets into a B-rep by merging. A solid shape is flagged valid
        /// only when every edge has both a forward and a reversed coedge, meaning each edge is used
        /// on both sides. A non-solid shape is always flagged invalid.
        /// </summary>
        private Body CreateBody(List<Vector3> vertices, List<List<int>> faces, bool isSolid)
        {
            if (isSolid)
            {
                BrepSolid solid = new FacetedSolid(vertices, faces).ConvertToBrepSolid(FacetedSolid.StitchAction.Merge);
                bool valid = true;
                foreach (Edge e in solid.EdgeList)
                {
                    if (e.ForwardCoedge == null || e.ReversedCoedge == null)
                    {
                        valid = false;
                        break;
                    }
                }
                return new Body(mModel, solid, valid);
            }
            else
            {
                BrepSolid solid = new FacetedSolid(vertices, faces).ConvertToBrepSolid(FacetedSolid.StitchAction.Merge);
                return new Body(mModel, solid, false);
            }
        }

        /// <summary>
        /// A VRML rotation is an axis (x, y, z), which need not be unit length, plus an angle in
        /// radians. The axis is normalised before the matrix is built.
        /// </summary>
        private Matrix3 ToRotation(Vector4 vec4)
        {
            Vector3 axis = new Vector3(vec4.X, vec4.Y, vec4.Z);
            double angle = vec4.W;
            axis.Normalize();
            return Matrix3.AxisAngleRotation(axis, angle);
        }

        /// <summary>
        /// Runs every assembly's drilling inside a single model update. An exception from any
        /// assembly stops the remaining assemblies and is swallowed, so the import still returns
        /// the model; the model update is ended either way.
        /// </summary>
        private void DrillHolesInModel(StruWalkerModel model)
        {
            try
            {
                model.BeginModelUpdate();
                foreach (Assembly assembly in model.Assemblies)
                {
                    // Assemblies are drilled one after another, and each can replace entities in
                    // both the model and the assembly.
                    DrillHolesInAssembly(assembly);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                model.EndModelUpdate();
            }
        }

        /// <summary>
        /// Turns an assembly's hole entities into real holes in their parent parts. Holes are
        /// measured from their flat outlines, grouped along shared axes, paired in order along each
        /// axis and drilled through a world-space solid of the part. Each part that had qualifying
        /// holes is then replaced by a new entity that carries the drilled solid and the same
        /// attributes.
        /// </summary>
        public static void DrillHolesInAssembly(Assembly assembly)
        {
            List<Entity> holeEntities = new List<Entity>();
            List<Entity> fastenerEntities = new List<Entity>();
            List<Entity> partEntities = new List<Entity>();

            foreach (Entity entity in assembly.Entities)
            {
                bool isHole = false;
                // isHole is reused for Is Bolt, so an entity lands in partEntities only when
                // neither flag reads true. Bolts and holes are therefore never drilled themselves.
                if (entity.GetAttribute(IsHoleColumnName, out isHole))
                {
                    if (isHole)
                    {
                        holeEntities.Add(entity);
                    }
                }

                if (!isHole && entity.GetAttribute("Is Bolt", out isHole))
                {
                    if (isHole)
                    {
                        fastenerEntities.Add(entity);
                    }
                }

                if (!isHole)
                {
                    partEntities.Add(entity);
                }
            }

            Dictionary<Entity, BrepSolid> partBrepSolids = new Dictionary<Entity, BrepSolid>();
            Dictionary<Entity, List<Entity>> partHoleEntities = new Dictionary<Entity, List<Entity>>();

            foreach (Entity part in partEntities)
            {
                // Only B-rep parts can be drilled. Each one gets a solid moved into world
                // coordinates by its entity transform, so holes and parts are compared in one
                // space.
                if (part.Body.SourceSolid is CompressedBrepSolid)
                {
                    BrepSolid solid = (part.Body.SourceSolid as CompressedBrepSolid).ExtractBrepSolid(3);
                    solid.Transform(part.EntityTransform);
                    partBrepSolids.Add(part, solid);
                    partHoleEntities.Add(part, new List<Entity>());
                }
                else if (part.Body.SourceSolid is BrepSolid)
                {
                    BrepSolid solid = (part.Body.SourceSolid as BrepSolid).Clone();
                    solid.Transform(part.EntityTransform);
                    partBrepSolids.Add(part, solid);
                    partHoleEntities.Add(part, new List<Entity>());
                }
            }

            Dictionary<Entity, Hole> drillableEntities = new Dictionary<Entity, Hole>();
            foreach (Entity hole in holeEntities)
            {
                if (hole.Body.SourceSolid is CompressedBrepSolid || hole.Body.SourceSolid is BrepSolid)
                {
                    BrepSolid solid = hole.Body.SourceSolid is BrepSolid ? (hole.Body.SourceSolid as BrepSolid).Clone() : (hole.Body.SourceSolid as CompressedBrepSolid).ExtractBrepSolid(3);
                    // A hole qualifies only as a single planar face whose parent is a drillable
                    // part of this assembly. The outline's vertex count then chooses the hole
                    // shape, and any other count leaves the hole entity as it is.
                    if(solid.FaceList.Count()==1 && solid.FaceList.First().Surface is Plane && hole.ParentEntity != null && partHoleEntities.ContainsKey(hole.ParentEntity))
                    {
                        solid.Transform(hole.EntityTransform);
                        Plane p = solid.FaceList.First().Surface as Plane;
                        int vertexCount = solid.VertexList.Count();
                        Vector3 vIn=Vector3.Zero;
                        foreach (Vertex v in solid.VertexList)
                        {
                            vIn += v.Position;
                        }
                        // The vertex average is used as the hole centre.
                        vIn = vIn/ vertexCount;
                        switch (vertexCount)
                        {
                            case 12: //Circle
                                // For a round hole, the radius is the first vertex's distance from
                                // the centre.
                                double r = (solid.VertexList.First().Position - vIn).Length();
                                Hole h = new Hole(Hole.HoleShape.Round, vIn, p.Normal, r);
                                drillableEntities.Add(hole, h);
                                partHoleEntities[hole.ParentEntity].Add(hole);
                                break;
                            case 18://Slotted Hole (Diagonal)
                                // For a diagonal slot, the farthest vertex gives the half-length
                                // len and the slot direction, and the largest offset across that
                                // direction gives the radius rMin. For example, len 20 and rMin 8
                                // give slot 12 and a SlotVector of 24 along the direction. A slot
                                // of 0.001 or less leaves a plain round hole.
                                double lengthSquared = 0.0;
                                Vector3 yecher = Vector3.Zero;
                                foreach (Vertex v in solid.VertexList)
                                {
                                    double tmp = (vIn - v.Position).LengthSquared();
                                    if (tmp > lengthSquared)
                                    {
                                        lengthSquared = tmp;
                                        yecher = v.Position - vIn;
                                    }
                                }
                                double len = Math.Sqrt(lengthSquared);

                                yecher = yecher.GetNormalizedCopy();
                                Vector3 biNormal = (yecher * p.Normal).GetNormalizedCopy();
                                double rMin = 0.0;
                                foreach (Vertex v in solid.VertexList)
                                {
                                    rMin = Math.Max(rMin, biNormal % (v.Position - vIn));
                                }

                                double slot = (len - rMin);
                                Hole hole1 = new Hole(Hole.HoleShape.Round, vIn, p.Normal,rMin);
                                
                                if (slot > 0.001)
                                {
                                    hole1.SlotVector = 2*slot*yecher;
                                }
                                drillableEntities.Add(hole, hole1);
                                partHoleEntities[hole.ParentEntity].Add(hole);
                                break;
                            case 4://Slotted Hole (Axis Aligned)
                                // For an axis-aligned slot, the direction points from the centre
                                // to the midpoint of the first two vertices, and the base is
                                // perpendicular to it in the face plane. The first vertex's
                                // offsets along both axes give the half-extents: the smaller is
                                // the radius, and twice the larger is the slot length along that
                                // axis. Offsets of 5 and 12 give radius 5 and a slot 24 long along
                                // base.
                                Vector3 slottedHoleDir = ((0.5 * (solid.VertexList.ElementAt(0).Position + solid.VertexList.ElementAt(1).Position) - vIn)).GetNormalizedCopy();
                                Vector3 slottedHoleBase = (p.Normal * slottedHoleDir).GetNormalizedCopy();
                                Vector3 li = (solid.VertexList.First().Position - vIn);
                                double alongDir = Math.Abs(li % slottedHoleDir);
                                double alongBase = Math.Abs(li % slottedHoleBase);
                                double baseRadius = Math.Min(alongDir, alongBase);
                                double slottedHoleLen = 2 * Math.Max(alongDir, alongBase);
                                if (alongBase > alongDir)
                                {
                                    slottedHoleDir = slottedHoleBase;
                                }
                                Hole hole2 = new Hole(Hole.HoleShape.Slotted, vIn, p.Normal, baseRadius);
                                hole2.SlotVector = slottedHoleLen*slottedHoleDir;
                                drillableEntities.Add(hole, hole2);
                                partHoleEntities[hole.ParentEntity].Add(hole);
                                break;
                            default:
                                break;
                        }
                        
                    }
                }


            }

            // Each drillable part is handled separately. Parts with no qualifying holes keep their
            // entity unchanged.
            foreach (Entity entity in partBrepSolids.Keys)
            {
                StruWalkerModel model = entity.ParentModel;
                BrepSolid solidCopy = partBrepSolids[entity];
                List<Entity> holes = partHoleEntities[entity];
                if (holes.Count > 0)
                {
                    // Holes are grouped by axis line. A hole joins the first existing line that is
                    // parallel to its normal within Intersect.AngularTolerance and passes within
                    // Intersect.DistanceTolerance of its centre; otherwise it starts a new line
                    // through its centre.
                    Dictionary<Line, List<Entity>> connectedHoleEntities =
                        new Dictionary<Line, List<Entity>>();
                    foreach (Entity holeEntity in holes)
                    {
                        Hole drilledHole = drillableEntities[holeEntity];

                        //Find line that holes might belong to
                        Line foundLine = null;
                        foreach (Line line in connectedHoleEntities.Keys)
                        {
                            //Parallel
                            if (System.Math.Abs(line.Direction % drilledHole.Normal) > 1.0 - Intersect.AngularTolerance)
                            {
                                //The new hole is on this line
                                if (Distance.PointToCurve(drilledHole.Centre, line) <
                                    Intersect.DistanceTolerance)
                                {
                                    foundLine = line;
                                    break;
                                }
                            }
                        }

                        if(foundLine == null)
                        {
                            foundLine = new Line(drilledHole.Centre, drilledHole.Normal);
                            //Add to group
                            connectedHoleEntities.Add(foundLine,new List<Entity>());
                        }
                        connectedHoleEntities[foundLine].Add(holeEntity);
                    }
                    foreach (Line line in connectedHoleEntities.Keys)
                    {
                        List<Entity> groupedHoleEntities = connectedHoleEntities[line];
                        //order then in a line
                        List<KeyValuePair<Entity, double>> holeOrder = new List<KeyValuePair<Entity, double>>();
                        // Insertion sort by parameter along the line. A hole at the same parameter
                        // as an earlier one goes after it.
                        foreach (Entity entity1 in groupedHoleEntities)
                        {
                            Hole h = drillableEntities[entity1];
                            double distAlong = line.NearParameter(h.Centre);
                            int index = 0;
                            for (index = 0; index < holeOrder.Count; ++index)
                            {
                                KeyValuePair<Entity, double> holePair = holeOrder[index];
                                if (holePair.Value > distAlong)
                                {
                                    break;
                                }
                            }
                            holeOrder.Insert(index,new KeyValuePair<Entity, double>(entity1, distAlong));
                        }

                        // Consecutive holes are paired, first with second and third with fourth;
                        // an odd last hole stays unpaired. Each pair goes to Drill.DrillHole, and
                        // both hole entities are removed only when it returns true.
                        for (int i = 0; (i + 1) < holeOrder.Count; i+=2)
                        {
                            Entity entity1 = holeOrder[i].Key;
                            Entity entity2 = holeOrder[i+1].Key;
                            Hole h1 = drillableEntities[entity1];
                            Hole h2 = drillableEntities[entity2];
                            if (Drill.DrillHole(solidCopy, h1, h2, false))
                            {
                                //Remove the entities that produced the holes
                                model.RemoveEntity(entity1);
                                model.RemoveEntity(entity2);
                                assembly.RemoveEntity(entity1);
                                assembly.RemoveEntity(entity2);
                            }
                        }

                    }
                    // The part is replaced even if no pair was drilled. The new entity uses the
                    // identity transform because its solid is already in world coordinates.
                    Body drilledBody = new Body(model, solidCopy, true);

                    Entity drilledEntity = new Entity(model, drilledBody, Matrix4.Identity);
                    drilledEntity.DisplayColor = entity.DisplayColor;
                    drilledEntity.DisplayFlags = entity.DisplayFlags;

                    // Attributes are copied by key name onto the new body and entity, so report
                    // data and body type carry over.
                    foreach (KeyValuePair<AttributeDefinition, object> attribute in entity.Body.Attributes)
                    {
                        drilledBody.SetAttribute(attribute.Key.Key, attribute.Value);
                    }

                    foreach (KeyValuePair<AttributeDefinition, object> attribute in entity.Attributes)
                    {
                        drilledEntity.SetAttribute(attribute.Key.Key, attribute.Value);
                    }
                    model.RemoveEntity(entity);
                    assembly.RemoveEntity(entity);
                    model.AddEntity(drilledEntity);
                    assembly.AddEntity(drilledEntity);
                    
                    // Every hole in the part's list, removed or not, is pointed at the replacement
                    // entity.
                    holes.ForEach(ent => ent.ParentEntity = drilledEntity);
                    
                }
            }
        }

        /// <summary>
        /// Tags a bolt and reads its sizes from the description tokens starting at the first one
        /// that begins with D=: that token is the diameter, followed by length, ownership and
        /// grade. For example, "... D=20 L=60 shop G1" at scale 1 gives diameter 20, length 60,
        /// Shop and grade "G1". It throws when no D= token exists or fewer than three tokens follow
        /// it.
        /// </summary>
        private void ProcessBolt(string description, Entity entity, AttributeDefinition assemblyIdDefinition, int assemblyId, AttributeDefinition locatedJointSystemDefinition, int locatedJointSystemId, AttributeDefinition boltIdDefinition, int fastenerMechanismId)
        {
            entity.Attributes[BodyTypeDefinition] = Body.BodyType.Fitting;
            entity.Attributes[assemblyIdDefinition] = assemblyId.ToString();
            entity.Attributes[locatedJointSystemDefinition] = locatedJointSystemId;
            entity.Attributes[boltIdDefinition] = fastenerMechanismId;

            if (!string.IsNullOrEmpty(description))
            {
                var splitDescription = description.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var firstIndex = splitDescription.IndexOf(splitDescription.Where(value => value.StartsWith("D=")).First());

                // Definitions are created on first use and reused afterwards, so bolts and welds
                // share the Length and Ownership attributes.
                AttributeDefinition attDef = mModel.AttributeDefinitions.FirstOrDefault(x => x.Key == BoltDiameterColumnName);
                if (attDef == null)
                {
                    attDef = mModel.AddAttributeDefinition(BoltDiameterColumnName, typeof (Length));
                }
                // Diameter and length are scaled by mScale, the same factor used on the geometry;
                // numbers in descriptions are read with the invariant culture, as the report's are.
                entity.Attributes[attDef] = (Length)(Convert.ToDouble(splitDescription[firstIndex].Remove(0, 2), CultureInfo.InvariantCulture) * mScale); //Diameter

                // The first two characters of the next token are dropped whatever they are, so
                // that token must carry a two-character prefix like the diameter's.
                attDef = mModel.AttributeDefinitions.FirstOrDefault(x => x.Key == LengthColumnName);
                if (attDef == null)
                {
                    attDef = mModel.AddAttributeDefinition(LengthColumnName, typeof(Length));
                }
                entity.Attributes[attDef] = (Length)(Convert.ToDouble(splitDescription[firstIndex + 1].Remove(0, 2), CultureInfo.InvariantCulture) * mScale); //Length

                attDef = mModel.AttributeDefinitions.FirstOrDefault(x => x.Key == OwnerShipColumnName);
                if (attDef == null)
                {
                    attDef = mModel.AddAttributeDefinition(OwnerShipColumnName, typeof(OwnershipType));
                }
                // "shop" in any case gives Shop; any other word gives Field.
                entity.Attributes[attDef] = (splitDescription[firstIndex + 2].ToLower() == "shop") ? OwnershipType.Shop : OwnershipType.Field; //Ownership

                attDef = mModel.AttributeDefinitions.FirstOrDefault(x => x.Key == BoltGradeColumnName);
                if (attDef == null)
                {
                    attDef = mModel.AddAttributeDefinition(BoltGradeColumnName, typeof(string));
                }
                entity.Attributes[attDef] = splitDescription[firstIndex + 3]; //Strength
            }
        }
        /// <summary>
        /// Tags a weld and parses its description around the first token starting with "long".
        /// Token 1 is the width, the token after "long" the ownership, the one or two tokens before
        /// it the length, and the tokens from index 2 up to the length the weld type. For example,
        /// "W 5/16 FILLET BOTH 1 1/2 long shop" gives width 5/16", Shop, length 38.1 and type
        /// "FILLET BOTH".
        /// </summary>
        private void ProcessWeld(string description, Entity entity, AttributeDefinition assemblyIdDefinition, int assemblyId, AttributeDefinition locatedJointSystemDefinition, int locatedJointSystemId, AttributeDefinition weldIdDefinition, int weldMechanismId)
        {
            entity.Attributes[BodyTypeDefinition] = Body.BodyType.Weld;
            entity.Attributes[assemblyIdDefinition] = assemblyId.ToString();
            entity.Attributes[locatedJointSystemDefinition] = locatedJointSystemId;
            entity.Attributes[weldIdDefinition] = weldMechanismId;

            if (!string.IsNullOrEmpty(description))
            {
                var splitDescription = description.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                var currentIndex = splitDescription.IndexOf(splitDescription.Where(value => value.StartsWith("long")).First());
                
                AttributeDefinition attDef = mModel.AttributeDefinitions.FirstOrDefault(x => x.Key == WeldWidthColumnName);
                if (attDef == null)
                {
                    attDef = mModel.AddAttributeDefinition(WeldWidthColumnName, typeof(Length));
                }
                Length temp = new Length();
                // The width token gets an inch mark appended and is parsed as feet-inches, so
                // "5/16" becomes 5/16". A token that doesn't parse leaves the width unset.
                if (Length.TryParse(splitDescription[1]+"\"", UnitsOfMeasurement.FractionalFeetInches, out temp))
                {
                    entity.Attributes[attDef] = temp;
                }

                attDef = mModel.AttributeDefinitions.FirstOrDefault(x => x.Key == OwnerShipColumnName);
                if (attDef == null)
                {
                    attDef = mModel.AddAttributeDefinition(OwnerShipColumnName, typeof(OwnershipType));
                }
                entity.Attributes[attDef] = (splitDescription[currentIndex + 1].ToLower() == "shop") ? OwnershipType.Shop : OwnershipType.Field; //Ownership

                attDef = mModel.AttributeDefinitions.FirstOrDefault(x => x.Key == LengthColumnName);
                if (attDef == null)
                {
                    attDef = mModel.AddAttributeDefinition(LengthColumnName, typeof(Length));
                }


                // The running total is in millimetres: 25.4 per inch and 304.8 per foot. "x/y" is
                // a fraction of an inch, "f-i" is feet and inches ("2-6" gives 609.6 + 152.4 =
                // 762), and a plain number is inches.
                double inches = 0;
                double tempDouble = 0;
                string lengthString = splitDescription[currentIndex-1];
                if (lengthString.Contains('/'))
                {
                    var lengthFactoring = lengthString.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    double x = Convert.ToDouble(lengthFactoring[0], CultureInfo.InvariantCulture);
                    double y = Convert.ToDouble(lengthFactoring[1], CultureInfo.InvariantCulture);
                    inches = 25.4 * (x / y);
                }
                else if (lengthString.Contains('-')) //Fraction
                {
                    var splitLines = lengthString.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    double xInt = 0;
                    if (double.TryParse(splitLines[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out xInt))
                    {
                        inches += 304.8 * Convert.ToDouble(xInt);
                    }
                    if (splitLines.Length > 1 && double.TryParse(splitLines[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tempDouble))
                    {
                        inches += 25.4 * Convert.ToDouble(tempDouble);
                    }
                }
                else
                {
                    inches = 25.4 * Convert.ToDouble(lengthString, CultureInfo.InvariantCulture);
                }

                // The token before the length may hold the whole inches of a mixed number ("1" in
                // "1 1/2") or a feet-inches value. Either is added, and the type then ends one
                // token earlier; otherwise that token already belongs to the type.
                tempDouble = 0;
                string minFraction = splitDescription[currentIndex - 2];
                if (double.TryParse(minFraction, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tempDouble))
                {
                    inches += 25.4 * Convert.ToDouble(minFraction, CultureInfo.InvariantCulture);
                    currentIndex -= 3;
                }
                else if (minFraction.Contains('-'))
                {
                    var splitFoot = minFraction.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                    if (splitFoot.Length > 0)
                    {
                        double footTemp = 0;
                        if (double.TryParse(splitFoot[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out footTemp))
                        {
                            inches += 304.8 * Convert.ToDouble(footTemp);
                        }
                        if (splitFoot.Length > 1 && double.TryParse(splitFoot[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tempDouble))
                        {
                            inches += 25.4 * Convert.ToDouble(tempDouble);
                        }
                    }
                    currentIndex -= 3;
                }
                else
                {
                    currentIndex -= 2;
                }

                entity.Attributes[attDef] = (Length)inches;

                attDef = mModel.AttributeDefinitions.FirstOrDefault(x => x.Key == WeldTypeColumnName);
                if (attDef == null)
                {
                    attDef = mModel.AddAttributeDefinition(WeldTypeColumnName, typeof(string));
                }
                string descriptString = string.Empty;
                // Walks down from currentIndex to 2 and prepends each token, so the type keeps the
                // tokens in description order. Tokens 0 and 1 are never part of it.
                for (int i = currentIndex; i > 1; --i)
                {
                    if (string.IsNullOrEmpty(descriptString))
                    {
                        descriptString = splitDescription[i];
                    }
                    else
                    {
                        descriptString = splitDescription[i] + " " + descriptString;
                    }
                }
                entity.Attributes[attDef] = descriptString;
            }
        }
    }
}
