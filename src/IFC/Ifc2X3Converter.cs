/*
 * Converts a parsed IFC 2x3 entity list into the viewer model. Entities are sorted by kind, and
 * colours from styled items are collected first. Spatial structure elements and building elements
 * then become solid bodies placed by their object placements. Finally, assemblies, void and fill
 * links, property sets, quantities and materials are attached as attributes. Geometry flows from
 * ChooseRepresentation through ConvertRepresentation and ConvertRepresentationItem into per-type
 * converters, each returning a BrepSolid plus an optional Matrix4 for the caller to apply. Unit
 * factors read from the project scale every length, area, volume, angle and mass, so
 * SetProjectProperties must run before any geometry or quantity is converted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls.Profiles;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Utility;
using StruMIS.BIMReview.Interop.IFC;
using StruMIS.BIMReview.Interop.IFC.IFC2X3;
using Assembly = TALLENEX.Shared.ModelObjects.Assembly;
using CoordinateSystem = TALLENEX.Shared.Geometry.CoordinateSystem;
using Vertex = TALLENEX.Shared.Geometry.SolidModel.Vertex;
using Transform = TALLENEX.Shared.Geometry.SolidModel.Transform;

namespace TALLENEX.Applications.StruWalker.Controls.IFC
{
    public partial class Ifc2X3Converter : IfcConverter
    {
        /// <summary>
        /// Colour picked up from a styled representation item while one element is converted.
        /// ConvertIfcList clears it before each element, and ConvertElement falls back to a
        /// type-based colour when it is still null at the end.
        /// </summary>
        private Color? mCurrentColor;

        /// <summary>
        /// Building elements that produced an Entity, keyed by their IFC object. It is filled only
        /// in the element loop of ConvertIfcList and read afterwards to link assembly children, to
        /// attach VoidElements and FillElements, and to attach relationship attributes. All of
        /// those steps therefore have to run after that loop.
        /// </summary>
        private Dictionary<IfcElement, Entity> mElementMap = new Dictionary<IfcElement, Entity>();

        /// <summary>
        /// Assemblies created for IfcElementAssembly entities and for aggregating elements without
        /// geometry. It is consulted when aggregates are resolved and serves as the fallback target
        /// in AssignAttributeCollection when an element has no entity.
        /// </summary>
        private Dictionary<IfcElement, Assembly> mAssemblyMap = new Dictionary<IfcElement, Assembly>();

        /// <summary>
        /// Colour per representation item, built from IfcStyledItem before any element is
        /// converted. For an item with several styles, the first non-black shading colour found is
        /// the one kept.
        /// </summary>
        private Dictionary<IfcRepresentationItem, Color> mRepItemColorMap = new Dictionary<IfcRepresentationItem, Color>();

        /// <summary>
        /// Constructor
        /// </summary>
        public Ifc2X3Converter(StruWalkerModel model, bool excludeBolts, bool excludeWelds)
            : base(model, excludeBolts, excludeWelds)
        {
        }

        /// <summary>
        /// REsponds to progress events
        /// </summary>
        public override event ProgressChangedEventHandler ProgressEvent ;

        /// <summary>
        /// Converts a list of IFC entities
        /// </summary>
        public override void ConvertIfcList(List<StepEntity> entityList, ref int elementCount)
        {
            // Registers the fixed attribute names that ConvertElement and the assembly code set by
            // name. They are defined before any entity exists so every later SetAttribute call
            // finds its definition.
            mModel.AddAttributeDefinition("EntityNumber", typeof(int));
            mModel.AddAttributeDefinition("RepresentationType", typeof(string));
            mModel.AddAttributeDefinition("GlobalId", typeof(string));
            mModel.AddAttributeDefinition("Name", typeof(string));
            mModel.AddAttributeDefinition("Description", typeof(string));
            mModel.AddAttributeDefinition("ProfileDefName", typeof(string));
            mModel.AddAttributeDefinition("ElementType", typeof(string));
            mModel.AddAttributeDefinition("ObjectType", typeof(string));
            mModel.AddAttributeDefinition("Tag", typeof(string));

            // Buckets filled by the type switch below; the later passes each read only the bucket
            // they need, and entities of no interest end up in unNeededEntityList.
            List<StepEntity> unNeededEntityList = new List<StepEntity>();
            List<IfcProject> projectList = new List<IfcProject>();
            List<IfcElementAssembly> elementAssemblyList = new List<IfcElementAssembly>();
            List<IfcRelAggregates> aggregatesList = new List<IfcRelAggregates>();
            List<IfcElement> elementList = new List<IfcElement>();
            List<IfcSpatialStructureElement> spatialStructureElement = new List<IfcSpatialStructureElement>();
            List<IfcRelationship> spatialRelationshipList = new List<IfcRelationship>();
            List<IfcRelVoidsElement> voidRelList = new List<IfcRelVoidsElement>();
            List<IfcRelFillsElement> fillRelList = new List<IfcRelFillsElement>();
            List<IfcStyledItem> styleItemList = new List<IfcStyledItem>();

            // One pass sorts the flat STEP list by IFC type. The check for IfcElementAssembly sits
            // inside the IfcElement branch because an assembly is itself an element, so assemblies
            // never reach elementList. Property sets are dropped here because they are reached
            // through IfcRelDefinesByProperties instead.
            foreach (StepEntity entity in entityList)
            {
                if (entity is IfcElement)
                {
                    if (entity is IfcElementAssembly)
                        elementAssemblyList.Add(entity as IfcElementAssembly);
                    else
                        elementList.Add(entity as IfcElement);
                }
                else if (entity is IfcRelAggregates)
                    aggregatesList.Add(entity as IfcRelAggregates);
                else if (entity is IfcSpatialStructureElement)
                    spatialStructureElement.Add(entity as IfcSpatialStructureElement);
                else if ((entity is IfcRelDefinesByProperties) ||
                         (entity is IfcRelAssociatesMaterial) ||
                         (entity is IfcRelDefinesByType))
                    spatialRelationshipList.Add(entity as IfcRelationship);
                else if (entity is IfcProject)
                    projectList.Add(entity as IfcProject);
                else if (entity is IfcRelVoidsElement)
                    voidRelList.Add(entity as IfcRelVoidsElement);
                else if (entity is IfcRelFillsElement)
                    fillRelList.Add(entity as IfcRelFillsElement);
                else if (entity is IfcPropertySet)
                    continue;
                else if (entity is IfcStyledItem)
                    styleItemList.Add(entity as IfcStyledItem);
                else
                    unNeededEntityList.Add(entity);
            }
            
            // Only the first IfcProject is used. Its GlobalId becomes the model identifier and its
            // unit assignment sets the conversion factors, which has to happen here, before any
            // geometry or quantity is converted. Without a project the factors keep the values
            // they already had.
            if (projectList.Count >= 1)
            {
                // The identifier is the GUID that ToGuid derives from the project GlobalId, in its
                // string form.
                mModel.Identifier = ToGuid(projectList[0].GlobalId.Value).ToString();
                SetProjectProperties(projectList[0]);
            }
            int prevPercentage = 0;
            // Listeners get a zero report before the colour pass and the conversion loops start.
            ReportProgress(0);
            
            // first, every IfcStyledItem generating rgb color, because we need the color collection before convert element
            foreach (IfcStyledItem styleItem in styleItemList)
            {
                // Styled items with no target item or no style list are skipped. The nested loops
                // go from assignment to style select to surface style to surface style element,
                // and only IfcSurfaceStyleShading contributes a colour.
                if (styleItem.Item != null && styleItem.Styles != null)
                {
                    foreach (IfcPresentationStyleAssignment presentationStyleAssignment in styleItem.Styles)
                    {
                        // A style given without an assignment reads as null and is passed over.
                        if (presentationStyleAssignment == null)
                            continue;
                        foreach (IfcPresentationStyleSelect presentationStyleSelect in
                                 presentationStyleAssignment.Styles)
                        {
                            if (presentationStyleSelect is IfcSurfaceStyle)
                            {
                                foreach (IfcSurfaceStyleElementSelect ifcSurfaceStyleElementSelect in
                                         (presentationStyleSelect as IfcSurfaceStyle).Styles)
                                {
                                    if (ifcSurfaceStyleElementSelect is IfcSurfaceStyleShading)
                                    {
                                        IfcColourRgb ifcColorRgb =
                                            (ifcSurfaceStyleElementSelect as IfcSurfaceStyleShading).SurfaceColour;

                                        // Channels are reals from 0 to 1, scaled to 0..255 and
                                        // rounded by Convert.ToInt32, which rounds halves to the
                                        // even integer. For example, 0.5 gives 127.5 and becomes
                                        // 128, and 0.2 gives exactly 51.
                                        int red = Convert.ToInt32(ifcColorRgb.Red.Value.Value * 255);
                                        int green = Convert.ToInt32(ifcColorRgb.Green.Value.Value * 255);
                                        int blue = Convert.ToInt32(ifcColorRgb.Blue.Value.Value * 255);

                                        // Pure black (all three channels 0) is not recorded, so an
                                        // item styled black falls back to the type colour later.
                                        // When several styles colour the same item, only the first
                                        // non-black one is added.
                                        if ((red > 0) || (green > 0) || (blue > 0))
                                        {
                                            if (!mRepItemColorMap.ContainsKey(styleItem.Item))
                                                mRepItemColorMap.Add(styleItem.Item, Color.FromArgb(red, green, blue));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            prevPercentage = 0;
            // Spatial structure elements and plain elements share one 0 to 100 scale. For example,
            // 3 spatial elements plus 197 elements give 0.5 per element, so a report goes out
            // every second element. When both lists are empty the division yields float infinity,
            // but neither loop runs.
            float progressPerElement = 100.0f / (spatialStructureElement.Count + elementList.Count);
            float progressPercent = 0.0f;
            
            // Spatial structure elements go first; they never enter mElementMap, so no assembly,
            // void or fill link can point at them.
            foreach (IfcSpatialStructureElement element in spatialStructureElement)
            {
                try
                {
                    // Per-element state is cleared so the representation type text, profile name
                    // and colour of the previous element do not leak into this one.
                    mRepresentationType = string.Empty;
                    mProfileDefName = null;
                    mCurrentColor = null;

                    Entity entity = ConvertElement(element);
                    if (entity != null)
                    {
                        mModel.AddEntity(entity);
                        // The element's own reflected properties are converted right after the
                        // entity is added. AssignAttributeCollection then passes them only to
                        // objects it can find in mElementMap or mAssemblyMap.
                        AttributeCollection atts = ConvertElementProperties(element);
                        AssignAttributeCollection(atts, element);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one element is logged with its type and GlobalId and the loop
                    // carries on, so one bad product does not abort the import. The progress step
                    // below still counts the failed element.
                    string message =
                        string.Format("Cannot convert {0} GlobalId=\"{1}\" with: {2}", element.GetType().Name, element.GlobalId.Value, ex.Message);
                    mMessages.Add(message);
                }
                
                progressPercent += progressPerElement;
                // Progress is raised only when the integer percentage changes, so listeners get at
                // most one event per whole percent however many elements there are.
                if ((int)progressPercent != prevPercentage)
                {
                    prevPercentage = (int)progressPercent;
                    ReportProgress(prevPercentage);
                }
            }

            foreach (IfcElement element in elementList)
            {
                try
                {
                    mRepresentationType = string.Empty;
                    mProfileDefName = null;
                    mCurrentColor = null;

                    // An element counts as aggregated when some IfcRelAggregates names it as the
                    // relating object, compared by GlobalId text. The scan is linear per element,
                    // so the cost grows with elements times aggregates. ConvertElement uses the
                    // flag to turn an aggregating element without geometry into an Assembly.
                    bool aggregatedElement = false;
                    foreach (IfcRelAggregates relAgg in aggregatesList)
                    {
                        if (relAgg.RelatingObject.GlobalId.Value == element.GlobalId.Value)
                        {
                            aggregatedElement = true;
                            break;
                        }
                    }

                    // Returns null for excluded fasteners and for aggregating elements that became
                    // assemblies; both cases add no entity.
                    Entity entity = ConvertElement(element, aggregatedElement);
                    if (entity != null)
                    {
                        // The map entry is added before AssignAttributeCollection, which finds the
                        // entity through mElementMap. Reversing the order would lose the element's
                        // own properties.
                        mElementMap.Add(element, entity);
                        mModel.AddEntity(entity);
                        AttributeCollection atts = ConvertElementProperties(element);
                        AssignAttributeCollection(atts, element);
                    }
                }
                catch (Exception ex)
                {
                    string message =
                        string.Format("Cannot convert {0} GlobalId=\"{1}\" with: {2}", element.GetType().Name, element.GlobalId.Value, ex.Message);
                    mMessages.Add(message);
                }

                // The element loop continues on the same percentage as the spatial loop, so the
                // final report reaches about 100 after both loops.
                progressPercent += progressPerElement;
                if ((int)progressPercent != prevPercentage)
                {
                    prevPercentage = (int)progressPercent;
                    ReportProgress(prevPercentage);
                }
            }

            // Each IfcElementAssembly becomes an Assembly container with no geometry. This runs
            // after the element loop and before the aggregate loop, so both the child entities and
            // the parent assemblies exist when the links are made.
            foreach (IfcElementAssembly elementAssembly in elementAssemblyList)
            {                
                Assembly assembly = new Assembly(mModel);
                mModel.AddAssembly(assembly);
                // The mapping lets the aggregate pass and AssignAttributeCollection find this
                // assembly from its IFC object.
                mAssemblyMap.Add(elementAssembly, assembly);

                assembly.SetAttribute<string>("GlobalId", elementAssembly.GlobalId.Value);
                // The instance id uses the same GlobalId-to-GUID conversion as entities and the
                // project.
                assembly.InstanceID = ToGuid(elementAssembly.GlobalId.Value).ToString();

                // Optional IFC labels are copied only when present, so an absent Name or
                // Description leaves the attribute unset rather than empty.
                if (elementAssembly.Name.HasValue)
                    assembly.SetAttribute<string>("Name", elementAssembly.Name.Value.Value);
                if (elementAssembly.Description.HasValue)
                    assembly.SetAttribute<string>("Description", elementAssembly.Description.Value.Value);
            }

            // Each aggregation whose relating object has an Assembly gets its related objects'
            // entities added. A relating object that is not an IfcElement is swapped for a fresh
            // placeholder that neither map holds, so that relationship is passed over without a
            // message.
            foreach (IfcRelAggregates relAgg in aggregatesList)
            {
                IfcElement relatingElement = relAgg.RelatingObject as IfcElement ??
                                             new IfcElement {Tag = null};

                Assembly assembly;
                if (mAssemblyMap.TryGetValue(relatingElement, out assembly))
                {
                    foreach (IfcObjectDefinition relObjDef in relAgg.RelatedObjects)
                    {
                        // A related object that is not an element also becomes a placeholder. That
                        // placeholder, and any element with no entity (excluded, failed, or itself
                        // an assembly), falls into the message branch below.
                        IfcElement element = relObjDef as IfcElement ??
                                             new IfcElement {Tag = null};

                        Entity childEntity;
                        if (mElementMap.TryGetValue(element, out childEntity))
                            assembly.AddEntity(childEntity);
                        else
                            mMessages.Add("IfcRelAggregates expected to contain elements");
                    }
                }
            }

            // Builds a host list per opening. Each IfcRelVoidsElement appends its host element's
            // GlobalId to the opening's comma-joined string. For example, an opening voiding walls
            // with ids A and B ends up with "A,B", in relationship order.
            Dictionary<IfcFeatureElementSubtraction, string> voidedElementRelDictionary =
                new Dictionary<IfcFeatureElementSubtraction, string>();
            foreach (IfcRelVoidsElement voidRel in voidRelList)
            {
                string stringBuilder = null;

                // The first relation for an opening creates its entry; later ones append a comma
                // and the next id.
                if (voidedElementRelDictionary.TryGetValue(voidRel.RelatedOpeningElement, out stringBuilder))
                {
                    stringBuilder += ",";
                    stringBuilder += voidRel.RelatingBuildingElement.GlobalId.Value;
                    voidedElementRelDictionary[voidRel.RelatedOpeningElement] = stringBuilder;
                }
                else
                {
                    voidedElementRelDictionary.Add(voidRel.RelatedOpeningElement,
                        voidRel.RelatingBuildingElement.GlobalId.Value);
                }
            }

            // The VoidElements definition is created only when some void relation exists. The text
            // lands on the opening's own entity, found in mElementMap, so openings that produced
            // no entity get nothing.
            if (voidedElementRelDictionary.Count > 0)
            {
                AttributeDefinition voidAttrib = mModel.AddAttributeDefinition("VoidElements", typeof(string));

                foreach (IfcFeatureElementSubtraction element in voidedElementRelDictionary.Keys)
                {
                    Entity product = null;

                    if (mElementMap.TryGetValue(element, out product))
                    {
                        product.Attributes.Add(voidAttrib, voidedElementRelDictionary[element]);
                    }
                }
            }

             // Same joining for fills, keyed by the opening. For example, an opening filled by a
             // door D and then a window W gets "D,W" as FillElements.
             Dictionary<IfcOpeningElement, string> fillElementRelDictionary =
                new Dictionary<IfcOpeningElement, string>();
            foreach (IfcRelFillsElement fillRel in fillRelList)
            {
                string fillStringBuilder = null;

                if (fillElementRelDictionary.TryGetValue(fillRel.RelatingOpeningElement, out fillStringBuilder))
                {
                    fillStringBuilder += ",";
                    fillStringBuilder += fillRel.RelatedBuildingElement.GlobalId.Value;
                    fillElementRelDictionary[fillRel.RelatingOpeningElement] = fillStringBuilder;
                }
                else
                {
                    fillElementRelDictionary.Add(fillRel.RelatingOpeningElement,
                        fillRel.RelatedBuildingElement.GlobalId.Value);
                }
            }

            if (fillElementRelDictionary.Count > 0)
            {
                // As with voids, the definition is registered only when there is at least one fill
                // relation to record.
                AttributeDefinition fillAttrib = mModel.AddAttributeDefinition("FillElements", typeof(string));

                foreach (IfcOpeningElement element in fillElementRelDictionary.Keys)
                {
                    Entity product = null;

                    if (mElementMap.TryGetValue(element, out product))
                    {
                        product.Attributes.Add(fillAttrib, fillElementRelDictionary[element]);
                    }
                }
            }
           
            // Relationship attributes are attached last, after all entities and assemblies exist,
            // because AssignAttributeCollection looks targets up in both maps. Property
            // definitions and materials are applied to every related object, while
            // IfcRelDefinesByType is only checked for related objects and contributes nothing.
            foreach (IfcRelationship rel in spatialRelationshipList)
            {
                try
                {
                    AttributeCollection atts = null;

                    if (rel is IfcRelDefinesByProperties)
                    {
                        IfcRelDefinesByProperties rdbp = rel as IfcRelDefinesByProperties;
                        // A relationship without related objects throws here, and the catch below
                        // records it with its STEP entity number instead of its GlobalId.
                        if (rdbp.RelatedObjects == null)
                            throw new Exception(string.Format("IfcRelDefinesByProperties #{0} with no related objects", rdbp.Number));
                        atts = ConvertRelDefinesByProperties(rdbp);
                        // The same converted collection goes to every related object, so a shared
                        // property set yields identical values on each target.
                        AssignAttributeCollection(atts, rdbp.RelatedObjects);
                    }
                    else if (rel is IfcRelAssociatesMaterial)
                    {
                        IfcRelAssociatesMaterial ram = rel as IfcRelAssociatesMaterial;
                        if (ram.RelatedObjects == null)
                            throw new Exception(string.Format("IfcRelAssociatesMaterial #{0} with no related objects", ram.Number));
                        atts = ConvertRelAssociatesMaterial(ram);
                        AssignAttributeCollection(atts, ram.RelatedObjects);
                    }
                    else if (rel is IfcRelDefinesByType)
                    {
                        IfcRelDefinesByType rdbt = rel as IfcRelDefinesByType;
                        if (rdbt.RelatedObjects == null)
                            throw new Exception(string.Format("IfcRelDefinesByType #{0} with no related objects", rdbt.Number));
                    }
                }
                catch (Exception ex)
                {
                    // Relationship failures are logged with type name and entity number, and the
                    // remaining relationships are still processed.
                    string message = string.Format("Cannot convert {0}, entity number {1}, with: {2}", rel.GetType().Name, rel.Number, ex.Message);
                    mMessages.Add(message);
                }
            }

            // elementCount returns how many non-assembly IfcElement entities were found, whether
            // or not each one converted.
            elementCount = elementList.Count;
        }

        private void ReportProgress(int progressValue)
        {
            // report status with events
            if (ProgressEvent != null)
            {
                // Raises ProgressEvent with the percentage and no user state; with no subscriber
                // it does nothing.
                ProgressEvent(this, new ProgressChangedEventArgs(progressValue, null));
            }
        }

        /// <summary>
        /// Converts IfcElement properties into an AttributeColection
        /// </summary>
        private AttributeCollection ConvertElementProperties(object element)
        {
            // Reflection reads only the properties declared on the element's runtime class itself,
            // not inherited ones. For a subclass, only the properties that subclass adds are
            // taken.
            AttributeCollection atts = new AttributeCollection();

            Type entityType = element.GetType();
            foreach (var pi in entityType.GetProperties())
            {
                if (pi.DeclaringType == entityType)
                {
                    object value = pi.GetValue(element, null);
                    // Null values are skipped, enum values become their name text, and IfcValue
                    // values go through ConvertValue. Any other value is stored as it is.
                    if (value == null)
                        continue;

                    if (value.GetType().IsEnum)
                        value = value.ToString();
                    else if (value is IfcValue)
                        value = ConvertValue(value as IfcValue);

                    AddAttributeToCollection(pi.Name, value, atts);
                }
            }
            return atts;
        }

        /// <summary>
        /// Sets the project properties.
        /// </summary>
        private void SetProjectProperties(IfcProject project)
        {
            // Walks the project's unit assignment. Only SI and conversion-based units are
            // evaluated, and only the length, area, volume, plane angle and mass factors are
            // stored. Other unit kinds, including derived units, leave their factors unchanged.
            foreach (IfcUnit unit in project.UnitsInContext.Units)
            {
                // Start values for the call by reference; a unit that GetUnitConversion does not
                // recognise keeps factor 1.0.
                IfcUnitEnum unitEnum = IfcUnitEnum.USERDEFINED;
                double factor = 1.0;

                if (unit is IfcSIUnit || unit is IfcConversionBasedUnit)
                {
                    GetUnitConversion(unit, ref unitEnum, ref factor);

                    switch (unitEnum)
                    {
                        // Absorbed dose, amount of substance and every unit type not listed below
                        // set no factor.
                        case IfcUnitEnum.ABSORBEDDOSEUNIT:
                            break;
                        case IfcUnitEnum.AMOUNTOFSUBSTANCEUNIT:
                            break;

                        // A later unit of the same type in the list would overwrite this factor,
                        // so the last one wins.
                        case IfcUnitEnum.LENGTHUNIT:
                            mLengthFactor = factor;
                            break;

                        case IfcUnitEnum.AREAUNIT:
                            mAreaFactor = factor;
                            break;

                        case IfcUnitEnum.VOLUMEUNIT:
                            mVolumeFactor = factor;
                            break;

                        case IfcUnitEnum.PLANEANGLEUNIT:
                            mPlaneAngleFactor = factor;
                            break;

                        case IfcUnitEnum.MASSUNIT:
                            mMassFactor = factor;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the units conversion factor.
        /// </summary>
        private void GetUnitConversion(IfcUnit unit, ref IfcUnitEnum unitEnum, ref double factor)
        {
            // SI units map to the internal units: millimetres, square and cubic millimetres,
            // degrees and kilograms. The factor multiplies a value in file units to give internal
            // units.
            if (unit is IfcSIUnit)
            {
                IfcSIUnit siUnit = unit as IfcSIUnit;
                var dims = siUnit.Dimensions;
                unitEnum = siUnit.UnitType;

                if ((siUnit.UnitType == IfcUnitEnum.LENGTHUNIT) && (siUnit.Name == IfcSIUnitName.METRE))
                {
                    // A metre with no prefix gives 1000, since 1 m is 1000 mm; MILLI gives 1 and
                    // CENTI gives 10. Any other prefix, such as KILO, keeps 1000.
                    factor = 1E3;
                    if (siUnit.Prefix.HasValue)
                    {
                        if (siUnit.Prefix.Value == IfcSIPrefix.MILLI)
                        {
                            factor = 1.0;
                            return;
                        }
                        else if (siUnit.Prefix.Value == IfcSIPrefix.CENTI)
                        {
                            factor = 10.0;
                            return;
                        }
                    }
                }
                else if ((siUnit.UnitType == IfcUnitEnum.AREAUNIT) && (siUnit.Name == IfcSIUnitName.SQUARE_METRE))
                {
                    // Square metre gives 1E6 mm² per m², with 1 for square millimetre and 100 for
                    // square centimetre. Any other prefix keeps 1E6.
                    factor = 1E6;
                    if (siUnit.Prefix.HasValue)
                    {
                        if (siUnit.Prefix.Value == IfcSIPrefix.MILLI)
                        {
                            factor = 1.0;
                            return;
                        }
                        else if (siUnit.Prefix.Value == IfcSIPrefix.CENTI)
                        {
                            factor = 100.0;
                            return;
                        }
                    }
                }
                else if ((siUnit.UnitType == IfcUnitEnum.VOLUMEUNIT) && (siUnit.Name == IfcSIUnitName.CUBIC_METRE))
                {
                    // Cubic metre gives 1E9 mm³ per m³, with 1 for cubic millimetre and 1000 for
                    // cubic centimetre. Any other prefix keeps 1E9.
                    factor = 1E9;
                    if (siUnit.Prefix.HasValue)
                    {
                        if (siUnit.Prefix.Value == IfcSIPrefix.MILLI)
                        {
                            factor = 1.0;
                            return;
                        }
                        else if (siUnit.Prefix.Value == IfcSIPrefix.CENTI)
                        {
                            factor = 1000.0;
                            return;
                        }
                    }
                }
                else if ((siUnit.UnitType == IfcUnitEnum.PLANEANGLEUNIT) && (siUnit.Name == IfcSIUnitName.RADIAN))
                {
                    // Radians become degrees with factor 180/π, about 57.2958, so a stored π/2
                    // reads as 90. The prefix is not examined for angles.
                    factor = 180.0 / Math.PI;
                }
                else if ((siUnit.UnitType == IfcUnitEnum.MASSUNIT) && (siUnit.Name == IfcSIUnitName.GRAM))
                {
                    // Mass is stored in kilograms: gram gives 1E-3 and the KILO prefix gives 1.
                    // Any other prefix keeps 1E-3.
                    factor = 1E-3;

                    if (siUnit.Prefix.HasValue)
                    {
                        if (siUnit.Prefix.Value == IfcSIPrefix.KILO)
                        {
                            factor = 1.0;
                            return;
                        }                        
                    }
                }
            }
            else if (unit is IfcConversionBasedUnit)
            {
                // A conversion-based unit is its value component times the internal factor of its
                // unit component, found by recursion. For example, a foot defined as 0.3048 metre
                // gives 1000 × 0.3048 = 304.8 mm per foot. A degree defined as about 0.0174533
                // radian gives 57.2958 × 0.0174533 ≈ 1.
                IfcConversionBasedUnit cbu = unit as IfcConversionBasedUnit;
                double unitComponentFactor = 1.0;
                IfcUnitEnum unitComponentTypeEnum = IfcUnitEnum.USERDEFINED;
                GetUnitConversion(cbu.ConversionFactor.UnitComponent, ref unitComponentTypeEnum, ref unitComponentFactor);

                // The unit type comes from the conversion-based unit itself, not from its
                // component, so the factor lands in the right slot in SetProjectProperties.
                unitEnum = cbu.UnitType;
                // Only the listed measure kinds are read. Any other value component leaves factor
                // at the value the caller passed in.
                if (cbu.ConversionFactor.ValueComponent is IfcRatioMeasure)
                {
                    IfcRatioMeasure rm = (IfcRatioMeasure)(cbu.ConversionFactor.ValueComponent);
                    factor = unitComponentFactor * rm.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcReal)
                {
                    IfcReal r = (IfcReal)(cbu.ConversionFactor.ValueComponent);
                    factor = unitComponentFactor * r.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcPlaneAngleMeasure)
                {
                    IfcPlaneAngleMeasure rm = (IfcPlaneAngleMeasure)(cbu.ConversionFactor.ValueComponent);
                    factor = unitComponentFactor * rm.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcLengthMeasure)
                {
                    IfcLengthMeasure rm = (IfcLengthMeasure)(cbu.ConversionFactor.ValueComponent);
                    factor = unitComponentFactor * rm.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcMassMeasure)
                {
                    IfcMassMeasure rm = (IfcMassMeasure)(cbu.ConversionFactor.ValueComponent);
                    factor = unitComponentFactor * rm.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcForceMeasure)
                {
                    IfcForceMeasure rm = (IfcForceMeasure)(cbu.ConversionFactor.ValueComponent);
                    factor = unitComponentFactor * rm.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcPressureMeasure)
                {
                    IfcPressureMeasure rm = (IfcPressureMeasure)(cbu.ConversionFactor.ValueComponent);
                    factor = unitComponentFactor * rm.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcTimeMeasure)
                {
                    IfcTimeMeasure rm = (IfcTimeMeasure)(cbu.ConversionFactor.ValueComponent);
                    factor = unitComponentFactor * rm.Value;
                }
            }
            return;
        }

        /// <summary>
        /// Assigns attributes to a dynamic object.
        /// </summary>
        private void AssignAttributesToDynamic(AttributeCollection atts, dynamic target)
        {
            // The target is handled dynamically, so both Entity and Assembly fit as long as they
            // expose an Attributes dictionary keyed by AttributeDefinition. Keys already present
            // are kept, so for a given definition the first collection to reach an object wins.
            foreach (KeyValuePair<AttributeDefinition, object> att in atts)
            {
                if (target.Attributes.ContainsKey(att.Key))
                    continue;
                target.Attributes.Add(att.Key, att.Value);
            }
        }

        /// <summary>
        /// Assigns an attribute to an object.
        /// </summary>
        private void AssignAttributeCollection(AttributeCollection atts, params IfcRoot[] objects)
        {
            // Null collections are ignored. Each target must be an IfcElement: its Entity is
            // preferred, then its Assembly, and objects found in neither map are skipped silently.
            if (atts != null)
            {
                foreach (IfcRoot obj in objects)
                {
                    if (obj is IfcElement)
                    {
                        IfcElement elem = obj as IfcElement;
                        Entity entity;
                        if (mElementMap.TryGetValue(elem, out entity))
                        {
                            AssignAttributesToDynamic(atts, entity);
                        }
                        else
                        {
                            Assembly assembly;
                            if (mAssemblyMap.TryGetValue(elem, out assembly))
                            {
                                AssignAttributesToDynamic(atts, assembly);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts IfcRelAssociatesMaterial attributes
        /// </summary>
        private AttributeCollection ConvertRelAssociatesMaterial(IfcRelAssociatesMaterial ram)
        {
            // Naming depends on the material kind. A single material is stored as "Material" and a
            // list as "Material0", "Material1" and so on. Layer sets give "MaterialLayer{i}" plus
            // "MaterialLayerThickness{i}" per layer. Other material kinds yield an empty
            // collection.
            AttributeCollection atts = new AttributeCollection();

            if (ram.RelatingMaterial is IfcMaterial)
            {
                IfcMaterial mat = ram.RelatingMaterial as IfcMaterial;
                AddAttributeToCollection("Material", mat.Name.Value, atts);
            }
            else if (ram.RelatingMaterial is IfcMaterialList)
            {
                IfcMaterialList ml = ram.RelatingMaterial as IfcMaterialList;
                for (int i = 0; i < ml.Materials.Length; i++)
                {
                    IfcMaterial mat = ml.Materials[i];
                    AddAttributeToCollection("Material" + i.ToString(), mat.Name.Value, atts);
                }
            }
            else if (ram.RelatingMaterial is IfcMaterialLayerSetUsage)
            {
                // A layer set usage is read through ForLayerSet. A layer without a material still
                // records its thickness under the same index.
                IfcMaterialLayerSetUsage ml = ram.RelatingMaterial as IfcMaterialLayerSetUsage;
                for (int i = 0; i < ml.ForLayerSet.MaterialLayers.Length; i++)
                {
                    IfcMaterialLayer ml2 = ml.ForLayerSet.MaterialLayers[i];
                    if (ml2.Material != null)
                        AddAttributeToCollection("MaterialLayer" + i.ToString(), ml2.Material.Name.Value, atts);

                    // Thickness is a length, so a 0.2 layer in a metre-based file becomes 200 in
                    // millimetres.
                    Length dim = (Length)ConvertLengthMeasure(ml2.LayerThickness.Value);
                    AddAttributeToCollection("MaterialLayerThickness" + i.ToString(), dim, atts);
                }
            }
            else if (ram.RelatingMaterial is IfcMaterialLayerSet)
            {
                IfcMaterialLayerSet ml = ram.RelatingMaterial as IfcMaterialLayerSet;
                for (int i = 0; i < ml.MaterialLayers.Length; i++)
                {
                    IfcMaterialLayer ml2 = ml.MaterialLayers[i];
                    if (ml2.Material != null)
                        AddAttributeToCollection("MaterialLayer" + i.ToString(), ml2.Material.Name.Value, atts);

                    Length dim = (Length)ConvertLengthMeasure(ml2.LayerThickness.Value);
                    AddAttributeToCollection("MaterialLayerThickness" + i.ToString(), dim, atts);
                }
            }
            return atts;
        }

        /// <summary>
        /// Converts IfcRelDefinesByProperties attributes
        /// </summary>
        private AttributeCollection ConvertRelDefinesByProperties(IfcRelDefinesByProperties rdbp)
        {
            // Property sets and element quantities are the two definition kinds converted. Any
            // other kind returns null, which AssignAttributeCollection ignores.
            AttributeCollection atts = null;
            if (rdbp.RelatingPropertyDefinition is IfcPropertySet)
                atts = ConvertPropertySet(rdbp.RelatingPropertyDefinition as IfcPropertySet);
            else if (rdbp.RelatingPropertyDefinition is IfcElementQuantity)
                atts = ConvertElementQuantity(rdbp.RelatingPropertyDefinition as IfcElementQuantity);
            return atts;
        }

        /// <summary>
        /// Converts IfcPhysicalQuantity.
        /// </summary>
        private object ConvertPhysicalQuantity(IfcPhysicalQuantity physicalQuantity)
        {
            // Area, volume and weight are scaled by their project factors and wrapped as Area,
            // Volume and Mass. Length goes through the length factor, while count and time pass
            // through unscaled. An unrecognised quantity returns null. For example, an area of 2.5
            // in square metres becomes 2.5 × 1E6 = 2,500,000 mm².
            object value = null;

            if (physicalQuantity is IfcQuantityArea)
            {
                IfcQuantityArea qty = physicalQuantity as IfcQuantityArea;
                value = (Area)(mAreaFactor * qty.AreaValue.Value);
            }
            else if (physicalQuantity is IfcQuantityCount)
            {
                value = (physicalQuantity as IfcQuantityCount).CountValue.Value;
            }
            else if (physicalQuantity is IfcQuantityLength)
            {
                IfcQuantityLength qty = physicalQuantity as IfcQuantityLength;
                value = (Length)ConvertLengthMeasure(qty.LengthValue);
            }
            else if (physicalQuantity is IfcQuantityTime)
            {
                value = (physicalQuantity as IfcQuantityTime).TimeValue.Value;
            }
            else if (physicalQuantity is IfcQuantityVolume)
            {
                IfcQuantityVolume qty = physicalQuantity as IfcQuantityVolume;
                value = (Volume)(mVolumeFactor * qty.VolumeValue.Value);
            }
            else if (physicalQuantity is IfcQuantityWeight)
            {
                IfcQuantityWeight qty = physicalQuantity as IfcQuantityWeight;
                value = (Mass)(mMassFactor * qty.WeightValue.Value);
            }

            return value;
        }

        /// <summary>
        /// Converts IfcElementQuantity attributes.
        /// </summary>
        private AttributeCollection ConvertElementQuantity(IfcElementQuantity elementQuantity)
        {
            AttributeCollection atts = new AttributeCollection();

            // Simple quantities are stored under their own names, and a complex quantity is
            // flattened one level, each child stored under the child's name. Children that are
            // themselves complex return null from ConvertPhysicalQuantity and are left out.
            foreach (IfcPhysicalQuantity pq in elementQuantity.Quantities)
            {
                if (pq is IfcPhysicalSimpleQuantity)
                {
                    object value = ConvertPhysicalQuantity(pq);
                    if (value != null)
                        AddAttributeToCollection(pq.Name.Value, value, atts);
                }
                else if (pq is IfcPhysicalComplexQuantity)
                {
                    foreach (IfcPhysicalQuantity pq2 in (pq as IfcPhysicalComplexQuantity).HasQuantities)
                    {
                        object value = ConvertPhysicalQuantity(pq2);
                        if (value != null)
                            AddAttributeToCollection(pq2.Name.Value, value, atts);
                    }
                }
            }

            return atts;
        }

        /// <summary>
        ///Converts IfcValues to knonw types (IfcMeasureValue, IfcSimpleValue and IfcDerivedMeasureValue)
        /// </summary>
        private object ConvertValue(IfcValue value)
        {
            // Dispatches on the three IfcValue families in a fixed order. Anything outside them
            // returns null, which AddAttributeToCollection then skips.
            if (value is IfcMeasureValue)
                return ConvertMeasureValue(value as IfcMeasureValue);
            if (value is IfcSimpleValue)
                return ConvertSimpleValue(value as IfcSimpleValue);
            if (value is IfcDerivedMeasureValue)
                return ConvertDerivedMeasureValue(value as IfcDerivedMeasureValue);

            return null;
        }

        /// <summary>
        /// Converts IfcPropertySingleValue attributes.
        /// </summary>
        private object ConvertPropertySingleValue(IfcPropertySingleValue psv)
        {
            return ConvertValue(psv.NominalValue);
        }

        /// <summary>
        /// Converts IfcProperty attributes.
        /// </summary>
        private void ConvertProperty(IfcProperty property, AttributeCollection atts)
        {
            // A single value goes through ConvertValue, so an unconvertible value adds nothing.
            if (property is IfcPropertySingleValue)
            {
                object value = ConvertPropertySingleValue(property as IfcPropertySingleValue);
                AddAttributeToCollection(property.Name.Value, value, atts);
            }
            else if (property is IfcPropertyEnumeratedValue)
            {
                IfcPropertyEnumeratedValue pev = property as IfcPropertyEnumeratedValue;
                string value = string.Empty;
                // Enumerated values are converted and concatenated with no separator, so ["A","B"]
                // becomes "AB". Null entries are skipped, and an empty result adds no attribute.
                foreach (IfcValue ifcValue in pev.EnumerationValues)
                {
                    if (ifcValue != null)
                    {
                        object temp = ConvertValue(ifcValue);
                        value += temp.ToString();
                    }
                }
                if (value != string.Empty)
                {
                    AddAttributeToCollection(property.Name.Value, value, atts);
                }
            }
            else if (property is IfcComplexProperty)
            {
                // Complex properties recurse and add their children into the same flat collection
                // under the children's own names, so nesting is not kept.
                foreach (IfcProperty p in (property as IfcComplexProperty).HasProperties)
                    ConvertProperty(p, atts);
            }
            else if (property is IfcPropertyReferenceValue)
            {
                // A reference value records the material name when the reference is a material.
                // For any other reference the value stays an empty string, which is still added
                // because it is not null.
                object value = string.Empty;
                IfcPropertyReferenceValue pt = property as IfcPropertyReferenceValue;
                if (pt.PropertyReference is IfcMaterial)
                    value = (pt.PropertyReference as IfcMaterial).Name.Value;
                else
                    string.Format("Not yet implemented {0} in ConvertProperty", pt.PropertyReference.GetType().Name);
                AddAttributeToCollection(pt.Name.Value, value, atts);
            }
            else
                string.Format("Not yet implemented {0} in ConvertProperty", property.GetType().Name);
        }

        /// <summary>
        /// Converts IfcPropertySet attributes
        /// </summary>
        private AttributeCollection ConvertPropertySet(IfcPropertySet ps)
        {
            // Each property set becomes a new collection, with every property converted into it in
            // order.
            AttributeCollection atts = new AttributeCollection();
            foreach (IfcProperty property in ps.HasProperties)
                ConvertProperty(property, atts);
            return atts;
        }

        /// <summary>
        /// Adds an attribute to an attribute collection.
        /// </summary>
        private void AddAttributeToCollection(string name, object value, AttributeCollection attribCollection)
        {
            // Definitions are looked up by the name joined to the value's type name. For example,
            // "Width" with a double uses the key "WidthSystem.Double", so the same name with a
            // string value gets a separate definition.
            if (value != null)
            {
                Type type = value.GetType();
                string key = name + type;
                AttributeDefinition attDef = mModel.GetAttributeDefinition(key);
                if (attDef == null)
                {
                    // New definitions are registered on the model and then given the combined key,
                    // so the next lookup by that key finds them.
                    attDef = mModel.AddUserAttributeDefinition(name, type);
                    attDef.Key = key;
                }
                // Null values add nothing, and a definition already in the collection keeps its
                // first value.
                if (!attribCollection.ContainsKey(attDef))
                    attribCollection.Add(attDef, value);
            }
        }

        /// <summary>
        /// Converts an IfcAxis.
        /// </summary>
        private CoordinateSystem ConvertAxis2Placement(IfcAxis2Placement a2p)
        {
            // In 3D, the origin is the converted location; if the location is absent, the new
            // CoordinateSystem's own origin stays.
            if (a2p is IfcAxis2Placement3D)
            {
                IfcAxis2Placement3D a2p3d = a2p as IfcAxis2Placement3D;
                CoordinateSystem cs = new CoordinateSystem();

                if (a2p3d.Location != null)
                    cs.Origin = ConvertCartesianPoint3(a2p3d.Location);
                // Axes are replaced only when both Axis and RefDirection are given. Y is derived
                // from Z and X, then X is rebuilt from Y and Z, so the frame stays orthogonal even
                // if RefDirection is not exactly perpendicular to Axis.
                if (a2p3d.Axis != null && a2p3d.RefDirection != null)
                {
                    cs.AxisZ = ConvertDirection(a2p3d.Axis);
                    cs.AxisX = ConvertDirection(a2p3d.RefDirection);
                    cs.AxisY = (cs.AxisZ * cs.AxisX).GetNormalizedCopy();
                    cs.AxisX = (cs.AxisY * cs.AxisZ).GetNormalizedCopy();
                }

                return cs;
            }
            else if (a2p is IfcAxis2Placement2D)
            {
                // 2D placements lie in the XY plane: the origin gets z = 0, Z is the global Z axis
                // and X follows RefDirection.
                IfcAxis2Placement2D a2p2d = a2p as IfcAxis2Placement2D;
                CoordinateSystem cs = new CoordinateSystem();

                if (a2p2d.Location != null)
                    cs.Origin = (cs.Origin = ConvertCartesianPoint3(a2p2d.Location));
                if (a2p2d.RefDirection != null)
                {
                    cs.AxisZ = Vector3.ZAxis;
                    cs.AxisX = ConvertDirection(a2p2d.RefDirection);
                    cs.AxisY = (cs.AxisZ * cs.AxisX).GetNormalizedCopy();
                }
                return cs;
            }

            // Any other placement type gives null.
            return null;
        }

        /// <summary>
        /// Converts an IfcDirection.
        /// </summary>
        private Vector3 ConvertDirection(IfcDirection dir)
        {
            // Three ratios are normalised, while two ratios are used as given with z = 0. Any
            // other count gives the zero vector. Direction ratios are never unit-scaled.
            switch (dir.DirectionRatios.Length)
            {
                case 2:
                    return new Vector3(dir.DirectionRatios[0], dir.DirectionRatios[1], 0.0);

                case 3:
                    Vector3 dirVec = new Vector3(dir.DirectionRatios[0], dir.DirectionRatios[1], dir.DirectionRatios[2]);
                    dirVec = dirVec.GetNormalizedCopy();
                    return dirVec;
            }
            return Vector3.Zero;
        }

        /// <summary>
        /// Converts an IfcObjectPlacement (recursively).
        /// </summary>
        private CoordinateSystem ConvertObjectPlacement(IfcObjectPlacement op)
        {
            // Placement chains are resolved by recursion from the outermost parent down. With no
            // parent, or a parent that is not a local placement, the child frame is returned as
            // the absolute one.
            if (op is IfcLocalPlacement)
            {
                IfcLocalPlacement lp = op as IfcLocalPlacement;

                CoordinateSystem parentCS = ConvertObjectPlacement(lp.PlacementRelTo);
                CoordinateSystem childCS = ConvertAxis2Placement(lp.RelativePlacement);

                if (parentCS == null)
                    return childCS;

                CoordinateSystem result = new CoordinateSystem();
                // The child origin is mapped through the parent position and the child axes
                // through the parent orientation. For example, a parent at (1000, 0, 0) with
                // global axes and a child at (0, 500, 0) give origin (1000, 500, 0).
                result.Origin = parentCS.PositionLocalToGlobal(childCS.Origin);
                result.AxisX = parentCS.VectorLocalToGlobal(childCS.AxisX);
                result.AxisY = parentCS.VectorLocalToGlobal(childCS.AxisY);
                result.AxisZ = parentCS.VectorLocalToGlobal(childCS.AxisZ);

                return result;
            }
            // Placements other than IfcLocalPlacement give null.
            return null;
        }

        /// <summary>
        /// Collects face bounds from a list to removes duplicate bounds that have opposite orientations.
        /// </summary>
        private List<IfcFaceBound> CollectFaceBounds(IfcFaceBound[] fba, ref bool calculateOuter)
        {
            // Outer bounds come first, then all other bounds in their original order, so the first
            // loop a face gets is its outer boundary whenever one is marked. calculateOuter is set
            // true on every call.
            List<IfcFaceBound> fbl = new List<IfcFaceBound>();
            foreach (IfcFaceBound fb in fba)
            {
                if (fb is IfcFaceOuterBound)
                    fbl.Add(fb);
            }

            calculateOuter = true;
            foreach (IfcFaceBound fb in fba)
            {
                if (!(fb is IfcFaceOuterBound))
                    fbl.Add(fb);
            }
            return fbl;
        }

        /// <summary>
        /// Converts an IfcCartesianPoint to an AC.shared.Geometry.Vector2.
        /// </summary>
        private Vector2 ConvertCartesianPoint2(IfcCartesianPoint cp)
        {
            // Reads only x and y, each scaled to internal length units.
            return new Vector2(ConvertLengthMeasure(cp.Coordinates[0]), ConvertLengthMeasure(cp.Coordinates[1]));
        }

        /// <summary>
        /// Converts an IfcLengthMeasure.
        /// </summary>
        private double ConvertLengthMeasure(IfcLengthMeasure value)
        {
            // Every coordinate and dimension goes through mLengthFactor; for example, 3.5 in a
            // metre file becomes 3500.
            return mLengthFactor * value.Value;
        }

        /// <summary>
        /// Converts an IfcCartesianPoint 
        /// </summary>
        private Vector3 ConvertCartesianPoint3(IfcCartesianPoint cp)
        {
            // 2D points get z = 0, and points with any other coordinate count become the origin.
            switch (cp.Coordinates.Length)
            {
                case 2:
                    return new Vector3(ConvertLengthMeasure(cp.Coordinates[0]), ConvertLengthMeasure(cp.Coordinates[1]), 0.0);
                case 3:
                    return new Vector3(ConvertLengthMeasure(cp.Coordinates[0]), ConvertLengthMeasure(cp.Coordinates[1]),
                        ConvertLengthMeasure(cp.Coordinates[2]));
            }
            return Vector3.Zero;
        }

        /// <summary>
        /// Converts an IfcCartesianPoint to a new or existing AC.shared.Geometry.SolidModel.Vertex.
        /// </summary>
        private Vertex ConvertVertex(IfcCartesianPoint cp, Dictionary<IfcCartesianPoint, Vertex> vertexMap)
        {
            // Vertices are shared per IfcCartesianPoint within one vertexMap, so faces that
            // reference the same point reuse one Vertex and can share edges.
            if (vertexMap.ContainsKey(cp))
            {
                return vertexMap[cp];
            }
            else
            {
                Vertex v = new Vertex(ConvertCartesianPoint3(cp));
                vertexMap.Add(cp, v);
                return v;
            }
        }

        private void OrderLoops(ref List<Loop> loopList)
        {            
        }

        /// <summary>
        /// Converts an IfcFace to an AC.shared.Geometry.SolidModel.Face.
        /// </summary>
        private Face ConvertFace(IfcFace f, Dictionary<IfcCartesianPoint, Vertex> vertexMap, Dictionary<string, Edge> edgeMap)
        {
            // Each bound becomes one Loop. Poly-loop bounds turn into coedges over shared vertices
            // and edges; other bound types give a loop with no coedges.
            bool calculateOuter = false;
            List<IfcFaceBound> fbl = CollectFaceBounds(f.Bounds, ref calculateOuter);
            List<Loop> loopList = new List<Loop>();

            foreach (IfcFaceBound faceBound in fbl)
            {
                Loop loop = null;
                IfcLoop ifcLoop = faceBound.Bound;
                List<Coedge> coedgeList = new List<Coedge>();

                if (ifcLoop is IfcPolyLoop)
                {
                    IfcPolyLoop ifcPolyLoop = ifcLoop as IfcPolyLoop;

                    // A reversed bound is normalised in place: the IFC polygon array is reversed
                    // and Orientation is set true. This changes the source entity, so anything
                    // that reads the bound later sees the reversed order.
                    if (!faceBound.Orientation)
                    {
                        faceBound.Orientation = true;
                        ifcPolyLoop.Polygon = ifcPolyLoop.Polygon.Reverse().ToArray();
                    }

                    // Each side of the polygon becomes one coedge, including the closing side from
                    // the last point back to the first.
                    for (int i = 0; i < ifcPolyLoop.Polygon.Length; ++i)
                    {
                        IfcCartesianPoint p0 = ifcPolyLoop.Polygon[i];
                        IfcCartesianPoint p1 = ifcPolyLoop.Polygon[(i + 1) % ifcPolyLoop.Polygon.Length];

                        // Edge ends are ordered by STEP entity number so an edge has one key
                        // whichever way a face walks it. For example, points #12 and #7 give key
                        // "7-12" for both 12→7 and 7→12.
                        IfcCartesianPoint startPoint = p0.Number < p1.Number ? p0 : p1;
                        IfcCartesianPoint endPoint = p0.Number > p1.Number ? p0 : p1;

                        // get or create vertices
                        Vertex startVertex = ConvertVertex(startPoint, vertexMap);
                        Vertex endVertex = ConvertVertex(endPoint, vertexMap);

                        string edgeID = string.Format("{0}-{1}", startPoint.Number, endPoint.Number);

                        Edge edge = null;
                        if (edgeMap.ContainsKey(edgeID))
                        {
                            edge = edgeMap[edgeID];
                        }
                        else
                        {
                            edge = new Edge(startVertex, endVertex);
                            edgeMap.Add(edgeID, edge);
                        }
                        Coedge coedge = null;

                        // After the normalisation above the orientation is true, so a side walked
                        // from the lower-numbered point to the higher is a forward coedge, and the
                        // other way is a reversed one. Two faces sharing a side normally walk it
                        // in opposite directions and so fill the edge's two coedge slots.
                        if ((p0 == startPoint) == faceBound.Orientation)
                        {
                            if (edge.ForwardCoedge == null)
                            {
                                coedge = new Coedge(loop, edge, Coedge.Direction.Forward);
                            }
                            else
                            {
                                // remap the edge (non-manifold, but we ignore that.
                                edgeMap.Remove(edgeID);
                                // When that slot is already taken, a new Edge replaces the map
                                // entry, so this use gets its own edge and later faces find the
                                // replacement.
                                edge = new Edge(startVertex, endVertex);
                                edgeMap.Add(edgeID, edge);

                                coedge = new Coedge(loop, edge, Coedge.Direction.Forward);
                            }
                        }
                        else
                        {
                            if (edge.ReversedCoedge == null)
                            {
                                coedge = new Coedge(loop, edge, Coedge.Direction.Reversed);
                            }
                            else
                            {
                                // remap the edge (non-manifold, but we ignore that.
                                edgeMap.Remove(edgeID);
                                edge = new Edge(startVertex, endVertex);
                                edgeMap.Add(edgeID, edge);

                                coedge = new Coedge(loop, edge, Coedge.Direction.Reversed);
                            }
                        }
                        coedgeList.Add(coedge);
                    }
                }
                // The loop is built from the coedges gathered for this bound, in polygon order.
                loop = new Loop(coedgeList.ToArray());
                loopList.Add(loop);
            }

            if (calculateOuter == true)
            {
                OrderLoops(ref loopList);
            }

            TALLENEX.Shared.Geometry.SolidModel.Plane surface = null;
            // The face plane passes through the first loop's first point, with the normal computed
            // from that loop's start vertices. Since outer bounds come first, this is the outer
            // boundary when one is marked.
            if (loopList.Count > 0)
            {
                List<Vector3> pts = new List<Vector3>();
                foreach (Coedge ce in loopList[0].CoedgeList)
                {
                    pts.Add(ce.StartVertex.Position);
                }
                Vector3 surfaceNormal = Functions.CalculateNormal(pts);
                surface = new TALLENEX.Shared.Geometry.SolidModel.Plane(pts[0], surfaceNormal);
            }
            // A face with no bounds gets a null surface.
            return new Face(surface, loopList.ToArray());
        }

        /// <summary>
        /// Fixes the shell by reversing faces to ensure a manifold shell that is oriented correctly.
        /// </summary>
        private void FixShell(IfcFace[] faceArray)
        {
            // Counts how many bound sides use each unordered pair of point entity numbers. A pair
            // used more than twice is treated as non-manifold and kept out of orientation
            // propagation.
            Dictionary<Tuple<int, int>, int> edgeCount = new Dictionary<Tuple<int, int>, int>();

            foreach (IfcFace face in faceArray)
            {
                foreach (IfcFaceBound faceBound in face.Bounds)
                {
                    IfcLoop ifcLoop = faceBound.Bound;

                    if (ifcLoop is IfcPolyLoop)
                    {
                        IfcPolyLoop ifcPolyLoop = ifcLoop as IfcPolyLoop;

                        for (int i = 0; i < ifcPolyLoop.Polygon.Length; ++i)
                        {
                            int v1 = ((StepEntity)ifcPolyLoop.Polygon[i]).Number;
                            int v2 = ((StepEntity)ifcPolyLoop.Polygon[(i + 1) % ifcPolyLoop.Polygon.Length]).Number;

                            // The pair is stored low number first, so the two directions of one
                            // side count together.
                            Tuple<int, int> edge = new Tuple<int, int>(Math.Min(v1, v2), Math.Max(v1, v2));
                            if (edgeCount.ContainsKey(edge))
                                edgeCount[edge] = edgeCount[edge] + 1;
                            else
                                edgeCount[edge] = 1;
                        }
                    }
                }
            }

            List<Tuple<int, int>> nonManifoldEdges = new List<Tuple<int, int>>();
            foreach (Tuple<int, int> edge in edgeCount.Keys)
            {
                if (edgeCount[edge] > 2)
                    nonManifoldEdges.Add(edge);
            }

            // Faces are grouped into connected shells. Each round takes the first remaining face
            // as reference, seeds the open-edge list with its directed sides, and calls
            // MakeShellConsistent until a pass joins no more faces. The group is then oriented as
            // a whole, and rounds repeat until every face is placed.
            List<IfcFace> facesRemaining = new List<IfcFace>(faceArray);

            List<Tuple<int, int>> coedgeList = new List<Tuple<int, int>>();

            do
            {
                int facesRemainingBeforeShellProcessing = 0 ;
                List<IfcFace> connectedFaces = new List<IfcFace>();

                // pop the first face to start a new shell
                IfcFace firstFace = facesRemaining[0];
                connectedFaces.Add(firstFace);

                // The first face keeps its current orientation, and its non-manifold sides are not
                // seeded.
                foreach (Tuple<int, int> edge in GetCoedges(firstFace))
                {
                    Tuple<int, int> checkEdge = new Tuple<int, int>(
                        Math.Min(edge.Item1, edge.Item2), Math.Max(edge.Item1, edge.Item2));

                    if (!nonManifoldEdges.Contains(checkEdge))
                    {
                        coedgeList.Add(edge);
                    }
                }

                facesRemaining.RemoveAt(0);
                
                // Passes repeat while faces keep joining, because a face earlier in the list may
                // connect only through one that joined later in the previous pass.
                do
                {
                    facesRemainingBeforeShellProcessing = facesRemaining.Count;

                    connectedFaces.AddRange(
                        MakeShellConsistent(coedgeList, facesRemaining, nonManifoldEdges));
                } while (facesRemainingBeforeShellProcessing > facesRemaining.Count);

                // Orientation is decided once per connected group, so separate groups can end up
                // flipped independently.
                OrientShell(connectedFaces);

            } while (facesRemaining.Count > 0);
        }

        /// <summary>
        /// Reverses the faces (in place) if the shell's area is negative (oriented inward).
        /// </summary>
        private void OrientShell(List<IfcFace> faceList)
        {
            // The shell is judged at its extreme point in +X. maxX holds the entity number of the
            // point with the largest x, not the coordinate, and ties keep the first point found.
            int maxX = 0;
            double maxDelta = double.MinValue;

            foreach (IfcFace face in faceList)
            {
                foreach (IfcFaceBound faceBound in face.Bounds)
                {
                    if (faceBound.Bound is IfcPolyLoop)
                    {
                        foreach (IfcCartesianPoint cp in (faceBound.Bound as IfcPolyLoop).Polygon)
                        {
                            double delta = ConvertLengthMeasure(cp.Coordinates[0]);

                            // we want the one furthest from the XPlane
                            if (delta > maxDelta)
                            {
                                maxX = cp.Number;
                                maxDelta = delta;
                            }
                        }
                    }
                }
            }

            // Among the bounds through that point, the normal most aligned with the X axis
            // decides, taken with each bound's current orientation. A negative value means the
            // faces there point inward, so every bound in the group is flipped. For example, a
            // cube whose face at maximum x has normal (−1,0,0) gives −1 and is flipped, while
            // (1,0,0) keeps it.
            double bestDot = 0.0;
            foreach (IfcFace face in faceList)
            {
                foreach (IfcFaceBound faceBound in face.Bounds)
                {
                    if (faceBound.Bound is IfcPolyLoop)
                    {
                        IfcPolyLoop polyLoop = faceBound.Bound as IfcPolyLoop;

                        // Reversed bounds are read backwards so the normal matches the current
                        // orientation.
                        IfcCartesianPoint[] pointList = faceBound.Orientation ?
                            polyLoop.Polygon :
                            polyLoop.Polygon.Reverse().ToArray();

                        bool containedIt = false;
                        foreach (IfcCartesianPoint cp in pointList)
                        {
                            if (cp.Number == maxX)
                            {
                                containedIt = true;
                                break;
                            }
                        }

                        if (containedIt)
                        {
                            List<Vector3> pts = new List<Vector3>();
                            foreach (IfcCartesianPoint cp in pointList)
                            {
                                pts.Add(ConvertCartesianPoint3(cp));
                            }
                            Vector3 surfaceNormal = Functions.CalculateNormal(pts);

                            // The product with the X axis, kept as dot, measures how far the
                            // normal points along +X or −X.
                            double dot = surfaceNormal % Vector3.XAxis;
                            if (Math.Abs(dot) > Math.Abs(bestDot))
                            {
                                bestDot = dot;
                            }
                        }
                    }
                }
            }

            if (bestDot < 0.0)
            {
                foreach (IfcFace face in faceList)
                {
                    foreach (IfcFaceBound faceBound in face.Bounds)
                    {
                        faceBound.Orientation = !faceBound.Orientation;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of oriented edge number pairs that describe the edges used by the face.
        /// </summary>
        private List<Tuple<int, int>> GetCoedges(IfcFace face)
        {
            // Pairs follow traversal order and honour Orientation. A triangle #1, #2, #3 with
            // Orientation true gives (1,2), (2,3), (3,1); with false it gives (3,2), (2,1), (1,3).
            List<Tuple<int, int>> coedgeList = new List<Tuple<int, int>>();

            foreach (IfcFaceBound faceBound in face.Bounds)
            {
                IfcLoop ifcLoop = faceBound.Bound;

                if (ifcLoop is IfcPolyLoop)
                {
                    IfcPolyLoop ifcPolyLoop = ifcLoop as IfcPolyLoop;

                    IfcCartesianPoint[] polygon = faceBound.Orientation ?
                        ifcPolyLoop.Polygon :
                        ifcPolyLoop.Polygon.Reverse().ToArray();

                    for (int i = 0; i < polygon.Length; ++i)
                    {
                        int v1 = ((StepEntity)polygon[i]).Number;
                        int v2 = ((StepEntity)polygon[(i + 1) % polygon.Length]).Number;

                        coedgeList.Add(new Tuple<int, int>(v1, v2));
                    }
                }
            }
            return coedgeList;
        }

        /// <summary>
        /// Makes a shell consistently oriented by reversing the orientation of faces as necessary.
        /// </summary>
        private List<IfcFace> MakeShellConsistent(
            List<Tuple<int, int>> coedgeList,
            List<IfcFace> unconnectedFaces,
            List<Tuple<int, int>> nonManifoldEdges)
        {
            // A face joins when one of its sides appears in the open-edge list. Neighbours must
            // walk a shared side in opposite directions, so a side matching an open edge in the
            // same direction sets the bound's Orientation false. A side matching in the opposite
            // direction sets it true, and faces with no match wait for a later pass.
            List<IfcFace> connectedFaces = new List<IfcFace>();

            foreach (IfcFace face in unconnectedFaces)
            {
                bool isConnected = false;

                foreach (IfcFaceBound faceBound in face.Bounds)
                {
                    if (faceBound.Bound is IfcPolyLoop)
                    {
                        IfcPolyLoop ifcPolyLoop = faceBound.Bound as IfcPolyLoop;

                        for (int i = 0; i < ifcPolyLoop.Polygon.Length; ++i)
                        {
                            int v1 = ((StepEntity)ifcPolyLoop.Polygon[i]).Number;
                            int v2 = ((StepEntity)ifcPolyLoop.Polygon[(i + 1) % ifcPolyLoop.Polygon.Length]).Number;

                            Tuple<int, int> edge = new Tuple<int, int>(v1, v2);
                            if (coedgeList.Contains(edge))
                            {
                                faceBound.Orientation = false;
                                isConnected = true;
                                // continue skips the opposite-direction test for this side only;
                                // the remaining sides are still checked.
                                continue;
                            }

                            edge = new Tuple<int, int>(v2, v1);
                            if (coedgeList.Contains(edge))
                            {
                                faceBound.Orientation = true;
                                isConnected = true;
                            }
                        }
                    }
                }

                if (isConnected)
                {
                    connectedFaces.Add(face);

                    // The joined face's directed sides then update the open list. A side whose
                    // reverse is open closes that edge and is removed; any other side becomes open
                    // unless its pair is non-manifold. The list changes immediately, so later
                    // faces in the same pass can connect through this one.
                    foreach (Tuple<int, int> edge in GetCoedges(face))
                    {
                        Tuple<int, int> invEdge = new Tuple<int, int>(edge.Item2, edge.Item1);

                        if (coedgeList.Contains(invEdge))
                        {
                            coedgeList.Remove(invEdge);
                        }
                        else
                        {
                            Tuple<int, int> checkEdge = new Tuple<int, int>(
                                Math.Min(edge.Item1, edge.Item2), Math.Max(edge.Item1, edge.Item2));

                            if (!nonManifoldEdges.Contains(checkEdge))
                            {
                                coedgeList.Add(edge);
                            }
                        }
                    }
                }
            }

            // Joined faces are removed after the loop because the list cannot change while it is
            // enumerated. The caller's list shrinks, which is how the caller's loop detects
            // progress.
            foreach (IfcFace face in connectedFaces)
            {
                unconnectedFaces.Remove(face);
            }

            return connectedFaces;
        }

        /// <summary>
        /// Converts an IfcConnectedFaceSet to an AC.shared.Geometry.SolidModel.Shell.
        /// </summary>
        private Shell ConvertConnectedFaceSet(IfcConnectedFaceSet connectedFaceSet)
        {
            // Vertex and edge maps are local to one face set, so faces within it share topology
            // but separate face sets never do.
            List<Face> faceList = new List<Face>();

            Dictionary<IfcCartesianPoint, Vertex> vertexMap = new Dictionary<IfcCartesianPoint, Vertex>();
            Dictionary<string, Edge> edgeMap = new Dictionary<string, Edge>();

            foreach (IfcFace f in connectedFaceSet.CfsFaces)
            {
                Face face = ConvertFace(f, vertexMap, edgeMap);
                
                faceList.Add(face);
            }
            return new Shell(faceList.ToArray());
        }

        /// <summary>
        /// Converts an IfcFacetedBrep to an AC.shared.Geometry.SolidModel.BrepSolid.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertFacetedBrep(IfcFacetedBrep facetedBrep)
        {
            // The outer shell becomes the single shell of a single lump. The matrix is null, so
            // the brep coordinates are used in the representation's frame as they are.
            Shell shell = this.ConvertConnectedFaceSet(facetedBrep.Outer);

            if (shell != null)
            {
                Lump lump = new Lump(new Shell[] { shell });
                BrepSolid brepSolid = new BrepSolid(lump);

                return new Tuple<BrepSolid,Matrix4?>(brepSolid, null);
            }
            return null;
        }

        /// <summary>
        /// Converts an IfcFaceBasedSurfaceModel to an AC.shared.Geometry.SolidModel.BrepSolid that is planar sheet-body.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertFaceBasedSurfaceModel(IfcFaceBasedSurfaceModel fbsm)
        {
            // Every connected face set becomes its own shell, and all shells go into one lump.
            // With no face sets the result is null.
            List<Shell> shellList = new List<Shell>();

            foreach (IfcConnectedFaceSet connectedFaceSet in fbsm.FbsmFaces)
            {
                Shell shell = this.ConvertConnectedFaceSet(connectedFaceSet);
                if (shell != null)
                    shellList.Add(shell);
            }

            if (shellList.Count > 0)
            {
                Lump lump = new Lump(shellList.ToArray());
                BrepSolid brepSolid = new BrepSolid(lump);

                return new Tuple<BrepSolid,Matrix4?>(brepSolid, null);
            }

            return null;
        }

        /// <summary>
        /// Converts an IfcCompositeCurve to a list of oriented edges.
        /// </summary>
        private List<Coedge> ConvertCompositeCurve(IfcCompositeCurve cc, bool connectEdges)
        {
            // Polyline segments are split into straight edges with new vertices for each edge, so
            // consecutive edges are not linked until connectEdges joins them. Segment curves other
            // than polylines and trimmed curves are skipped.
            List<Coedge> coedgeList = new List<Coedge>();

            foreach (IfcCompositeCurveSegment ccs in cc.Segments)
            {
                if (ccs.ParentCurve is IfcPolyline)
                {
                    IfcPolyline polyline = ccs.ParentCurve as IfcPolyline;

                    if (ccs.SameSense)
                    {
                        for (int i = 0; i < polyline.Points.Length - 1; ++i)
                        {
                            Vertex startVertex = new Vertex(ConvertCartesianPoint3(polyline.Points[i]));
                            Vertex endVertex = new Vertex(ConvertCartesianPoint3(polyline.Points[i + 1]));

                            Edge edge = new Edge(startVertex, endVertex);

                            Coedge coedge = new Coedge(null, edge, Coedge.Direction.Forward);

                            coedgeList.Add(coedge);
                        }
                    }
                    else
                    {
                        // With SameSense false the polyline is walked backwards. For points P0,
                        // P1, P2 it makes edges (P1,P2) and then (P0,P1), both reversed, so
                        // traversal runs P2→P1→P0.
                        for (int i = polyline.Points.Length - 1; i > 0; --i)
                        {
                            Vertex startVertex = new Vertex(ConvertCartesianPoint3(polyline.Points[i - 1]));
                            Vertex endVertex = new Vertex(ConvertCartesianPoint3(polyline.Points[i]));

                            Edge edge = new Edge(startVertex, endVertex);

                            Coedge coedge = new Coedge(null, edge, Coedge.Direction.Reversed);

                            coedgeList.Add(coedge);
                        }
                    }
                }
                else if (ccs.ParentCurve is IfcTrimmedCurve)
                {
                    Edge edge = ConvertTrimmedCurve(ccs.ParentCurve as IfcTrimmedCurve);

                    // A trimmed curve becomes one edge whose coedge direction follows SameSense.
                    Coedge coedge = ccs.SameSense ?
                        new Coedge(null, edge, Coedge.Direction.Forward) :
                        new Coedge(null, edge, Coedge.Direction.Reversed);

                    coedgeList.Add(coedge);
                }
            }

            if (connectEdges)
            {
                // Coedges are joined cyclically, the last one to the first as well, so the curve
                // must close. Ends closer than 0.5 in internal units (squared distance below 0.25)
                // are snapped. For example, a gap of 0.4 (0.16) is joined, while a gap of 0.6
                // (0.36) throws.
                for (int i = 0; i < coedgeList.Count; ++i)
                {
                    Coedge ce0 = coedgeList[i] as Coedge;
                    Coedge ce1 = coedgeList[(i + 1) % coedgeList.Count] as Coedge;

                    if (((ce0.EndVertex.Position - ce1.StartVertex.Position).LengthSquared()) < 0.25)
                    {
                        // A forward coedge starts at its edge's start vertex and a reversed one at
                        // its edge's end vertex, so the matching end of the next edge is replaced
                        // by the shared vertex.
                        if (ce1.Orientation == Coedge.Direction.Forward)
                        {
                            ce1.Edge.StartVertex = ce0.EndVertex;
                        }
                        else
                        {
                            ce1.Edge.EndVertex = ce0.EndVertex;
                        }
                    }
                    else
                    {
                        throw new Exception("sequential curves not connected in composite curve");
                    }                   
                }
            }
            return coedgeList;
        }

        private IfcTrimmingSelect GetTrimmingValue(IfcTrimmingPreference pref, IfcTrimmingSelect[] values)
        {
            // Returns the first trimming value of the preferred kind. If the preference is neither
            // kind, or no value of that kind exists, the first value is used whatever it is, so at
            // least one value must be present.
            if (pref == IfcTrimmingPreference.CARTESIAN)
            {
                for (int i = 0; i < values.Length; ++i)
                {
                    if (values[i] is IfcCartesianPoint)
                        return values[i];
                }
            }
            else if (pref == IfcTrimmingPreference.PARAMETER)
            {
                for (int i = 0; i < values.Length; ++i)
                {
                    if (values[i] is IfcParameterValue)
                        return values[i];
                }
            }

            return values[0];
        }

        /// <summary>
        /// Converts an IfcProfileDef to an AC.shared.Geometry.SolidModel.Face.
        /// </summary>
        private Face ConvertProfileDef(IfcProfileDef pd)
        {
            // A missing profile raises a NullReferenceException carrying a message, which the
            // element loop logs with the element's GlobalId.
            if (pd == null)
                throw new NullReferenceException("missing profile definition in swept area solid");

            Face face = null;
            // Parameterised profiles are built by Construct in their own local frame and then
            // moved by Position. Named hollow rectangle, hollow circle, I, T, L and U profiles are
            // also added to the model's profile list, with dimensions in internal units.
            if (pd is IfcParameterizedProfileDef)
            {
                // The name is recorded for ConvertElement's ProfileDefName and may be cleared
                // again below.
                if (pd.ProfileName.HasValue)
                    mProfileDefName = pd.ProfileName.Value.Value;

                IfcParameterizedProfileDef parameterizedProfileDef = pd as IfcParameterizedProfileDef;
                if (parameterizedProfileDef is IfcRectangleHollowProfileDef)
                {
                    IfcRectangleHollowProfileDef rhp = parameterizedProfileDef as IfcRectangleHollowProfileDef;

                    // All section dimensions are lengths and go through mLengthFactor; optional
                    // fillet radii default to 0.
                    double xDim = ConvertLengthMeasure(rhp.XDim.Value);
                    double yDim = ConvertLengthMeasure(rhp.YDim.Value);
                    double wallThickness = ConvertLengthMeasure(rhp.WallThickness.Value);

                    double innerFilletRadius = 0;
                    if (rhp.InnerFilletRadius.HasValue)
                    {
                        innerFilletRadius = ConvertLengthMeasure(rhp.InnerFilletRadius.Value.Value);
                    }

                    double outerFilletRadius = 0;
                    if (rhp.OuterFilletRadius.HasValue)
                    {
                        outerFilletRadius = ConvertLengthMeasure(rhp.OuterFilletRadius.Value.Value);
                    }

                    // Construct fills face through the out parameter; the catalog entry below
                    // reuses the same converted numbers.
                    Construct.MakeRectangleHollowFace(xDim, yDim, wallThickness, innerFilletRadius, outerFilletRadius, out face);

                    if (rhp.ProfileName.HasValue)
                    {
                        if (!string.IsNullOrEmpty(rhp.ProfileName.Value.Value))
                        {
                            // A catalog entry is made only for a non-empty name, so unnamed
                            // sections produce geometry only.
                            RHSProfile rhsProfile = new RHSProfile(rhp.ProfileName.Value.Value);
                            rhsProfile.Height = yDim;
                            rhsProfile.Width = xDim;
                            rhsProfile.Thickness = wallThickness;
                            rhsProfile.InnerFilletRadius = innerFilletRadius;
                            rhsProfile.OuterFilletRadius = outerFilletRadius;
                            mModel.AddProfile(rhsProfile);
                        }
                    }
                }
                else if (parameterizedProfileDef is IfcRectangleProfileDef)
                {
                    IfcRectangleProfileDef rp = parameterizedProfileDef as IfcRectangleProfileDef;
                    double xDim = ConvertLengthMeasure(rp.XDim.Value);
                    double yDim = ConvertLengthMeasure(rp.YDim.Value);
                    // A plain rectangle makes geometry only and is not added to the profile list.
                    Construct.MakeRectangleFace(xDim, yDim, out face);
                }
                else if (parameterizedProfileDef is IfcCircleHollowProfileDef)
                {
                    IfcCircleHollowProfileDef chp = parameterizedProfileDef as IfcCircleHollowProfileDef;
                    double radius = ConvertLengthMeasure(chp.Radius.Value);
                    double wallThickness = ConvertLengthMeasure(chp.WallThickness.Value);
                    // Hollow circles use the outer radius and wall thickness; the catalog entry
                    // stores the same two values.
                    Construct.MakeCircleHollowFace(radius, wallThickness, out face);

                    if (chp.ProfileName.HasValue)
                    {
                        if (!string.IsNullOrEmpty(chp.ProfileName.Value.Value))
                        {
                            CHSProfile chsProfile = new CHSProfile(chp.ProfileName.Value.Value);
                            chsProfile.OuterRadius = radius;
                            chsProfile.Thickness = wallThickness;
                            mModel.AddProfile(chsProfile);
                        }
                    }
                }
                else if (parameterizedProfileDef is IfcCircleProfileDef)
                {
                    IfcCircleProfileDef cp = parameterizedProfileDef as IfcCircleProfileDef;
                    double radius = ConvertLengthMeasure(cp.Radius.Value);
                    Construct.MakeCircleFace(radius, out face);
                }
                else if (parameterizedProfileDef is IfcIShapeProfileDef)
                {
                    IfcIShapeProfileDef ips = parameterizedProfileDef as IfcIShapeProfileDef;

                    double filletRadius = 0;
                    if (ips.FilletRadius.HasValue)
                    {
                        filletRadius = ConvertLengthMeasure(ips.FilletRadius.Value.Value);
                    }

                    double depth = ConvertLengthMeasure(ips.OverallDepth.Value);
                    double width = ConvertLengthMeasure(ips.OverallWidth.Value);
                    double flangeThickness = ConvertLengthMeasure(ips.FlangeThickness.Value);
                    double webThickness = ConvertLengthMeasure(ips.WebThickness.Value);

                    Construct.MakeIShapeFace(depth, width, flangeThickness, webThickness, filletRadius, 0.0, 0.0, ref face);

                    if (ips.ProfileName.HasValue)
                    {
                        if (!string.IsNullOrEmpty(ips.ProfileName.Value.Value))
                        {
                            Profiles.IProfile iProfile = new Profiles.IProfile(ips.ProfileName.Value.Value);
                            iProfile.Depth = depth;
                            iProfile.Width = width;
                            iProfile.FlangeThickness = flangeThickness;
                            iProfile.WebThickness = webThickness;
                            iProfile.FilletRadius = filletRadius;
                            mModel.AddProfile(iProfile);
                        }
                    }
                }
                else if (parameterizedProfileDef is IfcEllipseProfileDef)
                {
                    string.Format("Not yet implemented {0} in ConvertProfileDef", parameterizedProfileDef.GetType().Name);
                }
                else if (parameterizedProfileDef is IfcTShapeProfileDef)
                {
                    IfcTShapeProfileDef tString = parameterizedProfileDef as IfcTShapeProfileDef;
                    double depth = ConvertLengthMeasure(tString.Depth.Value);
                    double flangeWidth = ConvertLengthMeasure(tString.FlangeWidth.Value);
                    double webThickness = ConvertLengthMeasure(tString.WebThickness.Value);
                    double flangeThickness = ConvertLengthMeasure(tString.FlangeThickness.Value);

                    double filletRadius = 0;
                    if (tString.FilletRadius.HasValue)
                        filletRadius = ConvertLengthMeasure(tString.FilletRadius.Value.Value);
                    double flangeEdgeRadius = 0;
                    if (tString.FlangeEdgeRadius.HasValue)
                        flangeEdgeRadius = ConvertLengthMeasure(tString.FlangeEdgeRadius.Value.Value);
                    double webEdgeRadius = 0;
                    if (tString.WebEdgeRadius.HasValue)
                        webEdgeRadius = ConvertLengthMeasure(tString.WebEdgeRadius.Value.Value);

                    double webSlope = 0;
                    if (tString.WebSlope.HasValue)
                        webSlope = Math.Tan(tString.WebSlope.Value.Value * mPlaneAngleFactor * Math.PI / 180.0);
                    double flangeSlope = 0;
                    if (tString.FlangeSlope.HasValue)
                        flangeSlope = Math.Tan(tString.FlangeSlope.Value.Value * mPlaneAngleFactor * Math.PI / 180.0);

                    // Optional radii and slopes that are absent are passed as 0.
                    Construct.MakeTShapeFace(depth, flangeWidth, webThickness, flangeThickness, filletRadius, flangeEdgeRadius, webEdgeRadius, webSlope, flangeSlope, ref face);

                    if (tString.ProfileName.HasValue)
                    {
                        if (!string.IsNullOrEmpty(tString.ProfileName.Value.Value))
                        {
                            Profiles.TProfile tProfile = new Profiles.TProfile(tString.ProfileName.Value.Value);
                            tProfile.Depth = depth;
                            tProfile.FlangeWidth = flangeWidth;
                            tProfile.WebThickness = webThickness;
                            tProfile.FlangeThickness = flangeThickness;
                            tProfile.FilletRadius = filletRadius;
                            tProfile.FlangeEdgeRadius = flangeEdgeRadius;
                            tProfile.FlangeSlope = flangeSlope;
                            mModel.AddProfile(tProfile);
                        }
                    }
                }
                else if (parameterizedProfileDef is IfcLShapeProfileDef)
                {
                    IfcLShapeProfileDef lushape = parameterizedProfileDef as IfcLShapeProfileDef;
                    double depth = ConvertLengthMeasure(lushape.Depth.Value);
                    // Width defaults to depth, so an L without Width has equal legs; for example,
                    // depth 100 gives a 100 × 100 angle.
                    double width = depth;

                    if (lushape.Width.HasValue)
                        width = ConvertLengthMeasure(lushape.Width.Value.Value);

                    double thickness = ConvertLengthMeasure(lushape.Thickness.Value);

                    double filletRadius = 0;
                    if (lushape.FilletRadius.HasValue)
                        filletRadius = ConvertLengthMeasure(lushape.FilletRadius.Value.Value);
                    double edgeRadius = 0;
                    if (lushape.EdgeRadius.HasValue)
                        edgeRadius = ConvertLengthMeasure(lushape.EdgeRadius.Value.Value);

                    double legSlope = 0;
                    if (lushape.LegSlope.HasValue)
                        legSlope = Math.Tan((lushape.LegSlope.Value.Value * mPlaneAngleFactor) * Math.PI / 180.0);

                    // The leg slope is passed as the tangent computed above, not as an angle.
                    Construct.MakeLShapeFace(depth, width, thickness, filletRadius, edgeRadius, legSlope, ref face);

                    if (lushape.ProfileName.HasValue)
                    {
                        if (!string.IsNullOrEmpty(lushape.ProfileName.Value.Value))
                        {
                            Profiles.LProfile lProfile = new Profiles.LProfile(lushape.ProfileName.Value.Value);
                            lProfile.Depth = depth;
                            lProfile.Width = width;
                            lProfile.Thickness = thickness;
                            lProfile.FilletRadius = filletRadius;
                            lProfile.EdgeRadius = edgeRadius;
                            lProfile.LegSlope = legSlope;
                            mModel.AddProfile(lProfile);
                        }
                    }
                }
                else if (parameterizedProfileDef is IfcUShapeProfileDef)
                {
                    IfcUShapeProfileDef upd = parameterizedProfileDef as IfcUShapeProfileDef;
                    double depth = ConvertLengthMeasure(upd.Depth.Value);
                    double flangeWidth = ConvertLengthMeasure(upd.FlangeWidth.Value);
                    double webThickness = ConvertLengthMeasure(upd.WebThickness.Value);
                    double flangeThickness = ConvertLengthMeasure(upd.FlangeThickness.Value);

                    double filletRadius = 0;
                    if (upd.FilletRadius.HasValue)
                        filletRadius = ConvertLengthMeasure(upd.FilletRadius.Value.Value);

                    double edgeRadius = 0;
                    if (upd.EdgeRadius.HasValue)
                        edgeRadius = ConvertLengthMeasure(upd.EdgeRadius.Value.Value);

                    double flangeSlope = 0;
                    if (upd.FlangeSlope.HasValue)
                        flangeSlope = Math.Tan((upd.FlangeSlope.Value.Value * mPlaneAngleFactor) * Math.PI / 180.0);

                    // The U shape takes the same kind of slope gradient as the T and L shapes.
                    Construct.MakeUShapeFace(depth, flangeWidth, webThickness, flangeThickness, filletRadius, edgeRadius, flangeSlope, ref face);

                    if (upd.ProfileName.HasValue)
                    {
                        if (!string.IsNullOrEmpty(upd.ProfileName.Value.Value))
                        {
                            Profiles.UProfile lProfile = new Profiles.UProfile(upd.ProfileName.Value.Value);
                            lProfile.FlangeWidth = flangeWidth;
                            lProfile.Depth = depth;
                            lProfile.WebThickness = webThickness;
                            lProfile.FlangeThickness = flangeThickness;
                            lProfile.FilletRadius = filletRadius;
                            lProfile.EdgeRadius = edgeRadius;
                            lProfile.FlangeSlope = flangeSlope;
                            mModel.AddProfile(lProfile);
                        }
                    }
                }
                else if (parameterizedProfileDef is IfcCShapeProfileDef)
                {
                    IfcCShapeProfileDef cshape = parameterizedProfileDef as IfcCShapeProfileDef;
                    double depth = ConvertLengthMeasure(cshape.Depth.Value);
                    double width = ConvertLengthMeasure(cshape.Width.Value);
                    double wallThickness = ConvertLengthMeasure(cshape.WallThickness.Value);
                    double girth = ConvertLengthMeasure(cshape.Girth.Value);

                    double radius = 0;
                    if (cshape.InternalFilletRadius.HasValue)
                        radius = ConvertLengthMeasure(cshape.InternalFilletRadius.Value.Value);

                    // The C shape adds its girth (lip length) and uses only the internal fillet
                    // radius; no catalog entry is made.
                    Construct.MakeCShapeFace(depth, width, wallThickness, girth, radius, out face);
                }
                else
                    string.Format("Not yet implemented {0} in ConvertProfileDef", parameterizedProfileDef.GetType().Name);

                // Position is applied only after the shape is built, so every Construct call works
                // in profile-local coordinates.
                CoordinateSystem cs = ConvertAxis2Placement(parameterizedProfileDef.Position);
                Transform.LocalToGlobal(face, cs);

                // The profile name is kept only when the profile sits at its own origin with
                // unrotated axes. Any offset or rotation clears it, so the element then gets no
                // ProfileDefName.
                if ((cs.Origin != Vector3.Zero) ||
                    (cs.AxisX != Vector3.XAxis) ||
                    (cs.AxisY != Vector3.YAxis))
                {
                    mProfileDefName = null;
                }
            }
            else if (pd is IfcArbitraryClosedProfileDef)
            {
                IfcArbitraryClosedProfileDef acpd = pd as IfcArbitraryClosedProfileDef;
                // The outer curve is converted as an outer loop and each inner curve as a hole.
                // The face lies on the XY plane through the origin, the profile's own frame.
                Loop outerLoop = ConvertCurveToLoop(acpd.OuterCurve, true);

                if (acpd is IfcArbitraryProfileDefWithVoids)
                {
                    IfcArbitraryProfileDefWithVoids apdwv = acpd as IfcArbitraryProfileDefWithVoids;
                    List<Loop> loopList = new List<Loop>();
                    loopList.Add(outerLoop);
                    foreach (IfcCurve curve in apdwv.InnerCurves)
                    {
                        Loop innerLoop = ConvertCurveToLoop(curve, false);
                        loopList.Add(innerLoop);
                    }

                    face = new Face(new TALLENEX.Shared.Geometry.SolidModel.Plane(Vector3.Zero, Vector3.ZAxis), loopList.ToArray());
                }
                else
                {
                    face = new Face(new TALLENEX.Shared.Geometry.SolidModel.Plane(Vector3.Zero, Vector3.ZAxis), new Loop[] { outerLoop });
                }
            }
            else if (pd is IfcCenterLineProfileDef)
            {
                IfcCenterLineProfileDef cplp = pd as IfcCenterLineProfileDef;

                if (cplp.Curve is IfcPolyline)
                {
                    // The centre-line polyline is thickened into one closed loop by Construct,
                    // using the converted thickness.
                    Vector2[] pts = ConvertPolyline(cplp.Curve as IfcPolyline);
                    Loop pFace = null;
                    Construct.MakeThickPolylineLoop(pts, ConvertLengthMeasure(cplp.Thickness.Value), out pFace);
                    face = new Face(new TALLENEX.Shared.Geometry.SolidModel.Plane(Vector3.Zero, Vector3.ZAxis), new Loop[] { pFace });
                }
                else
                {
                    string.Format("Not yet implemented {0} curve for IfcCenterLineProfileDef in ConvertProfileDef",
                        cplp.Curve.GetType().Name);
                }
            }
            else if (pd is IfcDerivedProfileDef)
            {
                IfcDerivedProfileDef dpd = pd as IfcDerivedProfileDef;
                // The parent profile is converted by recursion, then the operator matrix is
                // applied to the finished face.
                face = ConvertProfileDef(dpd.ParentProfile);
                Matrix4 tMatrix = ConvertCartesianTransformationOperator(dpd.Operator);
                face.Transform(tMatrix);
            }
            else if (pd is IfcCompositeProfileDef)
            {
                IfcCompositeProfileDef compositeProfileDef = pd as IfcCompositeProfileDef;

                // Loops of all sub-profiles are gathered into one face on the XY plane. Each
                // sub-profile is converted on its own and can register catalog entries and set the
                // profile name along the way.
                List<Loop> loopList = new List<Loop>();
                foreach (IfcProfileDef pd2 in compositeProfileDef.Profiles)
                {
                    Face face2 = ConvertProfileDef(pd2);
                    loopList.AddRange(face2.LoopList);
                }

                face = new Face( new TALLENEX.Shared.Geometry.SolidModel.Plane(Vector3.Zero, Vector3.ZAxis), loopList.ToArray());
            }

            else
                string.Format("Not yet implemented {0} in ConvertProfileDef", pd.GetType().Name);

            // Profile kinds not handled leave face null; ConvertExtrudedAreaSolid and
            // ConvertRevolvedAreaSolid then return null.
            return face;
        }

        /// <summary>
        /// Converts an IfcCurve to an AC.shared.Geometry.SolidModel.Loop.
        /// </summary>
        private Loop ConvertCurveToLoop(IfcCurve curve, bool isOuter)
        {
            // Polylines are read as 2D points and reversed when needed, so an outer loop runs
            // counter-clockwise and an inner loop clockwise. Composite curves and circles keep
            // their own direction, and isOuter is not applied to them. Other curve types give
            // null.
            Loop loop = null;
            if (curve is IfcPolyline)
            {
                IfcPolyline ifcPolyLine = curve as IfcPolyline;
                Vector2[] vertices = new Vector2[ifcPolyLine.Points.Length];

                for (int i = 0; i < ifcPolyLine.Points.Length; ++i)
                {
                    vertices[i] = ConvertCartesianPoint2(ifcPolyLine.Points[i]);
                }

                if (isOuter && Functions.IsClockwise(vertices))
                {
                    vertices = vertices.Reverse().ToArray();
                }
                else if (!isOuter && !Functions.IsClockwise(vertices))
                {
                    vertices = vertices.Reverse().ToArray();
                }
                
                Construct.MakePolygonLoop(vertices, ref loop);
            }
            else if (curve is IfcCompositeCurve)
            {
                IfcCompositeCurve ifcCompositeCurve = curve as IfcCompositeCurve;
                // Composite curves are converted with connectEdges set, so their segments share
                // vertices and must close within the snapping distance.
                List<Coedge> coedgeList = ConvertCompositeCurve(ifcCompositeCurve, true);

                loop = new Loop(coedgeList.ToArray());
            }
            else if (curve is IfcCircle)
            {
                IfcCircle ifcCircle = (IfcCircle)curve;
                // A circle is built at the origin, moved to the circle's placement, and its first
                // loop taken as the result.
                CoordinateSystem cs = ConvertAxis2Placement(ifcCircle.Position);
                Face face;
                Construct.MakeCircleFace(ConvertLengthMeasure(ifcCircle.Radius.Value), out face);
                Transform.LocalToGlobal(face, cs);
                loop = face.LoopList.First();
            }
            return loop;
        }

        /// <summary>
        /// Converts an IfcExtrudedAreaSolid to an AC.shared.Geometry.SolidModel.BrepSolid.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertExtrudedAreaSolid(IfcExtrudedAreaSolid eas)
        {
            // The profile face is swept along the direction scaled by the depth, in profile
            // coordinates. For example, a depth of 3 in a metre file along (0,0,1) sweeps by
            // (0,0,3000).
            BrepSolid solid = null;

            Face baseface = ConvertProfileDef(eas.SweptArea);
            if (baseface != null)
            {
                CoordinateSystem cs = ConvertAxis2Placement(eas.Position);
                Vector3 extrudedDir = ConvertDirection(eas.ExtrudedDirection);

                Vector3 sweepPath = ConvertLengthMeasure(eas.Depth.Value) * extrudedDir;

                Sweep.SweepFace(baseface, sweepPath, out solid);

                // Position is not applied to the solid but returned as the item matrix, for
                // ConvertRepresentation and ConvertElement to compose.
                return new Tuple<BrepSolid, Matrix4?>(solid,  cs);
            }

            return null;
        }

        /// <summary>
        /// Converts an IfcCartesianTansformationOperator to an AC.shared.Geometry.Matrix4.
        /// </summary>
        private Matrix4 ConvertCartesianTransformationOperator(IfcCartesianTransformationOperator cto)
        {
            // The rotation changes only when both Axis1 and Axis2 are given, with Z taken from
            // their product. The scale is a plain ratio, not unit-converted, and is used on all
            // three axes, while the origin is a length and is converted.
            Matrix3 axes = Matrix3.Identity;
            if (cto.Axis1 != null && cto.Axis2 != null)
            {
                Vector3 axisX = ConvertDirection(cto.Axis1);
                Vector3 axisY = ConvertDirection(cto.Axis2);
                Vector3 axisZ = axisX * axisY;
                axes = Matrix3.AxesRotation(axisX, axisY, axisZ);
            }

            double scale = 1.0;
            if (cto.Scale.HasValue == true)
                scale = cto.Scale.Value;

            Vector3 origin = ConvertCartesianPoint3(cto.LocalOrigin);
            return Matrix4.ComposeMatrix(axes, new Vector3(scale, scale, scale), origin);
        }

        /// <summary>
        /// Converts an IFCMappedItem to an AC.shared.Geometry.SolidModel.BrepSolid.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertMappedItem(IfcMappedItem mappedItem)
        {
            // Mapped geometry is defined relative to MappingOrigin, so the item matrix is the
            // target times the inverse of the origin. The mapped representation's own matrix goes
            // on the right so it applies first. For example, an origin at (100,0,0) and a target
            // at (500,0,0), both without rotation or scale, move the body by (400,0,0).
            Tuple<BrepSolid, Matrix4?> body = null;

            if (mappedItem.MappingSource.MappedRepresentation != null)
            {
                CoordinateSystem originCS = ConvertAxis2Placement(mappedItem.MappingSource.MappingOrigin);
                Matrix4 targetMatrix = ConvertCartesianTransformationOperator(mappedItem.MappingTarget);

                // Converting the mapped representation also appends its item type names and may
                // set mCurrentColor.
                body = ConvertRepresentation(mappedItem.MappingSource.MappedRepresentation);

                Matrix4 originMatrix = originCS;
                Matrix4 invMatrix;
                // If the origin frame cannot be inverted, the mapped body keeps its own matrix and
                // the target is not applied.
                if (originMatrix.GetInverseAffine(out invMatrix))
                {
                    Matrix4 itemMatrix = targetMatrix * invMatrix;
                    if (body.Item2 != null)
                        itemMatrix *= body.Item2.Value;
                    body = new Tuple<BrepSolid, Matrix4?>(body.Item1, itemMatrix);
                }
            }

            return body;
        }

        /// <summary>
        /// Converts an IfcRevolvedAreaSolid to an AC.shared.Geometry.SolidModel.BrepSolid.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertRevolvedAreaSolid(IfcRevolvedAreaSolid ras)
        {
            // The profile is revolved about an axis given in profile coordinates. The angle is
            // converted to degrees, so π/2 radians becomes 90, and the Position is returned as the
            // item matrix rather than applied.
            Face face = ConvertProfileDef(ras.SweptArea);

            if (face != null)
            {
                Vector3 axisPoint = ConvertCartesianPoint3(ras.Axis.Location);
                Vector3 axisDirection = ConvertDirection(ras.Axis.Axis);

                BrepSolid brepSolid = null;

                // actually a toroid if angle is greater than 360 degrees
                Sweep.RevolveFace(face, axisPoint, axisDirection, mPlaneAngleFactor * ras.Angle.Value, out brepSolid);

                CoordinateSystem csAxis2 = ConvertAxis2Placement(ras.Position);
                return new Tuple<BrepSolid, Matrix4?>(brepSolid, csAxis2);
            }

            return null;
        }

        /// <summary>
        /// Converts an IfcBooleanOperand to an AC.shared.Geometry.SolidModel.BrepSolid.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertBooleanOperand(IfcBooleanOperand bo)
        {
            // The operand's colour, if any, is set before dispatch, so nested operands can
            // overwrite it in turn.
            if (bo is IfcRepresentationItem)
            {
                IfcRepresentationItem ri = bo as IfcRepresentationItem;
                Color itemColor;
                if (mRepItemColorMap.TryGetValue(ri, out itemColor))
                {
                    mCurrentColor = itemColor;
                }
            }

            if (bo is IfcFacetedBrep)
                return ConvertFacetedBrep(bo as IfcFacetedBrep);
            else if (bo is IfcExtrudedAreaSolid)
                return ConvertExtrudedAreaSolid(bo as IfcExtrudedAreaSolid);
            else if (bo is IfcBooleanResult)
                return ConvertBooleanResult(bo as IfcBooleanResult);
            else if (bo is IfcSurfaceCurveSweptAreaSolid)
                return ConvertSurfaceCurveSweptAreaSolid(bo as IfcSurfaceCurveSweptAreaSolid);
            else if (bo is IfcPolygonalBoundedHalfSpace)
                return null;
            else if (bo is IfcHalfSpaceSolid)
                return null;

            string.Format("Not yet implemented {0} in ConvertBooleanOperand", bo.GetType().Name);
            return null;
        }

        /// <summary>
        /// Converts an IfcBooleanResult.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertBooleanResult(IfcBooleanResult br)
        {
            // The result keeps only the first operand's body. Converting the second operand still
            // updates mCurrentColor when that operand has a colour.
            Tuple<BrepSolid, Matrix4?> body1 = ConvertBooleanOperand(br.FirstOperand);
            ConvertBooleanOperand(br.SecondOperand);
            return body1;
        }

        /// <summary>
        /// Returns coedges that are not joined to each other. A polyline gives one forward coedge
        /// per segment with fresh vertices, and unhandled curve types give null.
        /// </summary>
        private List<Coedge> ConvertCurveToCoedgeList(IfcCurve c)
        {
            List<Coedge> coedgeList = null;

            if (c is IfcCompositeCurve)
            {
                coedgeList = ConvertCompositeCurve(c as IfcCompositeCurve, false);
            }
            else if (c is IfcTrimmedCurve)
            {
                coedgeList = new List<Coedge>();
                Edge edge = ConvertTrimmedCurve(c as IfcTrimmedCurve);
                coedgeList.Add(new Coedge(null, edge, Coedge.Direction.Forward));
            }
            else if (c is IfcPolyline)
            {
                coedgeList = new List<Coedge>();
                IfcPolyline pline = c as IfcPolyline;
                for (int i = 0; i < (pline.Points.Length - 1); ++i)
                {
                    Vertex startVertex = new Vertex(ConvertCartesianPoint3(pline.Points[i]));
                    Vertex endVertex = new Vertex(ConvertCartesianPoint3(pline.Points[i + 1]));
                    Edge edge = new Edge(startVertex, endVertex);

                    TALLENEX.Shared.Geometry.SolidModel.Coedge ce = new TALLENEX.Shared.Geometry.SolidModel.Coedge(null, edge, TALLENEX.Shared.Geometry.SolidModel.Coedge.Direction.Forward);
                    coedgeList.Add(ce);
                }
            }
            else
                string.Format("Not yet implemented {0} in ConvertCurveToCoedgeList", c.GetType().Name);

            return coedgeList;
        }

        private Vector2[] ConvertPolyline(IfcPolyline p)
        {
            // Only x and y are read, scaled to internal length units.
            Vector2[] pts = new Vector2[p.Points.Length];
            for (int i = 0; i < p.Points.Length; ++i)
            {
                pts[i] = ConvertCartesianPoint2(p.Points[i]);
            }
            return pts;
        }

        /// <summary>
        /// Converts an IfcSweptDiskSolid to an AC.shared.Geometry.SolidModel.BrepSolid.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertSweptDiskSolid(IfcSweptDiskSolid sds)
        {
            // A circle of the given radius is swept along the directrix coedges; no matrix is
            // returned.
            BrepSolid brepSolid = null;

            List<Coedge> pathList = ConvertCurveToCoedgeList(sds.Directrix);

            Face crossSection = null;
            Construct.MakeCircleFace(ConvertLengthMeasure(sds.Radius.Value), out crossSection);

            Sweep.SweepAlongPaths(crossSection, pathList, ref brepSolid);

            return new Tuple<BrepSolid,Matrix4?>(brepSolid, null);
        }

        private CoordinateSystem ConvertPlaneToCoordinateSystem(IfcPlane p)
        {
            return ConvertAxis2Placement(p.Position);
        }

        private Tuple<BrepSolid, Matrix4?> ConvertSurfaceCurveSweptAreaSolid(IfcSurfaceCurveSweptAreaSolid scsas)
        {
            BrepSolid brepSolid = null;
            
            // Only planar reference surfaces are swept. A polyline directrix is read as 2D points
            // lifted to z = 0.
            Face sectionFace = ConvertProfileDef(scsas.SweptArea);
            List<Coedge> path = null;

            if (scsas.ReferenceSurface is IfcPlane)
            {
                ConvertPlaneToCoordinateSystem(scsas.ReferenceSurface as IfcPlane);

                if (scsas.Directrix is IfcPolyline)
                {
                    Vector2[] pts = ConvertPolyline(scsas.Directrix as IfcPolyline);
                    path = new List<Coedge>();
                    Vertex prevVertex = null;
                    // Each new vertex is shared with the previous edge, so the path is connected;
                    // for example, points A, B, C give edges A–B and B–C sharing B.
                    for (int i = 0; i < pts.Length; ++i)
                    {
                        Vertex currVertex = new Vertex(new Vector3(pts[i], 0.0));

                        if (prevVertex != null)
                        {
                            Edge edge = new Edge(prevVertex, currVertex);

                            path.Add(new Coedge(null, edge, Coedge.Direction.Forward));
                        }
                        prevVertex = currVertex;
                    }

                    Sweep.SweepAlongPaths(sectionFace, path, ref brepSolid);
                }
                else if (scsas.Directrix is IfcTrimmedCurve)
                {
                    // A trimmed directrix becomes a single forward coedge as the whole path.
                    Edge edge = ConvertTrimmedCurve(scsas.Directrix as IfcTrimmedCurve);

                    Coedge ce = new Coedge(null, edge, Coedge.Direction.Forward);

                    path = new List<Coedge>();
                    path.Add(ce);

                    Sweep.SweepAlongPaths(sectionFace, path, ref brepSolid);
                }
                else
                    string.Format("Not yet implemented {0} in ConvertSurfaceCurveSweptAreaSolid", scsas.Directrix.GetType().Name);
            }
            else
                string.Format("Not yet implemented {0} in ConvertSurfaceCurveSweptAreaSolid", scsas.ReferenceSurface.GetType().Name);

            // A tuple is returned even when no solid was made; ConvertElement then raises its
            // conversion failure, since Item1 is null.
            return new Tuple<BrepSolid,Matrix4?>(brepSolid, null);
        }

        /// <summary>
        /// Converts an IfcRepresentationItem to an AC.shared.Geometry.SolidModel.BrepSolid.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertRepresentationItem(IfcRepresentationItem ri)
        {
            // Each converted kind appends its type name and a dot, nested items first. For
            // example, a mapped item wrapping an extrusion yields
            // "IfcExtrudedAreaSolid.IfcMappedItem.".
            Tuple<BrepSolid, Matrix4?> item = null;

            if (ri is IfcFacetedBrep)
            {
                item = ConvertFacetedBrep(ri as IfcFacetedBrep);
                mRepresentationType += "IfcFacetedBrep.";
            }
            else if (ri is IfcFaceBasedSurfaceModel)
            {
                item = ConvertFaceBasedSurfaceModel(ri as IfcFaceBasedSurfaceModel);
                mRepresentationType += "IfcFaceBasedSurfaceModel.";
            }
            else if (ri is IfcShellBasedSurfaceModel)
            {
                item = ConvertShellBasedSurfaceModel(ri as IfcShellBasedSurfaceModel);
                mRepresentationType += "IfcShellBasedSurfaceModel.";
            }
            else if (ri is IfcExtrudedAreaSolid)
            {
                item = ConvertExtrudedAreaSolid(ri as IfcExtrudedAreaSolid);
                mRepresentationType += "IfcExtrudedAreaSolid.";
            }
            else if (ri is IfcMappedItem)
            {
                item = ConvertMappedItem(ri as IfcMappedItem);
                mRepresentationType += "IfcMappedItem.";
            }
            else if (ri is IfcRevolvedAreaSolid)
            {
                item = ConvertRevolvedAreaSolid(ri as IfcRevolvedAreaSolid);
                mRepresentationType += "IfcRevolvedAreaSolid.";
            }
            else if (ri is IfcBooleanResult)
            {
                item = ConvertBooleanResult(ri as IfcBooleanResult);
                mRepresentationType += "IfcBooleanResult.";
            }
            else if (ri is IfcSweptDiskSolid)
            {
                item = ConvertSweptDiskSolid(ri as IfcSweptDiskSolid);
                mRepresentationType += "IfcSweptDiskSolid.";
            }
            else if (ri is IfcSurfaceCurveSweptAreaSolid)
            {
                item = ConvertSurfaceCurveSweptAreaSolid(ri as IfcSurfaceCurveSweptAreaSolid);
                mRepresentationType += "IfcSurfaceCurveSweptAreaSolid.";
            }
            else
                string.Format("Not yet implemented {0} in ConvertRepresentationItem", ri.GetType().Name);

            // The colour lookup runs after conversion, so this item's colour overrides one set by
            // items inside it. With several items, the last one that has a colour wins.
            Color itemColor;
            if (mRepItemColorMap.TryGetValue(ri, out itemColor))
            {
                mCurrentColor = itemColor;
            }

            return item;
        }

        /// <summary>
        /// Converts an IfcRepresentation to an AC.shared.Geometry.SolidModel.BrepSolid.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertRepresentation(IfcRepresentation r)
        {
            // Items that converted to null are dropped before merging.
            List<Tuple<BrepSolid, Matrix4?>> bodyList = new List<Tuple<BrepSolid, Matrix4?>>();
            foreach (IfcRepresentationItem ri in r.Items)
            {
                Tuple<BrepSolid, Matrix4?> item = ConvertRepresentationItem(ri);
                if (item != null)
                    bodyList.Add(item);
            }

            if (bodyList.Count == 1)
            {
                return bodyList[0];
            }
            else if (bodyList.Count > 1)
            {                
                // Further items are merged into the first item's solid. Each further solid is
                // brought into the first item's frame by the inverse of the first matrix times its
                // own matrix, then its lumps are moved into the first solid.
                Tuple<BrepSolid, Matrix4?> firstItem = bodyList[0];
                BrepSolid solid = firstItem.Item1;
                Matrix4? matrix = firstItem.Item2;

                for (int i = 1; i < bodyList.Count; ++i)
                {
                    Tuple<BrepSolid, Matrix4?> nextItem = bodyList[i];
                    BrepSolid nextSolid = nextItem.Item1;
                    Matrix4? nextMatrix = nextItem.Item2;

                    Matrix4? combinedMatrix = null;

                    if (matrix != null)
                    {
                        Matrix4 matrixInv;
                        if (matrix.Value.GetInverseAffine(out matrixInv))
                        {
                            if (nextMatrix != null)
                            {
                                combinedMatrix = matrixInv * nextMatrix.Value;
                            }
                            else
                            {
                                combinedMatrix = matrixInv;
                            }
                        }
                    }
                    else
                    {
                        // If the first item has no matrix, the next item's own matrix (possibly
                        // none) is applied directly. If the first matrix cannot be inverted,
                        // nothing is applied before the lumps are moved.
                        combinedMatrix = nextMatrix;
                    }
                    if (combinedMatrix != null)
                    {
                        nextSolid.Transform(combinedMatrix.Value);
                    }

                    solid.MoveLumps(nextSolid);
                }

                // The first item's tuple is returned with its matrix, so ConvertElement applies
                // that matrix to all merged lumps.
                return firstItem;
            }
            // A representation with no convertible items gives null.
            return null;
        }

        /// <summary>
        /// Chooses the product representation to convert to an AC.shared.Geometry.SolidModel.BrepSolid.
        /// </summary>
        private IfcRepresentation ChooseRepresentation(IfcProductRepresentation pr)
        {
            // Each representation is ranked by the type table below, and the highest rank wins,
            // the earlier one on ties. Within one representation, each listed item type overwrites
            // the rank, so it reflects the last such item. For example, an axis polyline (2) and a
            // body extrusion (12) pick the body.
            IfcRepresentation chosenRepresentation = null;
            int chosenRank = -1;

            for (int repIdx = 0; repIdx < pr.Representations.Length; ++repIdx)
            {
                int rank = 0;
                for (int iIdx = 0; iIdx < pr.Representations[repIdx].Items.Length; ++iIdx)
                {
                    IfcRepresentationItem item = pr.Representations[repIdx].Items[iIdx];

                    if (item is IfcExtrudedAreaSolid)
                    {
                        rank = 12;
                    }
                    else if (item is IfcFacetedBrep)
                    {
                        rank = 10;
                    }
                    else if (item is IfcShellBasedSurfaceModel)
                    {
                        rank = 9;
                    }
                    else if (item is IfcFaceBasedSurfaceModel)
                    {
                        rank = 9;
                    }
                    else if (item is IfcRevolvedAreaSolid)
                    {
                        rank = 7;
                    }
                    else if (item is IfcSweptDiskSolid)
                    {
                        rank = 7;
                    }
                    else if (item is IfcBooleanClippingResult)
                    {
                        rank = 6;
                    }
                    else if (item is IfcMappedItem)
                    {
                        rank = 5;
                    }
                    else if (item is IfcSurfaceCurveSweptAreaSolid)
                    {
                        rank = 4;
                    }
                    else if (item is IfcGeometricSet)
                    {
                        // Geometric sets and polylines are ranked, but ConvertRepresentationItem
                        // has no branch for them. An element whose best representation holds only
                        // these ends in the conversion failure exception.
                        rank = 3;
                    }
                    else if (item is IfcPolyline)
                    {
                        rank = 2;
                    }
                }
                // A representation with no listed items still scores 0, above the starting −1, so
                // one is chosen whenever the list is non-empty.
                if (rank > chosenRank)
                {
                    chosenRank = rank;
                    chosenRepresentation = pr.Representations[repIdx];
                }
            }
            return chosenRepresentation;
        }

        /// <summary>
        /// Converts an IfcElement to an Entity.
        /// </summary>
        private Entity ConvertElement(IfcElement element, bool elementIsAssembly)
        {
            // Fasteners that are not mechanical are dropped when welds are excluded, and
            // mechanical fasteners when bolts are excluded. Null tells the caller to add nothing.
            if ((element is IfcFastener) && !(element is IfcMechanicalFastener) && mExcludeWelds)
                return null;
            else if ((element is IfcFastener) && (element is IfcMechanicalFastener) && mExcludeBolts)
                return null;

            Entity entity = null;

            // An aggregating element without its own geometry becomes an Assembly with the same
            // identity attributes an entity would get. It is registered in mAssemblyMap so the
            // aggregate pass can fill it with children, and null is returned so no entity is made.
            if ((element.Representation == null) && elementIsAssembly)
            {
                Assembly assemblyA = new Assembly(mModel);
                assemblyA.SetAttribute<int>("EntityNumber", element.Number); ;
                assemblyA.SetAttribute<string>("RepresentationType", mRepresentationType);
                assemblyA.SetAttribute<string>("ElementType", element.GetType().Name);
                assemblyA.SetAttribute<string>("GlobalId", element.GlobalId.Value);
                assemblyA.InstanceID = ToGuid(element.GlobalId.Value).ToString();

                if (element.ObjectType.HasValue)
                    assemblyA.SetAttribute<string>("ObjectType", element.ObjectType.Value.Value);
                if (element.Name.HasValue)
                    assemblyA.SetAttribute<string>("Name", element.Name.Value.Value);
                if (element.Description.HasValue)
                    assemblyA.SetAttribute<string>("Description", element.Description.Value.Value);

                if (element.Tag.HasValue)
                    assemblyA.SetAttribute<string>("Tag", element.Tag.Value.Value);

                mModel.AddAssembly(assemblyA);
                mAssemblyMap.Add(element, assemblyA);
                return null;
            }
            // Any other element without a representation throws, and the caller logs it.
            if (element.Representation == null)
                throw new Exception("element has no product representation");
            // The placement frame is resolved through the whole relative placement chain.
            CoordinateSystem localCS = ConvertObjectPlacement(element.ObjectPlacement);

            var body = ((Tuple<BrepSolid, Matrix4?>)null);

            IfcRepresentation chosenRep = ChooseRepresentation(element.Representation);
            if (chosenRep != null)
            {
                body = ConvertRepresentation(chosenRep);
            }
            // A missing body or solid throws, so the caller never receives an entity without
            // geometry.
            if (body == null || body.Item1 == null)
            {
                throw new Exception("failed to convert the product representation");
            }

            Body s = new Body(mModel, body.Item1, true);

            // The entity matrix is the placement times the item matrix, so the item's own
            // transform applies first in the element's local frame. For example, an extrusion
            // positioned at (0,0,100) on an element placed at (5000,0,0) with global axes ends at
            // (5000,0,100).
            Matrix4 m = Matrix4.ComposeMatrix(localCS.Axes, Vector3.One, localCS.Origin);
			if (body.Item2.HasValue)
				m *= body.Item2.Value;
            entity = new Entity(mModel, s, m);

            // These attributes use the definitions registered at the start of ConvertIfcList.
            entity.SetAttribute<int>("EntityNumber", element.Number); ;
            entity.SetAttribute<string>("RepresentationType", mRepresentationType);
            entity.SetAttribute<string>("ElementType", element.GetType().Name);
            entity.SetAttribute<string>("GlobalId", element.GlobalId.Value);
            entity.SetInstanceID(ToGuid(element.GlobalId.Value).ToString());

            // ProfileDefName is set only when profile conversion left a name, that is, for a named
            // parameterised profile at its own origin.
            if (mProfileDefName != null)
                entity.SetAttribute<string>("ProfileDefName", mProfileDefName);

            if (element.ObjectType.HasValue)
                entity.SetAttribute<string>("ObjectType", element.ObjectType.Value.Value);
            if (element.Name.HasValue)
                entity.SetAttribute<string>("Name", element.Name.Value.Value);
            if (element.Description.HasValue)
                entity.SetAttribute<string>("Description", element.Description.Value.Value);

            if (element.Tag.HasValue)
                entity.SetAttribute<string>("Tag", element.Tag.Value.Value);

            // A styled-item colour wins; otherwise ColorByType is called with the element's type
            // name.
            if (mCurrentColor.HasValue)
            {
                entity.SetInitialColor(mCurrentColor.Value);
            }
            else
            {
                entity.SetInitialColor(ColorByType(element.GetType().Name));
            }

            entity.SetDisplayDefaults();
            return entity;
        }

        /// <summary>
        /// Converts an IfcSpatialStructureElement to an Entity.
        /// </summary>
        private Entity ConvertElement(IfcSpatialStructureElement element)
        {
            // Follows the same geometry path as building elements, but with no fastener filtering,
            // no assembly handling, and no Tag or ProfileDefName attributes.
            Entity entity = null;

            if (element.Representation == null)
                throw new Exception("element has no product representation");
            
            CoordinateSystem localCS = ConvertObjectPlacement(element.ObjectPlacement);

            var body = ((Tuple<BrepSolid, Matrix4?>)null);

            IfcRepresentation chosenRep = ChooseRepresentation(element.Representation);

            if (chosenRep != null)
            {
                body = ConvertRepresentation(chosenRep);
            }
            if (body == null || body.Item1 == null)
            {
                throw new Exception("failed to convert the product representation");
            }
            
            Body s = new Body(mModel, body.Item1, true);

            // Placement times item matrix, as for building elements.
            Matrix4 m = Matrix4.ComposeMatrix(localCS.Axes, Vector3.One, localCS.Origin);
            if (body.Item2.HasValue)
                m *= body.Item2.Value;
            entity = new Entity(mModel, s, m);

            entity.SetAttribute<int>("EntityNumber", element.Number); ;
            entity.SetAttribute<string>("RepresentationType", mRepresentationType);
            entity.SetAttribute<string>("ElementType", element.GetType().Name);
            entity.SetAttribute<string>("GlobalId", element.GlobalId.Value);
            entity.SetInstanceID(ToGuid(element.GlobalId.Value).ToString());

            if (element.ObjectType.HasValue)
                entity.SetAttribute<string>("ObjectType", element.ObjectType.Value.Value);
            if (element.Name.HasValue)
                entity.SetAttribute<string>("Name", element.Name.Value.Value);
            if (element.Description.HasValue)
                entity.SetAttribute<string>("Description", element.Description.Value.Value);

            if (mCurrentColor.HasValue)
            {
                entity.SetInitialColor(mCurrentColor.Value);
            }
            else
            {
                entity.SetInitialColor(ColorByType(element.GetType().Name));
            }

            // Display defaults are applied after the colour is set.
            entity.SetDisplayDefaults();
            return entity;
        }
    }
}
