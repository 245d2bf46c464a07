/*
 * Builds a StruWalker document from an exchange package. The package is unpacked into a fixed
 * working folder under the common application data folder, its XML is read through
 * GraitecModelExchange, and exchange objects become Entity objects carrying named attributes.
 * LoadDocument walks the object list twice. The first pass builds parts, rebar, grids and special
 * parts, fills mGraitecIdAssemblyMap keyed by main-part ID, and caches one bolt solid per bolt set
 * in boltslist. The second pass builds bolt patterns and welds, which look up those two maps. Part
 * geometry comes from .sat files in folders named by each object's external references;
 * FindOrLoadModel loads each file once and callers copy its solid, and after both passes the
 * collected assemblies are added to the model with totals summed from their entities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls.Importers;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Utility;
using GraitecModelExchange;
using Mass = TALLENEX.Shared.Utility.Mass;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// Supplies its own LoadDocument to the BaseImport pipeline. LoadModel is not supported. All
    /// geometry is read from the shared working folder, and every entity is given its attributes
    /// through the key strings declared below.
    /// </summary>
    class GraitecImport : BaseImport
    {
        #region Constant Values

        /// <summary>
        /// These strings are both the stored attribute names and the lookup keys.
        /// CreateAttributeDefinitions registers each one with a value type, and
        /// UpdateAssemblyAttributes reads Length, Area, Volume, Weight and Net Weight back from
        /// entities under the same strings. Renaming a key therefore changes both the stored
        /// attribute and the assembly total built from it.
        /// </summary>
        private static readonly string IdentifierAttributeKey = "ID";
        private static readonly string NumberAttributeKey = "Number";
        private static readonly string NameAttributeKey = "Name";
        private static readonly string RoleAttributeKey = "Role";
        private static readonly string MarkAttributeKey = "Mark";
        private static readonly string CoatingAttributeKey = "Coating";
        private static readonly string MaterialAttributeKey = "Material";
        private static readonly string MaterialTypeAttributeKey = "Material Type";
        private static readonly string StandardAttributeKey = "Standard";
        private static readonly string ClassAttributeKey = "Class";
        private static readonly string ProfileAttributeKey = "Profile";
        private static readonly string PhaseAttributeKey = "Phase";
        private static readonly string MainPartAttributeKey = "Is Main Part";
        // Measurements
        private static readonly string LengthAttributeKey = "Length";
        private static readonly string WidthAttributeKey = "Width";
        private static readonly string HeightAttributeKey = "Height";
        private static readonly string CentreOfGravityAttributeKey = "Centre Of Gravity";
        private static readonly string AreaAttributeKey = "Area";
        private static readonly string VolumeAttributeKey = "Volume";
        private static readonly string DiameterAttributeKey = "Diameter";
        private static readonly string ThicknessAttributeKey = "Thickness";
        private static readonly string WeightAttributeKey = "Weight";
        private static readonly string NetWeightAttributeKey = "Net Weight";

        /// <summary>
        /// Only ProcessGraitecBoltPattern sets these three. Bolt Quantity is the product of the two
        /// counts, so a 2 by 3 pattern stores 6.
        /// </summary>
        private static readonly string NumberInXAttributeKey = "Number in X";
        private static readonly string NumberInYAttributeKey = "Number in Y";
        private static readonly string BoltQuantityAttributeKey = "Bolt Quantity";
        private static readonly string DrawingAttributeKey = "Drawing";
        private static readonly string CamFileAttributeKey = "CamFile";

        /// <summary>
        /// These are set on assemblies only, from the main-part record of the first steel member
        /// that creates the assembly. The two dates are stored only when they parse.
        /// </summary>
        private static readonly string ApprovalStatusAttributeKey = "Approval Status";
        private static readonly string ApprovalStatusCodeAttributeKey = "Approval Status Code";
        private static readonly string ApprovalCommentAttributeKey = "Approval Comment";
        private static readonly string LoadNumberAttributeKey = "Load Number";
        private static readonly string CarrierAttributeKey = "Carrier";
        private static readonly string FabricationStationAttributeKey = "Fabrication Station";
        private static readonly string SupplierAttributeKey = "Supplier";
        private static readonly string PONumberAttributeKey = "Purchase Order Number";
        private static readonly string RequisitionNumberAttributeKey = "Requisition Number";
        private static readonly string ShippedDateAttributeKey = "Shipped Date";
        private static readonly string DeliveryDateAttributeKey = "Delivery Date";
        private static readonly string GalvanizingConstructionClassAttributeKey = "Galvanizing Construction Class";
        private static readonly string GalvanizingDetailClassAttributeKey = "Galvanizing Detail Class";
        private static readonly string GalvanizingConfidenceAttributeKey = "Galvanizing Confidence";

        /// <summary>
        /// Bolt, rebar and weld keys. Rebar Diameter is kept as the string the exchange object
        /// supplies, while the hook angles and Steel Limit are stored as doubles.
        /// </summary>
        private static readonly string BoltTypeAttributeKey = "Bolt Type";
        private static readonly string BoltSetAttributeKey = "Bolt Set";
        private static readonly string AssemblyLocationAttributeKey = "Place Of Assembly";
        private static readonly string SteelGradeAttributeKey = "Steel Grade";
        private static readonly string CategoryNameAttributeKey = "Category Name";
        private static readonly string SteelLimitAttributeKey = "Steel Limit";

        private static readonly string RebarDiameterAttributeKey = "Rebar Diameter";
        private static readonly string RebarHook1AttributeKey = "Hook One Angle";
        private static readonly string RebarHook2AttributeKey = "Hook Two Angle";
        private static readonly string WeldShapeAttributeKey = "Face Shape";
        private static readonly string WeldTypeAttributeKey = "Weld Type";
        private static readonly string RadiusAttributeKey = "Radius";

        /// <summary>
        /// Registered as int. The handlers truncate the material density to an int before storing
        /// it.
        /// </summary>
        private static readonly string MaterialDensityAttributeKey = "Material Density";

        /// <summary>
        /// The part handlers index this table directly, outside any try block. A material type
        /// missing here throws KeyNotFoundException and aborts that element's import, so any new
        /// material type must be added to the table.
        /// </summary>
        private static readonly Dictionary<eMaterialType, string> MaterialTypeStrings =
            new Dictionary<eMaterialType, string>
                {
                    { eMaterialType.MT_Concrete, "Concrete" },
                    { eMaterialType.MT_Generic, "Generic" },
                    { eMaterialType.MT_Steel, "Steel" },
                    { eMaterialType.MT_Wood, "Wood" }
                };

        /// <summary>
        /// Unlike the material table, this one is consulted with ContainsKey first. A status it
        /// does not list is stored under its enum name instead.
        /// </summary>
        private static readonly Dictionary<eApprovalStatus, string> ApprovalStatusStrings =
            new Dictionary<eApprovalStatus, string>
                {
                    { eApprovalStatus.APS_NotSet, "Not Set" },
                    { eApprovalStatus.APS_Revised, "Revised" },
                    { eApprovalStatus.APS_Comment, "Comment" },
                    { eApprovalStatus.APS_Approved, "Approved" },
                    { eApprovalStatus.APS_Rejected, "Rejected" }
                };

        #endregion

        /// <summary>
        /// Holds the template for one bolt set: its solid and colour, plus the transform of the
        /// bolt it came from. ProcessGraitecBoltPattern copies Model for every position in a
        /// pattern and takes ModelColour for the pattern entity.
        /// </summary>
        private struct BoltDetails
        {
            #region Private Variables

            private Matrix4 transform;

            private BrepSolid solid;

            private Color colour;

            #endregion Private Variables
            #region constructors

            /// <summary>
            /// A struct with read-only properties. ProcessGraitecBolt replaces the boltslist entry
            /// with a new value rather than changing fields in place.
            /// </summary>
            public BoltDetails(Matrix4 transform, BrepSolid solid, Color colour)
            {
                this.transform = transform;
                this.solid = solid;
                this.colour = colour;
            }

            #endregion constructors

            #region Properties

            public Matrix4 Transform
            {
                get
                {
                    return this.transform;
                }
            }

            public BrepSolid Model
            {
                get
                {
                    return this.solid;
                }
            }

            public Color ModelColour
            {
                get
                {
                    return this.colour;
                }
            }
            #endregion

        }

        #region Private Member Variables

        private int mFileVersion = 1;
        /// <summary>
        /// Set by AsynchronousReadGtcFile before the worker starts. LoadDocument rewrites it with
        /// forward slashes, and that rewritten path is then passed as the package argument to the
        /// bolt and weld handlers.
        /// </summary>
        private string mFileName = string.Empty;
        /// <summary>
        /// private dictionary that contains Graitec ids that reference all assemblies
        /// that exist within a model
        /// </summary>

        private Dictionary<int, Assembly> mGraitecIdAssemblyMap = new Dictionary<int, Assembly>();

        /// <summary>
        /// private dictionary that contains Graitec ids that reference all entities that exist
        /// within a model
        /// </summary>

        private Dictionary<int, Entity> mGraitecIdEntityMap = new Dictionary<int, Entity>();

        /// <summary>
        /// Private dictionary to store the loaded bolt positions
        /// </summary>
        private Dictionary<string, BoltDetails> boltslist;

        /// <summary>
        /// Private dictionary to store the loaded Gridlines
        /// </summary>
        private Dictionary<string, GridLine> gridlines;

        /// <summary>
        /// Holds the document most recently built by LoadDocument. It is replaced on each load.
        /// </summary>
        private StruWalkerDocument _document;

        /// <summary>
        /// Private dictionary to collect the ACIS models already loaded to avoid duplicated load operations and optimise file and memory sizes
        /// </summary>
        private Dictionary<string, Importers.ACISModelImporter> LoadedModels;

        /// <summary>
        /// One diamond based model is made on load for reuse.
        /// </summary>
        private BrepSolid DiamondWeldModel;

        #endregion Private Member Variables
        #region constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public GraitecImport(bool importToExistingDocument)
            : base(importToExistingDocument)
        {
        }

        public GraitecImport(bool importToExistingDocument, bool useAlternateImportHandling)
            : base(importToExistingDocument, useAlternateImportHandling)
        {
        }

        #endregion constructors

        #region Methods

        /// <summary>
        /// Loads the Document contained in the specified file.
        /// </summary>
        /// <returns>StruWalkerDocument.</returns>
        protected override StruWalkerDocument LoadDocument()
        {
            // The exchange model is created by type through Activator, and the result is cast to
            // IGREXModel.
            IGREXModel grexModel = Activator.CreateInstance(typeof(GREXModelClass)) as IGREXModel;
            // These per-load caches are created anew here. The handlers called below assume they
            // are not null, so LoadDocument must run before any Process method.
            boltslist = new Dictionary<string, BoltDetails>();
            gridlines = new Dictionary<string, GridLine>();
            LoadedModels = new Dictionary<string, ACISModelImporter>();
            // The single weld solid is built once, and every ProcessGraitecWeld call reuses this
            // one instance.
            DiamondWeldModel = CreateDiamondBrep();

            //Check for BrivoRix subfolder and create if needed.
            if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrivoRix Ltd\\BIMReview\\Graitec\\")))
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrivoRix Ltd\\BIMReview\\Graitec\\"));
            }

            // Every handler rebuilds this same path. External reference strings are folder names
            // taken relative to it.
            var subPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrivoRix Ltd\\BIMReview\\Graitec\\");
            string graitecFileName;

            // ExtractGTCFile reports through graitecFileName where it wrote the package's XML, and
            // the steps below copy that file into the working folder.
            Importers.GTCToGTCX g = new GTCToGTCX();
            g.ExtractGTCFile(mFileName, out graitecFileName);

            // Overwrite the file if it exists already - Use Try Catch for additional protection against file system restrictions
            if (File.Exists(subPath + "gtcx.xml"))
            {
                // The XML is always read from the fixed name gtcx.xml in the working folder, so
                // any older copy is removed first.
                try
                {
                    File.Delete(subPath + "gtcx.xml");
                }
                catch
                {
                    // The second attempt clears attributes such as read-only before deleting
                    // again.
                    try
                    {
                        File.SetAttributes(subPath + "gtcx.xml", FileAttributes.Normal);
                        File.Delete(subPath + "gtcx.xml");
                    }
                    catch (Exception e)
                    {
                        // We give up finding a way around the file access conflict.
                    }
                }
            }
            // File.Copy is called without the overwrite flag, so it depends on the delete above
            // having removed any older gtcx.xml.
            File.Copy(graitecFileName, subPath + "gtcx.xml");
            graitecFileName = subPath + "gtcx.xml";
            // Reads the copied XML. The whole package is then unpacked into subPath, so each
            // object's external reference names a folder of .sat files there, which the part
            // handlers scan.
            grexModel.ReadFromFile(graitecFileName);

            //Extract models to the retriever location.
            g.ExtractWholePackage(mFileName, subPath);
            g = null;

            StruWalkerModel model = new StruWalkerModel(StruWalkerModel.ModelSource.Graitec);
            mFileName = mFileName.Replace(@"\", "/");           // if the file has been given as a result of a browse this substitution may not be necessary
            // Backslashes were turned into forward slashes above, so splitting on '/' alone finds
            // the last path segment.
            var filenames = mFileName.Split(new char[] { '/' });
            // Worked example: C:\jobs\tower.gtcx becomes C:/jobs/tower.gtcx, its last segment is
            // tower.gtcx, and removing ".gtcx" leaves the model name tower. Replace removes every
            // occurrence, not only a trailing one.
            model.Name = filenames[filenames.Length - 1].Replace(".gtcx","");
            // A new model gets a fresh GUID when it has no identifier yet.
            if (String.IsNullOrEmpty(model.Identifier))
            {
                model.Identifier = Guid.NewGuid().ToString();
            }
            model.ModelTransform *= Matrix4.ScaleMatrix(1);
            // Attribute names and types are registered on the model before any entity or assembly
            // sets them.
            this.CreateAttributeDefinitions(model);

            // The exchange model's Objects property is cast to object[]. Both passes below iterate
            // this same array and use its length for progress.
            object[] objects = (object[])(grexModel.Objects);


            BackgroundWorker.ReportProgress(0);
            int objcount = 0;

            // First pass. The type tests run in order and the first match wins, so an object that
            // matches more than one interface is handled only once. Objects of other types fall
            // through untouched and are not counted.
            foreach (object o in objects)
            {
                // Lines, surfaces and special parts create assemblies here, and rebar and grids
                // are built here too. That is why bolt patterns and welds, which attach to
                // assemblies, wait for the second pass.
                if (o is GraitecModelExchange.IGREXLine)
                {
                    this.ProcessGraitecLinearElement(model, o as GraitecModelExchange.IGREXLine);
                    objcount++;
                }
                else if (o is GraitecModelExchange.IGREXSurface)
                {
                    this.ProcessGraitecSurfaceElement(model, o as GraitecModelExchange.IGREXSurface);
                    objcount++;
                }
                else if (o is GraitecModelExchange.IGREXRebar)
                {
                    this.ProcessGraitecRebarElement(model, o as GraitecModelExchange.IGREXRebar);
                    objcount++;
                }
                else if (o is GraitecModelExchange.IGREXGrid)
                {
                    this.ProcessGraitecGrid(model, o as GraitecModelExchange.IGREXGrid);
                    objcount++;
                }
                else if (o is GraitecModelExchange.IGREXSpecialPart)
                {
                    this.ProcessGraitecSpecialPart(model, o as GraitecModelExchange.IGREXSpecialPart);
                    objcount++;
                }
                else if (o is GraitecModelExchange.IGREXBolt && mExcludeBolts == false)
                {
                    // Bolt templates are read here already, so a pattern finds the bolt of its
                    // set wherever that bolt stands in the list. It is counted in the second pass.
                    this.ProcessGraitecBolt(model, o as GraitecModelExchange.IGREXBolt, mFileName);
                }

                // Percentage of all objects handled so far. For example, 150 counted objects out
                // of 200 reports (int)(0.5 × 150) = 75. An empty array never enters the loop, so
                // no division by a zero length happens.
                BackgroundWorker.ReportProgress((int)((100.0f / (float)(objects.Length)) * objcount));
            }

            // Bolt patterns and welds are handled in a second pass, where a bolt whose set already
            // has its template returns at once. Their assemblies are looked up in
            // mGraitecIdAssemblyMap, which is only filled while parts are processed in the first
            // pass.
            foreach (object o in objects)
            {
                // When mExcludeBolts is set, bolts are skipped in both passes, so boltslist stays
                // empty and no patterns are built.
                if (mExcludeBolts == false)
                {
                    if (o is GraitecModelExchange.IGREXBolt)
                    {
                        this.ProcessGraitecBolt(model, o as GraitecModelExchange.IGREXBolt, mFileName);
                        objcount++;
                    }
                    else if (o is GraitecModelExchange.IGREXBoltPattern)
                    {
                        this.ProcessGraitecBoltPattern(model, o as GraitecModelExchange.IGREXBoltPattern, mFileName);
                        objcount++;
                    }
                }

                // When mExcludeWelds is set, neither weld points nor weld preparations are
                // created.
                if (mExcludeWelds == false)
                {
                    if (o is GraitecModelExchange.IGREXWeld)
                    {
                        this.ProcessGraitecWeld(model, o as GraitecModelExchange.IGREXWeld, mFileName);
                        objcount++;
                    }
                    else if (o is GraitecModelExchange.IGREXWeldPreparation)
                    {
                        this.ProcessGraitecWeldPreperation(model, o as GraitecModelExchange.IGREXWeldPreparation, mFileName);
                        objcount++;
                    }
                }

                // objcount carries on from the first pass, so progress keeps rising. Objects of
                // unhandled types are never counted, so the final value can stay below 100 until
                // the explicit report after the loops.
                BackgroundWorker.ReportProgress((int)((100.0f / (float)(objects.Length)) * objcount));
            }

            // Assemblies are added only after both passes, so they already contain the bolt
            // patterns and welds attached to them.
            foreach (Assembly assembly in mGraitecIdAssemblyMap.Values)
            {
                model.AddAssembly(assembly);
            }

            // Totals are computed after every entity has joined its assembly. An entity added
            // later would not be reflected.
            foreach (Assembly assembly in model.Assemblies)
            {
                this.UpdateAssemblyAttributes(assembly);
            }

            // Forces the bar to 100 even when some objects were not counted.
            BackgroundWorker.ReportProgress(100);

            // Each load returns a new document holding this one model.
            this._document = new StruWalkerDocument();
            this._document.AddModel(model);

            return this._document;
        }


        /// <summary>
        /// Derives an assembly's size and weight from its members. Length is the largest member
        /// length, while area, volume, weight and net weight are sums. Members without an attribute
        /// add nothing. For example, a 6000 mm beam and a 250 mm plate of 120 kg and 3.5 kg give
        /// Length 6000 mm and Weight 123.5 kg. An assembly with no entities gets zero for all five.
        /// </summary>
        private void UpdateAssemblyAttributes(Assembly assembly)
        {
            // Starts from a default Length, so any member length greater than its Millimeters
            // value replaces it.
            Length length = new Length();
            double area = 0;
            double volume = 0;
            double weight = 0;
            double netWeight = 0;

            foreach (Entity entity in assembly.Entities)
            {
                Length entityLength;
                // Bolt patterns carry a Length attribute too, so they take part in this maximum.
                if (entity.GetAttribute(LengthAttributeKey, out entityLength))
                {
                    if (entityLength.Millimeters > length.Millimeters)
                    {
                        length = entityLength;
                    }
                }

                Area entityArea;
                // Area and volume are summed in square and cubic millimetres and stored back
                // through the same casts used by ApplyAttributes.
                if (entity.GetAttribute(AreaAttributeKey, out entityArea))
                {
                    area += entityArea.MillimetersSquared;
                }

                Volume entityVolume;
                if (entity.GetAttribute(VolumeAttributeKey, out entityVolume))
                {
                    volume += entityVolume.MillimetersCubed;
                }

                Mass entityWeight;
                if (entity.GetAttribute(WeightAttributeKey, out entityWeight))
                {
                    weight += entityWeight.Kilograms;
                }

                // The same local serves both reads. A member with Weight but no Net Weight keeps
                // its weight out of the net sum, because the out value is only used when the read
                // succeeds.
                if (entity.GetAttribute(NetWeightAttributeKey, out entityWeight))
                {
                    netWeight += entityWeight.Kilograms;
                }
            }

            assembly.SetAttribute<Length>(LengthAttributeKey, length);
            assembly.SetAttribute<Area>(AreaAttributeKey, (Area)area);
            assembly.SetAttribute<Volume>(VolumeAttributeKey, (Volume)volume);
            assembly.SetAttribute<Mass>(WeightAttributeKey, (Mass)weight);
            assembly.SetAttribute<Mass>(NetWeightAttributeKey, (Mass)netWeight);
        }

        /// <summary>
        /// Declares the name and value type of each attribute key this importer sets on entities or
        /// assemblies. It runs once per load, before the first element is processed.
        /// </summary>
        private void CreateAttributeDefinitions(StruWalkerModel model)
        {
            // The types here must match the generic types used at SetAttribute calls, such as int
            // for ID and Length for the measurements.
            model.AddAttributeDefinition(IdentifierAttributeKey, typeof(int));
            model.AddAttributeDefinition(NumberAttributeKey, typeof(int));
            model.AddAttributeDefinition(NameAttributeKey, typeof(string));
            model.AddAttributeDefinition(RoleAttributeKey, typeof(string));
            model.AddAttributeDefinition(MarkAttributeKey, typeof(string));
            model.AddAttributeDefinition(CoatingAttributeKey, typeof(string));
            model.AddAttributeDefinition(MaterialAttributeKey, typeof(string));
            model.AddAttributeDefinition(MaterialTypeAttributeKey, typeof(string));
            model.AddAttributeDefinition(MaterialDensityAttributeKey, typeof(int));
            model.AddAttributeDefinition(StandardAttributeKey, typeof(string));
            model.AddAttributeDefinition(ClassAttributeKey, typeof(string));
            model.AddAttributeDefinition(ProfileAttributeKey, typeof(string));
            model.AddAttributeDefinition(PhaseAttributeKey, typeof(string));

            model.AddAttributeDefinition(MainPartAttributeKey, typeof(bool));

            model.AddAttributeDefinition(LengthAttributeKey, typeof(Length));
            model.AddAttributeDefinition(WidthAttributeKey, typeof(Length));
            model.AddAttributeDefinition(HeightAttributeKey, typeof(Length));
            model.AddAttributeDefinition(CentreOfGravityAttributeKey, typeof(Vector3));
            model.AddAttributeDefinition(AreaAttributeKey, typeof(Area));
            model.AddAttributeDefinition(VolumeAttributeKey, typeof(Volume));
            model.AddAttributeDefinition(DiameterAttributeKey, typeof(Length));
            model.AddAttributeDefinition(ThicknessAttributeKey, typeof(Length));
            model.AddAttributeDefinition(WeightAttributeKey, typeof(Mass));
            model.AddAttributeDefinition(NetWeightAttributeKey, typeof(Mass));

            model.AddAttributeDefinition(NumberInXAttributeKey, typeof(int));
            model.AddAttributeDefinition(NumberInYAttributeKey, typeof(int));
            model.AddAttributeDefinition(BoltQuantityAttributeKey, typeof(int));
            model.AddAttributeDefinition(DrawingAttributeKey, typeof(string));
            model.AddAttributeDefinition(CamFileAttributeKey, typeof(string));
            model.AddAttributeDefinition(BoltTypeAttributeKey, typeof(string));
            model.AddAttributeDefinition(BoltSetAttributeKey, typeof(string));
            model.AddAttributeDefinition(AssemblyLocationAttributeKey, typeof(string));
            model.AddAttributeDefinition(SteelGradeAttributeKey, typeof(string));
            model.AddAttributeDefinition(SteelLimitAttributeKey, typeof(double));
            model.AddAttributeDefinition(CategoryNameAttributeKey, typeof(string));
            model.AddAttributeDefinition(RebarDiameterAttributeKey, typeof(string));
            model.AddAttributeDefinition(RebarHook1AttributeKey, typeof(double));
            model.AddAttributeDefinition(RebarHook2AttributeKey, typeof(double));
            model.AddAttributeDefinition(WeldTypeAttributeKey, typeof(string));
            model.AddAttributeDefinition(WeldShapeAttributeKey, typeof(string));
            model.AddAttributeDefinition(RadiusAttributeKey, typeof(Length));

            model.AddAttributeDefinition(ApprovalStatusAttributeKey, typeof(string));
            model.AddAttributeDefinition(ApprovalStatusCodeAttributeKey, typeof(string));
            model.AddAttributeDefinition(ApprovalCommentAttributeKey, typeof(string));
            model.AddAttributeDefinition(LoadNumberAttributeKey, typeof(string));
            model.AddAttributeDefinition(CarrierAttributeKey, typeof(string));
            model.AddAttributeDefinition(FabricationStationAttributeKey, typeof(string));
            model.AddAttributeDefinition(SupplierAttributeKey, typeof(string));
            model.AddAttributeDefinition(PONumberAttributeKey, typeof(string));
            model.AddAttributeDefinition(RequisitionNumberAttributeKey, typeof(string));
            model.AddAttributeDefinition(ShippedDateAttributeKey, typeof(DateTime));
            model.AddAttributeDefinition(DeliveryDateAttributeKey, typeof(DateTime));
            model.AddAttributeDefinition(GalvanizingConstructionClassAttributeKey, typeof(string));
            model.AddAttributeDefinition(GalvanizingDetailClassAttributeKey, typeof(string));
            model.AddAttributeDefinition(GalvanizingConfidenceAttributeKey, typeof(string));
        }

        /// <summary>
        /// Stores the geometry summary of a part. The factors are 1000, 1000² and 1000³, so linear,
        /// square and cubic source values are scaled alike into the millimetre units that
        /// UpdateAssemblyAttributes reads back.
        /// </summary>
        private void ApplyAttributes(Entity entity, double length, double width, double height, double area,
            double volume, double netWeight, Vector3 centreOfGravity)
        {
            // Example: a length of 6.0 becomes 6000, which UpdateAssemblyAttributes later reads as
            // 6000 millimetres.
            entity.SetAttribute<Length>(LengthAttributeKey, (Length)(length * 1000));
            entity.SetAttribute<Length>(WidthAttributeKey, (Length)(width * 1000));
            entity.SetAttribute<Length>(HeightAttributeKey, (Length)(height * 1000));
            // The centre of gravity is scaled by 1000 like the lengths, so it matches the
            // translated entity positions.
            entity.SetAttribute<Vector3>(CentreOfGravityAttributeKey, centreOfGravity * 1000);
            // Example: an area of 2.5 becomes 2,500,000 and a volume of 0.01 becomes 10,000,000.
            entity.SetAttribute<Area>(AreaAttributeKey, (Area)(area * 1000000));
            entity.SetAttribute<Volume>(VolumeAttributeKey, (Volume)(volume * 1000000000));
            // The callers pass ExactWeight here, and it is stored unscaled. Weight, set separately
            // from IGREXMember2, is a different attribute.
            entity.SetAttribute<Mass>(NetWeightAttributeKey, (Mass)netWeight);
        }

        /// <summary>
        /// Builds one entity for a special part from all .sat files in its referenced folders. It
        /// sets no mark, no geometry summary and no assembly. A part without any loadable .sat file
        /// produces no entity.
        /// </summary>
        private void ProcessGraitecSpecialPart(StruWalkerModel model, GraitecModelExchange.IGREXSpecialPart graitecSpecialPart)
        {
            if (graitecSpecialPart != null)
            {

                // Captured before the try block because it is stored on the entity later.
                int id = graitecSpecialPart.ID;
                Color colour = Color.White;
                BrepSolid solid = null;
                string[] externalrefs = new string[0];
                Matrix4 transform = Matrix4.Identity;
                Importers.GTCToGTCX g = new GTCToGTCX();

                // Reading the references and the placement share one try block. If the part is not
                // a reference link, the call on the null cast throws, externalrefs stays empty,
                // and no entity results. If the part is not IGREXAcisInfo, only the transform
                // falls back to identity.
                try
                {
                    var externalRef = graitecSpecialPart as GraitecModelExchange.IGREXExternalReferenceLink;

                    externalRef.GetLinkedExternalReferences(ref externalrefs);

                    // AmbassadorToCurrent is the coordinate system that places the loaded .sat
                    // solid in the model.
                    transform = CreateTransformMatrix(((GraitecModelExchange.IGREXAcisInfo)graitecSpecialPart).AmbassadorToCurrent);
                    // Only the translation is multiplied by 1000. The axis part of the matrix is
                    // left as read.
                    transform.Translation = Matrix4.ScaleMatrix(1000) * transform.Translation;
                }
                catch
                {
                    transform = Matrix4.Identity;
                }

                var subPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrivoRix Ltd\\BIMReview\\Graitec\\");
                Importers.ACISModelImporter importer = new Importers.ACISModelImporter();

                // Each reference is a folder name below subPath. Every .sat file in every such
                // folder adds to one merged solid.
                if (externalrefs.Length > 0)
                {
                    foreach (string mermberguid in externalrefs)
                    {
                        var folderPath = Path.Combine(subPath, mermberguid);

                        // A reference that resolves outside subPath, or a folder that does not
                        // exist, is skipped without error.
                        if (IsInsideFolder(subPath, folderPath) && Directory.Exists(folderPath))
                        {
                            // Only the top level of the folder is searched for .sat files.
                            var satFiles = Directory.GetFiles(folderPath + "/", "*.sat");

                            for (int i = 0; i < satFiles.Length; i++)
                            {
                                // Returns the cached importer when the same path was loaded
                                // before, or null when the file is not a valid model.
                                var memberImporter = FindOrLoadModel(satFiles[i]);
                                if (memberImporter != null)
                                {
                                    // The solid is created lazily, so it stays null when no file
                                    // in any folder loads. That null decides below whether an
                                    // entity is made.
                                    if (solid == null)
                                    {
                                        solid = new BrepSolid();
                                    }

                                    var memberSolid = memberImporter.SolidModel.Clone();

                                    // All .sat files from all referenced folders merge into one
                                    // solid, so a part made of several files becomes one entity.
                                    // The lumps come from a copy, so the cached model keeps its
                                    // own for the next element. The colour comes from the last
                                    // file loaded.
                                    solid.MoveLumps(memberSolid);
                                    colour = memberImporter.ModelColour;
                                }
                           }


                        }
                    }


                    // No entity, body or attributes are created when no geometry was found.
                    if (solid != null)
                    {
                        Body body = new Body(model, solid);

                        // The entity gets the placement and the colour of the last loaded file.
                        // The body holds the merged copy, not the cached solid.
                        Entity entity = new Entity(model, body, transform, colour);

                        entity.SetAttribute<int>(IdentifierAttributeKey, id);

                        entity.SetAttribute<int>(NumberAttributeKey, graitecSpecialPart.Number);
                        entity.SetAttribute<string>(NameAttributeKey, graitecSpecialPart.Name);
                        entity.SetAttribute<string>(RoleAttributeKey, graitecSpecialPart.Role);
                        entity.SetAttribute<string>(MaterialAttributeKey, graitecSpecialPart.Material.Name);
                        entity.SetAttribute<int>(MaterialDensityAttributeKey, (int)graitecSpecialPart.Material.Density);
                        // Indexed directly, so an unlisted material type throws here after the
                        // body has been built but before the entity is added.
                        entity.SetAttribute<string>(MaterialTypeAttributeKey, MaterialTypeStrings[graitecSpecialPart.Material.MaterialType]);

                        entity.SetAttribute<string>(PhaseAttributeKey, (string)graitecSpecialPart.Phase);

                        model.AddEntity(entity);
                    }

                }

            }
        }

        /// <summary>
        /// Builds an entity for a linear member such as a column, beam, footing or poly beam. The
        /// geometry comes from referenced .sat files, as for special parts. Steel members that
        /// report a main part are also grouped into assemblies keyed by that main part's ID, and
        /// those assemblies are created on first sight.
        /// </summary>
        private void ProcessGraitecLinearElement(StruWalkerModel model, GraitecModelExchange.IGREXLine graitecLinearElement)
        {
            if (graitecLinearElement != null)
            {

                // Elements that are not external reference links are ignored entirely.
                if (graitecLinearElement is GraitecModelExchange.IGREXExternalReferenceLink)
                {
                    int id = graitecLinearElement.ID;
                    Color colour = Color.White;
                    BrepSolid solid = null;
                    Vector3 start = new Vector3(graitecLinearElement.CADStart.X, graitecLinearElement.CADStart.Y, graitecLinearElement.CADStart.Z);
                    Vector3 end = new Vector3(graitecLinearElement.CADEnd.X, graitecLinearElement.CADEnd.Y, graitecLinearElement.CADEnd.Z);
                    double startYOffset;
                    double startZOffset;
                    graitecLinearElement.get_OffsetStart(out startZOffset, out startYOffset);
                    start.Y += startYOffset;
                    start.Z += startZOffset;
                    double endYOffset;
                    double endZOffset;
                    graitecLinearElement.get_OffsetEnd(out endZOffset, out endYOffset);
                    end.Y += endYOffset;
                    end.Z += endZOffset;
                    string[] externalrefs = new string[0];
                    var externalRef = graitecLinearElement as GraitecModelExchange.IGREXExternalReferenceLink;
                    // Unlike the special-part handler, this call sits outside the try, so a
                    // failure here is not caught in this method.
                    externalRef.GetLinkedExternalReferences(ref externalrefs);

                    Matrix4 transform;
                    // A failed cast to IGREXAcisInfo or a failed read falls back to identity
                    // placement. The geometry is still imported.
                    try
                    {
                        transform = CreateTransformMatrix(((GraitecModelExchange.IGREXAcisInfo)graitecLinearElement).AmbassadorToCurrent);
                        transform.Translation = Matrix4.ScaleMatrix(1000) * transform.Translation;
                    }
                    catch
                    {
                        transform = Matrix4.Identity;
                    }

                    var subPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrivoRix Ltd\\BIMReview\\Graitec\\");

                    // Same gathering as for special parts: every valid .sat file under every
                    // referenced folder is merged into one solid, and the colour comes from the
                    // last file.
                    if (externalrefs.Length > 0)
                    {
                        foreach (string mermberguid in externalrefs)
                        {
                            var folderPath = Path.Combine(subPath, mermberguid);

                            if (IsInsideFolder(subPath, folderPath) && Directory.Exists(folderPath))
                            {
                                var satFiles = Directory.GetFiles(folderPath + "/", "*.sat");

                                for (int i = 0; i < satFiles.Length; i++)
                                {
                                    var memberImporter = FindOrLoadModel(satFiles[i]);
                                    if (memberImporter != null)
                                    {
                                        if (solid == null)
                                        {
                                            solid = new BrepSolid();
                                        }

                                        var memberSolid = memberImporter.SolidModel.Clone();

                                        solid.MoveLumps(memberSolid);
                                        colour = memberImporter.ModelColour;
                                    }
                                }


                            }
                        }

                        // Without geometry the element adds nothing, not even attributes or
                        // assembly membership.
                        if (solid != null)
                        {
                            Body body = new Body(model, solid);

                            Entity entity = new Entity(model, body, transform, colour);

                            entity.SetAttribute<int>(IdentifierAttributeKey, id);

                            entity.SetAttribute<int>(NumberAttributeKey, graitecLinearElement.Number);
                            entity.SetAttribute<string>(NameAttributeKey, graitecLinearElement.Name);
                            entity.SetAttribute<string>(RoleAttributeKey, graitecLinearElement.Role);
                            entity.SetAttribute<string>(MaterialAttributeKey, graitecLinearElement.Material.Name);
                            entity.SetAttribute<int>(MaterialDensityAttributeKey, (int)graitecLinearElement.Material.Density);
                            entity.SetAttribute<string>(MaterialTypeAttributeKey, MaterialTypeStrings[graitecLinearElement.Material.MaterialType]);
                            entity.SetAttribute<string>(StandardAttributeKey, graitecLinearElement.SectionStart.Standard);
                            entity.SetAttribute<string>(ClassAttributeKey, graitecLinearElement.SectionStart.Class);
                            entity.SetAttribute<string>(ProfileAttributeKey, graitecLinearElement.SectionStart.Name);
                            entity.SetAttribute<string>(PhaseAttributeKey, (string)graitecLinearElement.Phase);

                            // assemblymark holds the assembly mark from the type-specific branch
                            // below. It is only used if this element ends up creating a new
                            // assembly.
                            GraitecModelExchange.GREXMainPart grexMainPart = null;
                            var assemblymark = string.Empty;
                            // Elements without IGREXGeometryInfo get no length, area, volume, net
                            // weight or centre of gravity, so they add nothing to those assembly
                            // totals.
                            if (graitecLinearElement is GraitecModelExchange.IGREXGeometryInfo)
                            {
                                GraitecModelExchange.IGREXGeometryInfo geomInfo = (GraitecModelExchange.IGREXGeometryInfo)graitecLinearElement;
                                this.ApplyAttributes(entity, geomInfo.Length, geomInfo.Width, geomInfo.Height, geomInfo.PaintedArea, geomInfo.Volume,
                                    geomInfo.ExactWeight, new Vector3(geomInfo.GravityCenter.X, geomInfo.GravityCenter.Y, geomInfo.GravityCenter.Z));
                            }

                            // The first matching type wins. For these types the entity's own Mark
                            // is the single-part mark, and the assembly mark is remembered
                            // separately.
                            if (graitecLinearElement is GraitecModelExchange.IGREXColumn)
                            {
                                assemblymark = ((GraitecModelExchange.IGREXColumn)graitecLinearElement).Mark;
                                entity.SetAttribute<string>(MarkAttributeKey, ((GraitecModelExchange.IGREXColumn)graitecLinearElement).SinglePartMark);
                            }
                            else if (graitecLinearElement is GraitecModelExchange.IGREXBeam)
                            {
                                assemblymark = ((GraitecModelExchange.IGREXBeam)graitecLinearElement).Mark;
                                entity.SetAttribute<string>(MarkAttributeKey, ((GraitecModelExchange.IGREXBeam)graitecLinearElement).SinglePartMark);
                            }
                            else if (graitecLinearElement is GraitecModelExchange.IGREXFootingC)
                            {
                                // For footings the same Mark serves both as the part mark and the
                                // assembly mark.
                                assemblymark = ((GraitecModelExchange.IGREXFootingC)graitecLinearElement).Mark;
                                entity.SetAttribute<string>(MarkAttributeKey, ((GraitecModelExchange.IGREXFootingC)graitecLinearElement).Mark);
                            }
                            else if (graitecLinearElement is GraitecModelExchange.IGREXPolyBeam)
                            {
                                assemblymark = ((GraitecModelExchange.IGREXPolyBeam)graitecLinearElement).Mark;
                                entity.SetAttribute<string>(MarkAttributeKey, ((GraitecModelExchange.IGREXPolyBeam)graitecLinearElement).SinglePartMark);
                            }

                            // IsMainPart is an integer flag, and any value above zero counts as
                            // main part. Example: 1 gives true, 0 gives false.
                            if (graitecLinearElement is GraitecModelExchange.IGREXMember2)
                            {
                                GraitecModelExchange.IGREXMember2 member2 = (GraitecModelExchange.IGREXMember2)graitecLinearElement;
                                entity.SetAttribute<bool>(MainPartAttributeKey, member2.IsMainPart > 0);
                                entity.SetAttribute<string>(CoatingAttributeKey, member2.Coating);
                                entity.SetAttribute<Mass>(WeightAttributeKey, (Mass)member2.Weight);
                            }

                            // Purchasing fields are set for any IGREXMember5. Assembly grouping
                            // below is limited to steel material.
                            if (graitecLinearElement is GraitecModelExchange.IGREXMember5)
                            {
                                GraitecModelExchange.IGREXMember5 member5 = (GraitecModelExchange.IGREXMember5)graitecLinearElement;
                                entity.SetAttribute<string>(FabricationStationAttributeKey, member5.FabricationStation);
                                entity.SetAttribute<string>(PONumberAttributeKey, member5.PONumber);
                                entity.SetAttribute<string>(RequisitionNumberAttributeKey, member5.RequisitionNumber);
                                entity.SetAttribute<string>(SupplierAttributeKey, member5.Supplier);

                                if (graitecLinearElement.Material.MaterialType == eMaterialType.MT_Steel)
                                {
                                    try
                                    {
                                        // Reading MainPartEx sits in the try block. If it throws,
                                        // the exception is written to the console and the entity
                                        // is still added to the model, only without an assembly.
                                        grexMainPart = member5.MainPartEx;
                                        if (grexMainPart != null)
                                        {
                                            // Members of one main part share the assembly created
                                            // by whichever of them is processed first. Later
                                            // members are only added to it.
                                            if (mGraitecIdAssemblyMap.ContainsKey(grexMainPart.ID))
                                            {
                                                mGraitecIdAssemblyMap[grexMainPart.ID].AddEntity(entity);
                                            }
                                            else
                                            {
                                                // The new assembly takes its mark from the element
                                                // that creates it, and its approval, carrier, load
                                                // and galvanizing data from the main-part record.
                                                Assembly assembly = new Assembly(model);
                                                assembly.SetAttribute<string>(MarkAttributeKey, assemblymark);
                                                assembly.SetAttribute<string>(ApprovalCommentAttributeKey, grexMainPart.ApprovalComment);
                                                // Example: APS_Approved is stored as "Approved",
                                                // while a status absent from the table is stored as
                                                // its enum name.
                                                assembly.SetAttribute<string>(ApprovalStatusAttributeKey,
                                                                              ApprovalStatusStrings.ContainsKey(grexMainPart.ApprovalStatus)
                                                                              ? ApprovalStatusStrings[grexMainPart.ApprovalStatus]
                                                                              : grexMainPart.ApprovalStatus.ToString());
                                                assembly.SetAttribute<string>(ApprovalStatusCodeAttributeKey, grexMainPart.ApprovalStatusCode);
                                                assembly.SetAttribute<string>(CarrierAttributeKey, grexMainPart.Carrier);
                                                // Dates are parsed with the current culture. Blank
                                                // or unparsable dates leave the attribute unset.
                                                DateTime date;
                                                if (DateTime.TryParse(grexMainPart.DeliveryDate, out date))
                                                {
                                                    assembly.SetAttribute<DateTime>(DeliveryDateAttributeKey, date);
                                                }
                                                assembly.SetAttribute<string>(GalvanizingConfidenceAttributeKey, grexMainPart.GalvanizingConfidence);
                                                assembly.SetAttribute<string>(GalvanizingConstructionClassAttributeKey,
                                                                              grexMainPart.GalvanizingConstructionClass);
                                                assembly.SetAttribute<string>(GalvanizingDetailClassAttributeKey,
                                                                              grexMainPart.GalvanizingDetailClass);
                                                assembly.SetAttribute<int>(IdentifierAttributeKey, grexMainPart.ID);
                                                assembly.SetAttribute<string>(LoadNumberAttributeKey, grexMainPart.LoadNumber);
                                                if (DateTime.TryParse(grexMainPart.ShippedDate, out date))
                                                {
                                                    assembly.SetAttribute<DateTime>(ShippedDateAttributeKey, date);
                                                }

                                                // Role and Phase are copied to the assembly only
                                                // when the member that creates it is itself flagged
                                                // as main part. Otherwise the assembly keeps
                                                // neither.
                                                GraitecModelExchange.IGREXMember2 member2 =
                                                    graitecLinearElement as GraitecModelExchange.IGREXMember2;
                                                if (member2 != null)
                                                {
                                                    entity.SetAttribute<bool>(MainPartAttributeKey, member2.IsMainPart > 0);
                                                    if (member2.IsMainPart > 0 && graitecLinearElement != null)
                                                    {
                                                        assembly.SetAttribute<string>(RoleAttributeKey, graitecLinearElement.Role);
                                                        assembly.SetAttribute<string>(PhaseAttributeKey,
                                                                                      (string)graitecLinearElement.Phase);
                                                    }
                                                }

                                                assembly.AddEntity(entity);
                                                // Registered after the entity is added, so the next
                                                // member with this main-part ID takes the branch
                                                // that only adds its entity.
                                                mGraitecIdAssemblyMap.Add(grexMainPart.ID, assembly);
                                            }
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        Console.Write(e);
                                    }
                                }

                            }

                            // Every element that reached this point is added to the model, whether
                            // or not it joined an assembly.
                            model.AddEntity(entity);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Create transformation matrix from a supplied coordinate info record.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private Matrix4 CreateTransformMatrix(GREXCoordinateSystem info)
        {
            // Builds a placement from an exchange coordinate system. Callers scale the translation
            // by 1000 afterwards, because the origin is used here as read.
            Vector3 XAxis = ConvertGrexGeomToVector3(info.Xaxis);
            Vector3 YAxis = ConvertGrexGeomToVector3(info.Yaxis);
            // Z is not read from the record. It is derived from X and Y with the Vector3 *
            // operator.
            Vector3 ZAxis = XAxis * YAxis; ;
            Vector3 translation = ConvertGrexGeomToVector3(info.Origin);
            // The CoordinateSystem is converted to a Matrix4 through its explicit cast, with
            // translation taken from the origin.
            Matrix4 transform = (Matrix4)new CoordinateSystem(XAxis, YAxis, ZAxis, translation);

            return transform;
        }

        /// <summary>
        /// Method for locating any existing models to re-use and creating and loading new ACIS models if not found.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private ACISModelImporter FindOrLoadModel(string filename)
        {
            // Paths are normalised to forward slashes, so the same file reached with either
            // separator maps to one cache entry.
            filename = filename.Replace("\\", "/");
            //check within list, by the whole path, as folders may hold files of the same name
            if (LoadedModels.ContainsKey(filename))
            {
                // The cached importer is returned itself. Callers clone its SolidModel before
                // merging, so the cached solid keeps its lumps for the next element.
                return LoadedModels[filename];

            }
            else
            {
                // A miss loads the file now. Only a valid model is remembered.
                ACISModelImporter newimporter = new ACISModelImporter();
                newimporter.LoadFile(filename);
                if (newimporter.IsValidModel)
                {
                    LoadedModels.Add(filename, newimporter);
                    return newimporter;
                }
                else
                {
                    // Invalid files are not cached, so each later request for the same path loads
                    // it again and gets null again.
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds a surface member such as a plate, folded plate, slab or wall. The geometry,
        /// placement and steel assembly grouping follow ProcessGraitecLinearElement, apart from how
        /// marks are read. Elements that are not reference links or that yield no .sat geometry
        /// produce nothing.
        /// </summary>
        private void ProcessGraitecSurfaceElement(StruWalkerModel model, GraitecModelExchange.IGREXSurface graitecSurfaceElement)
        {
            if (graitecSurfaceElement != null)
            {

                if (graitecSurfaceElement is GraitecModelExchange.IGREXExternalReferenceLink)
                {
                    string[] externalrefs = new string[0];
                    var externalRef = graitecSurfaceElement as GraitecModelExchange.IGREXExternalReferenceLink;
                    externalRef.GetLinkedExternalReferences(ref externalrefs);

                    Matrix4 transform;
                    try
                    {
                        // Same placement rule as for linear members: the AmbassadorToCurrent
                        // system is used with its translation scaled by 1000, and any failure
                        // falls back to identity.
                        transform = CreateTransformMatrix(((GraitecModelExchange.IGREXAcisInfo)graitecSurfaceElement).AmbassadorToCurrent);
                        transform.Translation = Matrix4.ScaleMatrix(1000) * transform.Translation;
                    }
                    catch
                    {
                        transform = Matrix4.Identity;
                    }

                    var subPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrivoRix Ltd\\BIMReview\\Graitec\\");
                    Importers.ACISModelImporter importer = new Importers.ACISModelImporter();

                    Importers.GTCToGTCX g = new GTCToGTCX();

                    Color colour = Color.White;
                    BrepSolid solid = null;
                    if (externalrefs.Length > 0)
                    {
                        foreach (string mermberguid in externalrefs)
                        {
                            var folderPath = Path.Combine(subPath, mermberguid);

                            if (IsInsideFolder(subPath, folderPath) && Directory.Exists(folderPath))
                            {
                                var satFiles = Directory.GetFiles(folderPath + "/", "*.sat");

                                for (int i = 0; i < satFiles.Length; i++)
                                {
                                    var memberImporter = FindOrLoadModel(satFiles[i]);
                                    if (memberImporter != null)
                                    {
                                        if (solid == null)
                                        {
                                            solid = new BrepSolid();
                                        }

                                        var memberSolid = memberImporter.SolidModel.Clone();

                                        solid.MoveLumps(memberSolid);
                                        colour = memberImporter.ModelColour;
                                    }
                                }


                            }
                        }

                        if (solid != null)
                        {
                            Body body = new Body(model, solid);

                            // The entity takes the merged solid, the placement and the colour of
                            // the last loaded file.
                            Entity entity = new Entity(model, body, transform, colour);
                            entity.SetAttribute<int>(IdentifierAttributeKey, graitecSurfaceElement.ID);
                            entity.SetAttribute<int>(NumberAttributeKey, graitecSurfaceElement.Number);
                            entity.SetAttribute<string>(NameAttributeKey, graitecSurfaceElement.Name);
                            entity.SetAttribute<string>(RoleAttributeKey, graitecSurfaceElement.Role);
                            // The element's Mark is stored first. For plates and folded plates it
                            // is overwritten below by the single-part mark, while slabs and walls
                            // keep it.
                            entity.SetAttribute<string>(MarkAttributeKey, graitecSurfaceElement.Mark);
                            entity.SetAttribute<string>(MaterialAttributeKey, graitecSurfaceElement.Material.Name);
                            entity.SetAttribute<int>(MaterialDensityAttributeKey, (int)graitecSurfaceElement.Material.Density);
                            entity.SetAttribute<string>(MaterialTypeAttributeKey, MaterialTypeStrings[graitecSurfaceElement.Material.MaterialType]);
                            entity.SetAttribute<string>(PhaseAttributeKey, (string)graitecSurfaceElement.Phase);

                            GraitecModelExchange.GREXMainPart grexMainPart = null;
                            string assemblymark = String.Empty;
                            if (graitecSurfaceElement is GraitecModelExchange.IGREXGeometryInfo)
                            {
                                GraitecModelExchange.IGREXGeometryInfo geomInfo = (GraitecModelExchange.IGREXGeometryInfo)graitecSurfaceElement;
                                this.ApplyAttributes(entity, geomInfo.Length, geomInfo.Width, geomInfo.Height, geomInfo.PaintedArea, geomInfo.Volume,
                                    geomInfo.ExactWeight, new Vector3(geomInfo.GravityCenter.X, geomInfo.GravityCenter.Y, geomInfo.GravityCenter.Z));
                            }

                            // Folded plate is tested before plate, so an object matching both
                            // interfaces takes the folded-plate branch.
                            if (graitecSurfaceElement is GraitecModelExchange.IGREXFoldedPlate)
                            {
                                assemblymark = ((GraitecModelExchange.IGREXFoldedPlate)graitecSurfaceElement).Mark;
                                entity.SetAttribute<string>(MarkAttributeKey, ((GraitecModelExchange.IGREXFoldedPlate)graitecSurfaceElement).SinglePartMark);
                            }
                            else if (graitecSurfaceElement is GraitecModelExchange.IGREXPlate)
                            {
                                assemblymark = ((GraitecModelExchange.IGREXPlate)graitecSurfaceElement).Mark;
                                entity.SetAttribute<string>(MarkAttributeKey, ((GraitecModelExchange.IGREXPlate)graitecSurfaceElement).SinglePartMark);
                            }
                            else if (graitecSurfaceElement is GraitecModelExchange.IGREXSlab)
                            {
                                // Slabs and walls only supply an assembly mark. Their entity mark
                                // stays the Mark set above.
                                assemblymark = ((GraitecModelExchange.IGREXSlab)graitecSurfaceElement).Mark;
                            }
                            else if (graitecSurfaceElement is GraitecModelExchange.IGREXWall)
                            {
                                assemblymark = ((GraitecModelExchange.IGREXWall)graitecSurfaceElement).Mark;
                            }

                            // As for linear members, a positive IsMainPart counts as main part,
                            // and Weight is stored unscaled as a Mass.
                            if (graitecSurfaceElement is GraitecModelExchange.IGREXMember2)
                            {
                                GraitecModelExchange.IGREXMember2 member2 = (GraitecModelExchange.IGREXMember2)graitecSurfaceElement;
                                entity.SetAttribute<bool>(MainPartAttributeKey, member2.IsMainPart > 0);
                                entity.SetAttribute<string>(CoatingAttributeKey, member2.Coating);
                                entity.SetAttribute<Mass>(WeightAttributeKey, (Mass)member2.Weight);
                            }

                            if (graitecSurfaceElement is GraitecModelExchange.IGREXMember5)
                            {
                                GraitecModelExchange.IGREXMember5 member5 = (GraitecModelExchange.IGREXMember5)graitecSurfaceElement;
                                entity.SetAttribute<string>(FabricationStationAttributeKey, member5.FabricationStation);
                                entity.SetAttribute<string>(PONumberAttributeKey, member5.PONumber);
                                entity.SetAttribute<string>(RequisitionNumberAttributeKey, member5.RequisitionNumber);
                                entity.SetAttribute<string>(SupplierAttributeKey, member5.Supplier);

                                // Only steel surfaces reading a non-null MainPartEx join or create
                                // an assembly. The steps match the linear-member handler,
                                // including the mark taken from the creating element.
                                if (graitecSurfaceElement.Material.MaterialType == eMaterialType.MT_Steel)
                                {
                                    try
                                    {
                                        grexMainPart = member5.MainPartEx;
                                        if (grexMainPart != null)
                                        {
                                            if (mGraitecIdAssemblyMap.ContainsKey(grexMainPart.ID))
                                            {
                                                mGraitecIdAssemblyMap[grexMainPart.ID].AddEntity(entity);
                                            }
                                            else
                                            {
                                                Assembly assembly = new Assembly(model);
                                                assembly.SetAttribute<string>(MarkAttributeKey, assemblymark);
                                                assembly.SetAttribute<string>(ApprovalCommentAttributeKey, grexMainPart.ApprovalComment);
                                                assembly.SetAttribute<string>(ApprovalStatusAttributeKey,
                                                                              ApprovalStatusStrings.ContainsKey(grexMainPart.ApprovalStatus)
                                                                              ? ApprovalStatusStrings[grexMainPart.ApprovalStatus]
                                                                              : grexMainPart.ApprovalStatus.ToString());
                                                assembly.SetAttribute<string>(ApprovalStatusCodeAttributeKey, grexMainPart.ApprovalStatusCode);
                                                assembly.SetAttribute<string>(CarrierAttributeKey, grexMainPart.Carrier);
                                                DateTime date;
                                                if (DateTime.TryParse(grexMainPart.DeliveryDate, out date))
                                                {
                                                    assembly.SetAttribute<DateTime>(DeliveryDateAttributeKey, date);
                                                }
                                                assembly.SetAttribute<string>(GalvanizingConfidenceAttributeKey, grexMainPart.GalvanizingConfidence);
                                                assembly.SetAttribute<string>(GalvanizingConstructionClassAttributeKey,
                                                                              grexMainPart.GalvanizingConstructionClass);
                                                assembly.SetAttribute<string>(GalvanizingDetailClassAttributeKey,
                                                                              grexMainPart.GalvanizingDetailClass);
                                                assembly.SetAttribute<int>(IdentifierAttributeKey, grexMainPart.ID);
                                                assembly.SetAttribute<string>(LoadNumberAttributeKey, grexMainPart.LoadNumber);
                                                if (DateTime.TryParse(grexMainPart.ShippedDate, out date))
                                                {
                                                    assembly.SetAttribute<DateTime>(ShippedDateAttributeKey, date);
                                                }

                                                GraitecModelExchange.IGREXMember2 member2 =
                                                    graitecSurfaceElement as GraitecModelExchange.IGREXMember2;
                                                if (member2 != null)
                                                {
                                                    entity.SetAttribute<bool>(MainPartAttributeKey, member2.IsMainPart > 0);
                                                    if (member2.IsMainPart > 0 && graitecSurfaceElement != null)
                                                    {
                                                        assembly.SetAttribute<string>(RoleAttributeKey, graitecSurfaceElement.Role);
                                                        assembly.SetAttribute<string>(PhaseAttributeKey,
                                                                                      (string)graitecSurfaceElement.Phase);
                                                    }
                                                }

                                                assembly.AddEntity(entity);
                                                mGraitecIdAssemblyMap.Add(grexMainPart.ID, assembly);
                                            }
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        // A failure while grouping is written to the console, and
                                        // the entity is still added below without an assembly.
                                        Console.Write(e);
                                    }
                                }
                            }

                            model.AddEntity(entity);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Builds one rebar entity. It uses referenced .sat geometry when any loads, and otherwise
        /// sweeps a circle along the bar's definition points. No identifier attribute or assembly
        /// is set for rebar.
        /// </summary>
        private void ProcessGraitecRebarElement(StruWalkerModel model, GraitecModelExchange.IGREXRebar graitecRebarElement)
        {
            // Stays empty when the element is not a reference link. The bar then takes neither the
            // .sat path nor the sweep, because both sit inside the externalrefs check.
            string[] externalrefs = new string[0];
            if (graitecRebarElement != null)
            {
                if (graitecRebarElement is GraitecModelExchange.IGREXExternalReferenceLink)
                {
                    Color colour = Color.White;
                    BrepSolid solid = null;
                    if ((graitecRebarElement as GraitecModelExchange.IGREXExternalReferenceLink) != null)
                    {
                        (graitecRebarElement as GraitecModelExchange.IGREXExternalReferenceLink).GetLinkedExternalReferences(ref externalrefs);
                    }

                    var subPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrivoRix Ltd\\BIMReview\\Graitec\\");
                    Importers.ACISModelImporter importer = new Importers.ACISModelImporter();

                    Importers.GTCToGTCX g = new GTCToGTCX();

                    // A bar is built only when it lists at least one external reference, even if
                    // only the swept fallback is used.
                    if (externalrefs.Length > 0)
                    {
                        Body body;
                        Entity entity;
                        foreach (string mermberguid in externalrefs)
                        {
                            var folderPath = Path.Combine(subPath, mermberguid);

                            if (IsInsideFolder(subPath, folderPath) && Directory.Exists(folderPath))
                            {
                                var satFiles = Directory.GetFiles(folderPath + "/", "*.sat");

                                for (int i = 0; i < satFiles.Length; i++)
                                {
                                    var memberImporter = FindOrLoadModel(satFiles[i]);
                                    if (memberImporter != null)
                                    {
                                        if (solid == null)
                                        {
                                            solid = new BrepSolid();
                                        }

                                        var memberSolid = memberImporter.SolidModel.Clone();

                                        solid.MoveLumps(memberSolid);
                                        colour = memberImporter.ModelColour;
                                    }
                                }


                            }
                        }

                        // Loaded rebar geometry is placed with the identity matrix. Unlike the
                        // other parts, AmbassadorToCurrent is not read here.
                        if (solid != null)
                        {
                            body = new Body(model, solid);
                            entity = new Entity(model, body, Matrix4.Identity, colour);
                        }
                        else
                        {
                            // Fallback when no .sat file loaded: the bar is modelled as a circular
                            // profile swept along straight segments.
                            Face circle;
                            Construct.MakeCircleFace(Convert.ToDouble(graitecRebarElement.Diameter) / 2, out circle);
                            List<Coedge> coedgepaths = new List<Coedge>();

                            // One edge joins each pair of consecutive points, so four definition
                            // points give three edges.
                            for (int i = 0; i < graitecRebarElement.NbOfDefinitionPoints - 1; i++)
                            {
                                coedgepaths.Add(new Coedge(null, new Edge(ConvertGrexGeomToVertex(graitecRebarElement.DefinitionPoint[i]), ConvertGrexGeomToVertex(graitecRebarElement.DefinitionPoint[i + 1]))));
                            }

                            // A frame bar gets one more edge from the last point back to the
                            // first. With four points that makes four edges closing the loop.
                            if (graitecRebarElement.IsFrame == 1)
                            {
                                coedgepaths.Add(new Coedge(null, new Edge(ConvertGrexGeomToVertex(graitecRebarElement.DefinitionPoint[graitecRebarElement.NbOfDefinitionPoints - 1]), ConvertGrexGeomToVertex(graitecRebarElement.DefinitionPoint[0]))));
                            }
                            // The sweep writes its result into solid through the ref argument, and
                            // that solid becomes the body.
                            Sweep.SweepAlongPaths(circle, coedgepaths, ref solid);

                            body = new Body(model, solid);
                            // Swept bars get no colour argument, unlike bars built from .sat
                            // files.
                            entity = new Entity(model, body, Matrix4.Identity);
                        }

                        if (entity != null)
                        {
                            entity.SetAttribute<string>(MarkAttributeKey, graitecRebarElement.Mark);
                            entity.SetAttribute<string>(StandardAttributeKey, graitecRebarElement.Standard);
                            entity.SetAttribute<string>(RebarDiameterAttributeKey, graitecRebarElement.Diameter);
                            entity.SetAttribute<string>(SteelGradeAttributeKey, graitecRebarElement.SteelGrade);
                            entity.SetAttribute<string>(CategoryNameAttributeKey, graitecRebarElement.CategoryName);
                            entity.SetAttribute<double>(SteelLimitAttributeKey, graitecRebarElement.SteelLimit);
                            // Hook angles are stored only when the matching flag equals 1. Bars
                            // without hooks simply lack these attributes.
                            if (graitecRebarElement.HasHook1 == 1)
                            {
                                entity.SetAttribute<double>(RebarHook1AttributeKey, graitecRebarElement.HookAngle1);
                            }
                            if (graitecRebarElement.HasHook2 == 1)
                            {
                                entity.SetAttribute<double>(RebarHook2AttributeKey, graitecRebarElement.HookAngle2);
                            }
                            model.AddEntity(entity);
                        }
                    }

                }
            }
        }



        /// <summary>
        /// This importer builds whole documents through LoadDocument, so building a lone model is
        /// refused with NotSupportedException.
        /// </summary>
        protected override StruWalkerModel LoadModel()
        {
            throw new NotSupportedException();
        }

        #endregion

        public void AsynchronousReadGtcFile(string filename)
        {
            // LoadDocument reads mFileName, so it is assigned before the background worker starts.
            mFileName = filename;
            mBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Tells whether path lies strictly below baseFolder once both are resolved to full paths.
        /// The handlers use it to keep external reference folders inside the working folder.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // GetFullPath resolves relative segments such as "..", so a reference like "..\other"
            // resolves to a path outside the base and the test fails.
            string fullBase = Path.GetFullPath(baseFolder);
            // The base gets a trailing separator so that a sibling folder sharing its prefix does
            // not match. For example, base C:\data\Graitec must not accept C:\data\GraitecX.
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            // The length test rejects the base itself, and the comparison ignores case. Example:
            // base C:\w\ with path C:\w\abc gives true, while C:\w gives false.
            return fullPath.Length > fullBase.Length && fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes the files directly inside folderpath, leaving subfolders alone. A file that
        /// cannot be deleted is skipped silently, and the loop goes on with the rest.
        /// </summary>
        private void ClearFolder(string folderpath)
        {
            var filenames = Directory.GetFiles(folderpath);

            for (int i = 0; i < filenames.Length; i++)
            {
                try
                {
                    File.Delete(filenames[i]);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Caches the solid of one bolt per bolt set in boltslist; it creates no entity. Once a set
        /// has an entry, later bolts of that set return at once, so the first-pass call fills the
        /// cache and the second-pass call for the same bolt does nothing.
        /// </summary>
        private void ProcessGraitecBolt(StruWalkerModel model, GraitecModelExchange.IGREXBolt graitecbolt, string package)
        {
            if (graitecbolt != null)
            {
                if (graitecbolt is GraitecModelExchange.IGREXExternalReferenceLink)
                {
                    // The BoltSet string is the cache key, so bolts that share a set share one
                    // template solid, whatever their own geometry.
                    if (boltslist.ContainsKey(graitecbolt.BoltSet))
                    {
                        return;
                    }
                    Matrix4 transform = Matrix4.Identity;
                    string[] externalrefs = new string[0];
                    if (graitecbolt != null)
                    {
                        GraitecModelExchange.IGREXBolt tmpGrexBolt = graitecbolt;
                        if (graitecbolt is GraitecModelExchange.IGREXExternalReferenceLink)
                        {
                            ((GraitecModelExchange.IGREXExternalReferenceLink)tmpGrexBolt).GetLinkedExternalReferences(ref externalrefs);
                        }

                        // The bolt's own coordinate system, with translation scaled by 1000 as for
                        // parts. It is kept in BoltDetails, while patterns place their copies with
                        // their own coordinate system.
                        transform = CreateTransformMatrix(tmpGrexBolt.CoordinateSystem);
                        transform.Translation = Matrix4.ScaleMatrix(1000) * transform.Translation;
                    }


                    var subPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrivoRix Ltd\\BIMReview\\Graitec\\");
                    if (externalrefs.Length > 0)
                    {
                        BrepSolid solid = null;
                        foreach (string mermberguid in externalrefs)
                        {
                            var folderPath = Path.Combine(subPath, mermberguid);

                            if (IsInsideFolder(subPath, folderPath) && Directory.Exists(folderPath))
                            {
                                var satFiles = Directory.GetFiles(folderPath + "/", "*.sat");

                                // Files from every referenced folder merge into the same solid.
                                for (int i = 0; i < satFiles.Length; i++)
                                {
                                    var memberImporter = FindOrLoadModel(satFiles[i]);
                                    if (memberImporter != null)
                                    {
                                        if (solid == null)
                                        {
                                            solid = new BrepSolid();
                                        }

                                        var memberSolid = memberImporter.SolidModel.Clone();

                                        solid.MoveLumps(memberSolid);
                                        if (solid != null)
                                        {
                                            // The entry is rewritten after each loaded file with
                                            // the same growing solid, so the final entry holds all
                                            // merged lumps and the colour of the last file.
                                            boltslist[graitecbolt.BoltSet] = new BoltDetails(transform, solid, memberImporter.ModelColour);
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
        /// Builds one entity for a whole bolt pattern. The template solid of its bolt set is copied
        /// once per grid position, each copy is shifted in the pattern plane, and all copies are
        /// merged. The pattern entity is centred on the pattern's coordinate system and may join
        /// the assembly of a connected part.
        /// </summary>
        private void ProcessGraitecBoltPattern(StruWalkerModel model, GraitecModelExchange.IGREXBoltPattern graitecbolt, string package)
        {
            Matrix4 entityMatrix = Matrix4.Identity;

            if (graitecbolt != null)
            {
                int id = graitecbolt.ID;
                BrepSolid modelsolid = new BrepSolid();
                // The pattern's own coordinate system places the entity, with its translation
                // scaled by 1000 like the other placements.
                entityMatrix = CreateTransformMatrix(graitecbolt.CoordinateSystem);
                entityMatrix.Translation = Matrix4.ScaleMatrix(1000) * entityMatrix.Translation;

                // The offset from the centre to the first bolt is half the total span. Example:
                // DistanceOnX 0.08 with 3 bolts gives startx = -(0.08 × 2) / 2 = -0.08. A single
                // bolt gives 0.
                double startx = -(((double)graitecbolt.DistanceOnX * ((double)graitecbolt.NumberOnX - 1)) / 2); ;
                double starty = -(((double)graitecbolt.DistanceOnY * ((double)graitecbolt.NumberOnY - 1)) / 2); ;
                // Applied once through the entity transform, this shift centres the grid. With the
                // example above, the bolt offsets 0, 80 and 160 end up at -80, 0 and 80.
                Matrix4 startpositionoffset = Matrix4.TranslationMatrix(new Vector3(startx, starty, 0) * 1000);


                // A pattern is built only when a bolt solid for its BoltSet is in boltslist. Bolts
                // are read in the first pass over the objects, so only a set without any bolt
                // geometry is skipped.
                if (boltslist.ContainsKey(graitecbolt.BoltSet))
                {
                    // NumberOnX by NumberOnY copies are made. A count of zero on either axis
                    // leaves the merged solid empty, and an entity is still created.
                    for (int i = 0; i < graitecbolt.NumberOnX; i++)
                    {
                        for (int j = 0; j < graitecbolt.NumberOnY; j++)
                        {
                            // Each position clones the cached template, so the template in
                            // boltslist keeps its lumps for other patterns.
                            var modelclone = boltslist[graitecbolt.BoltSet].Model.Clone();
                            var xoffset = (double)graitecbolt.DistanceOnX * i;
                            var yoffset = (double)graitecbolt.DistanceOnY * j;
                            // Example: i = 2 with DistanceOnX 0.08 gives an x offset of 160.
                            var offset = Matrix4.TranslationMatrix(new Vector3(xoffset, yoffset, 0) * 1000);

                            // The offset is applied to the copy's own geometry. The shared
                            // centring and placement come from the entity transform.
                            modelclone.Transform(offset);

                            modelsolid.MoveLumps(modelclone);


                        }
                    }

                    Body entitybody = new Body(model, modelsolid);

                    // Placement is the pattern coordinate system followed by the centring shift.
                    // The colour is that of the cached bolt template.
                    Entity entity = new Entity(model, entitybody, entityMatrix * startpositionoffset, boltslist[graitecbolt.BoltSet].ModelColour);

                    //set properties before adding to the model so that the properties display when the entity is highlighted.
                    entity.SetAttribute<int>(IdentifierAttributeKey, id);
                    entity.SetAttribute<string>(MaterialAttributeKey, graitecbolt.Material);
                    // Length and diameter are scaled by 1000 like the other lengths, so they take
                    // part in the assembly length maximum in the same units.
                    entity.SetAttribute<Length>(LengthAttributeKey, (Length)(graitecbolt.Length * 1000));
                    entity.SetAttribute<Length>(DiameterAttributeKey, (Length)(graitecbolt.Diameter * 1000));
                    entity.SetAttribute<string>(BoltTypeAttributeKey, graitecbolt.Type.ToString());
                    entity.SetAttribute<string>(BoltSetAttributeKey, graitecbolt.BoltSet);
                    entity.SetAttribute<string>(AssemblyLocationAttributeKey, graitecbolt.PlaceOfAssembly.ToString());

                    entity.SetAttribute<int>(NumberInXAttributeKey, graitecbolt.NumberOnX);
                    entity.SetAttribute<int>(NumberInYAttributeKey, graitecbolt.NumberOnY);
                    entity.SetAttribute<int>(BoltQuantityAttributeKey, graitecbolt.NumberOnX * graitecbolt.NumberOnY);

                    // The pattern joins the assembly of the first connected object that has one,
                    // and no other. If no connected object has an assembly, it is added to the
                    // model only. Null connected objects are skipped.
                    for (int i = 0; i < graitecbolt.NbOfConnectedObjects; i++)
                    {
                        // The connected-object lookup is done again inside the test and the body,
                        // so each read uses the same index i.
                        if (graitecbolt.get_ConnectedObject(i) != null && mGraitecIdAssemblyMap.ContainsKey(graitecbolt.get_ConnectedObject(i).ID))
                        {
                            mGraitecIdAssemblyMap[graitecbolt.get_ConnectedObject(i).ID].AddEntity(entity);
                            break;
                        }
                    }
                    // The pattern is added to the model whether or not an assembly took it.
                    model.AddEntity(entity);

                }
            }
        }

        /// <summary>
        /// Creates a marker entity at a weld point. The shared diamond solid is used for every
        /// weld, and the entity transform places it. Like bolt patterns, the marker joins the
        /// assembly of the first connected object that has one.
        /// </summary>
        private void ProcessGraitecWeld(StruWalkerModel model, GraitecModelExchange.IGREXWeld graitecweld, string package)
        {
            if (graitecweld != null)
            {
                BrepSolid weldSolid = null;

                // The same solid instance is passed to every weld body, so its geometry is never
                // changed here.
                weldSolid = DiamondWeldModel;

                // The weld point becomes a translation, combined with a scale of 1000 that also
                // applies to the diamond, whose vertices lie 0.05 from its centre.
                Matrix4 localization = Matrix4.ScaleMatrix(1000) * Matrix4.TranslationMatrix(ConvertGrexGeomToVector3(graitecweld.Point));
                for (int i = 0; i < graitecweld.NbOfPoints; i++)
                {
                    var point = graitecweld.get_ContourPoint(i);
                }

                Body body = new Body(model, weldSolid);
                Entity entity = new Entity(model, body, localization, Color.Yellow);
                // Faces and edges are hidden for weld markers. The entity still carries its
                // attributes and is added to the model.
                entity.ShowFaces = false;
                entity.ShowEdges = false;
                // Weld thickness is scaled by 1000 like the other lengths. The name is fixed as
                // "Weld Point" for every weld.
                entity.SetAttribute<int>(IdentifierAttributeKey, graitecweld.ID);
                entity.SetAttribute<Length>(ThicknessAttributeKey, (Length)(graitecweld.Thickness * 1000));
                entity.SetAttribute<string>(AssemblyLocationAttributeKey, graitecweld.PlaceOfAssembly.ToString());
                entity.SetAttribute<string>(WeldTypeAttributeKey, graitecweld.WeldType.ToString());
                entity.SetAttribute<string>(WeldShapeAttributeKey, graitecweld.FaceType.ToString());
                entity.SetAttribute<string>(NameAttributeKey, "Weld Point");

                // Only the first connected object found in mGraitecIdAssemblyMap receives the
                // weld. Null objects and objects without an assembly are passed over.
                for (int i = 0; i < graitecweld.NbOfConnectedObjects; i++)
                {
                    if (graitecweld.get_ConnectedObject(i) != null && mGraitecIdAssemblyMap.ContainsKey(graitecweld.get_ConnectedObject(i).ID))
                    {
                        mGraitecIdAssemblyMap[graitecweld.get_ConnectedObject(i).ID].AddEntity(entity);
                        break;
                    }
                }
                model.AddEntity(entity);
            }
        }

        private BrepSolid CreateTriangleBREP(float length)
        {
            var halflength = length / 2;

            List<Vertex> positions = new List<Vertex>
                                         {
                                             new Vertex(new Vector3(0, -0.05f, -halflength)),
                                             new Vertex(new Vector3(-0.05f, 0.05f, -halflength)),
                                             new Vertex(new Vector3(0.05f, 0.05f, -halflength)),
                                             new Vertex(new Vector3(0, -0.05f, halflength)),
                                             new Vertex(new Vector3(0.05f, 0.05f, halflength)),
                                             new Vertex(new Vector3(-0.05f, 0.05f, halflength))
                                         };
            Shell shell;

            List<Face> faces = new List<Face>();
            faces.Add(CreateFace(new Vertex[] { positions[0], positions[1], positions[2] }));
            faces.Add(CreateFace(new Vertex[] { positions[3], positions[4], positions[5] }));
            faces.Add(CreateFace(new Vertex[] { positions[0], positions[3], positions[5], positions[1] }));
            faces.Add(CreateFace(new Vertex[] { positions[1], positions[5], positions[4], positions[2] }));
            faces.Add(CreateFace(new Vertex[] { positions[0], positions[2], positions[4], positions[3] }));

            shell = new Shell(faces.ToArray());

            BrepSolid newSolid = new BrepSolid(new Lump(new Shell[] { shell }));
            return newSolid;
        }

        /// <summary>
        /// Builds the weld marker: an eight-faced diamond with a square of four vertices at z = 0
        /// and two apexes at z = ±0.05.
        /// </summary>
        private BrepSolid CreateDiamondBrep()
        {
            // Index 0 is the lower apex, indices 1 to 4 go round the square, and index 5 is the
            // upper apex. The face lists below depend on this order.
            List<Vertex> positions = new List<Vertex>
                                         {
                                             new Vertex(new Vector3(0, 0, -.05f)),
                                             new Vertex(new Vector3(-0.05f, 0.05f, 0)),
                                             new Vertex(new Vector3(0.05f, 0.05f, 0)),
                                             new Vertex(new Vector3(0.05f, -0.05f, 0)),
                                             new Vertex(new Vector3(-0.05f, -0.05f, 0)),
                                             new Vertex(new Vector3(0, 0, .05f))
                                         };
            Shell shell;

            List<Face> faces = new List<Face>();
            // The first four faces fan from the lower apex round the square. The last four fan
            // from the upper apex in the opposite order, so the two halves wind in opposite
            // directions.
            faces.Add(CreateFace(new Vertex[] { positions[0], positions[1], positions[2] }));
            faces.Add(CreateFace(new Vertex[] { positions[0], positions[2], positions[3] }));
            faces.Add(CreateFace(new Vertex[] { positions[0], positions[3], positions[4] }));
            faces.Add(CreateFace(new Vertex[] { positions[0], positions[4], positions[1] }));
            faces.Add(CreateFace(new Vertex[] { positions[5], positions[2], positions[1] }));
            faces.Add(CreateFace(new Vertex[] { positions[5], positions[3], positions[2] }));
            faces.Add(CreateFace(new Vertex[] { positions[5], positions[4], positions[3] }));
            faces.Add(CreateFace(new Vertex[] { positions[5], positions[1], positions[4] }));

            shell = new Shell(faces.ToArray());

            BrepSolid newSolid = new BrepSolid(new Lump(new Shell[] { shell }));
            return newSolid;
        }

        /// <summary>
        /// Turns a closed polygon of vertices into a planar face. Each side becomes an edge from
        /// one vertex to the next, wrapping back to the first.
        /// </summary>
        private Face CreateFace(Vertex[] positions)
        {
            //Loop to create coedges from positions
            List<Coedge> coedgePaths = new List<Coedge>();
            int i2 = 0;
            List<Vector3> positionVectors = new List<Vector3>();
            for (int i = 0; i < positions.Length; i++)
            {
                // i2 runs one ahead of i and wraps to 0 at the end. For three vertices this gives
                // edges 0→1, 1→2 and 2→0.
                i2++;
                if (i2 > positions.Length - 1)
                {
                    i2 = 0;
                }
                coedgePaths.Add(new Coedge(null, new Edge(positions[i], positions[i2])));
                // Each edge gets a forward coedge and a reversed coedge on the same Edge, so a
                // triangle's loop holds six coedges.
                coedgePaths.Add(new Coedge(null, coedgePaths[coedgePaths.Count - 1].Edge, Coedge.Direction.Reversed));
                positionVectors.Add(positions[i].Position);
            }

            // The plane normal comes from Functions.CalculateNormal over the vertex positions in
            // their given order.
            Plane pl = new Plane(new Vector3(0, 0, 0), Functions.CalculateNormal(positionVectors));
            Loop lp = new Loop(coedgePaths.ToArray());
            return new Face(pl, new Loop[] { lp });
        }

        /// <summary>
        /// Imports the geometry of a weld preparation. Only its first external reference is used:
        /// that folder is cleared, the matching part is extracted again from the package, and one
        /// entity is made per valid .sat file, placed with the identity matrix.
        /// </summary>
        private void ProcessGraitecWeldPreperation(StruWalkerModel model, GraitecModelExchange.IGREXWeldPreparation graitecPrep, string package)
        {
            if (graitecPrep != null)
            {
                string[] externalrefs = new string[0];
                // Non-link preparations keep an empty reference list and produce nothing.
                if (graitecPrep is GraitecModelExchange.IGREXExternalReferenceLink)
                {
                    (graitecPrep as GraitecModelExchange.IGREXExternalReferenceLink).GetLinkedExternalReferences(ref externalrefs);
                }

                var subPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BrivoRix Ltd\\BIMReview\\Graitec\\");

                // The folder is formed by plain concatenation with subPath, which ends in a
                // separator, and it must resolve below it.
                if (externalrefs.Length > 0 && IsInsideFolder(subPath, subPath + externalrefs[0]))
                {
                    ACISModelImporter importer = new ACISModelImporter();
                    Importers.GTCToGTCX g = new GTCToGTCX();
                    //clear subpath
                    if (System.IO.Directory.Exists(subPath + externalrefs[0]))
                    {
                        // Old files in the folder are deleted before ExtractPackage writes that
                        // reference's contents into it.
                        ClearFolder(subPath + externalrefs[0]);
                    }
                    //extract individual weld package
                    g.ExtractPackage(package, externalrefs[0], subPath + externalrefs[0]);
                    // Unlike the part handlers, the files are listed straight after extraction and
                    // loaded without the FindOrLoadModel cache.
                    var satFiles = Directory.GetFiles(subPath + externalrefs[0], "*.sat");

                    for (int i = 0; i < satFiles.Length; i++)
                    {
                        // One importer is reused for every file. Each LoadFile replaces what it
                        // held, and its SolidModel is handed to the body without cloning.
                        importer.LoadFile(satFiles[i]);
                        if (importer.IsValidModel)
                        {
                            BrepSolid satsolid = importer.SolidModel;
                            Matrix4 localization = Matrix4.Identity;

                            Body b1 = new Body(model, satsolid);
                            // The entity has no colour argument, and its width, height and radius
                            // are scaled by 1000 like the other lengths.
                            Entity e1 = new Entity(model, b1, localization);
                            e1.SetAttribute<int>(IdentifierAttributeKey, graitecPrep.ID);
                            e1.SetAttribute<Length>(WidthAttributeKey, (Length)(graitecPrep.Width * 1000));
                            e1.SetAttribute<Length>(HeightAttributeKey, (Length)(graitecPrep.Height * 1000));
                            e1.SetAttribute<Length>(RadiusAttributeKey, (Length)(graitecPrep.Radius * 1000));
                            e1.SetAttribute<string>(WeldTypeAttributeKey, graitecPrep.Type.ToString());
                            model.AddEntity(e1);

                        }


                    }
                }
            }
        }

        /// <summary>
        /// Adds the X grid lines of an exchange grid to the model's grid under the level name
        /// "Graitec Grid".
        /// </summary>
        private void ProcessGraitecGrid(StruWalkerModel model, GraitecModelExchange.IGREXGrid grid)
        {

            // The level is added only once, so several grid objects all put their lines on the
            // same level.
            if (!model.Grid.GridLevels.ContainsKey("Graitec Grid"))
            {
                model.Grid.GridLevels.Add("Graitec Grid", 0);
            }

            // Only the GridLineX lines are read, and their ends are scaled by 1000 like the other
            // positions.
            for (int i = 0; i < grid.NbOfXGridLines; i++)
            {
                Vector3 start = ConvertGrexGeomToVector3(grid.GridLineX[i].Start) * 1000;
                Vector3 end = ConvertGrexGeomToVector3(grid.GridLineX[i].End) * 1000;

                model.Grid.AddGridLine("Graitec Grid", start, end);


            }
        }

        /// <summary>
        /// These helpers copy X, Y and Z as read. Any unit scaling is left to the callers.
        /// </summary>
        private Vector3 ConvertGrexGeomToVector3(GREXGeometryPoint point)
        {
            return new Vector3(point.X, point.Y, point.Z);
        }

        private Vector3 ConvertGrexGeomToVector3(GREXGeometryVector vec)
        {
            return new Vector3(vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// Used by the rebar sweep to turn each definition point into an edge end.
        /// </summary>
        private Vertex ConvertGrexGeomToVertex(GREXGeometryPoint point)
        {
            return new Vertex(ConvertGrexGeomToVector3(point));
        }

    }
}
