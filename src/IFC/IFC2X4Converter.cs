/*
 * Turns a flat list of parsed IFC step entities into model entities, assemblies and attributes.
 * ConvertIfcList sorts the entities by kind and reads project units and surface colours first,
 * then converts each element's chosen representation into a boundary-representation solid placed
 * by its object placement. The unit factors that SetProjectProperties stores scale every length,
 * area, volume, mass and angle read later, so the project must be handled before any geometry. The
 * per-element state in mRepresentationType, mProfileDefName and mCurrentColor is reset before each
 * element, filled while its representation items convert, and then copied onto the entity.
 * Assemblies, aggregation, void and fill relations and property, quantity and material relations
 * are applied afterwards through mElementMap and mAssemblyMap, so only objects already converted
 * receive them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StruMIS.BIMReview.Interop.IFC.IFC2X4;
using Length = TALLENEX.Shared.Utility.Length;
using Area = TALLENEX.Shared.Utility.Area;
using Volume = TALLENEX.Shared.Utility.Volume;
using Mass = TALLENEX.Shared.Utility.Mass;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Geometry;
using StruMIS.BIMReview.Interop.IFC;
using System.Reflection;
using System.Drawing;
using System.ComponentModel;

namespace TALLENEX.Applications.StruWalker.Controls.IFC
{
    public partial class Ifc2X4Converter : IfcConverter
    {
        /// <summary>
        /// Colour found for the element being converted. ConvertIfcList resets it to null for each
        /// element, ConvertRepresentationItem and ConvertBooleanOperand set it from
        /// mRepItemColorMap, and ConvertElement reads it once; null there means the colour is
        /// chosen by element type.
        /// </summary>
        Color? mCurrentColor = null;
        /// <summary>
        /// Each IFC element that produced geometry, mapped to its model entity. It is filled during
        /// the element pass and then used to hang assemblies, void and fill lists and relationship
        /// attributes on entities. Elements that were excluded, failed or became assemblies are
        /// absent, so the later steps skip them.
        /// </summary>
        Dictionary<IfcElement, Entity> mElementMap = new Dictionary<IfcElement, Entity>();
        /// <summary>
        /// Assemblies keyed by the IFC element they stand for. It holds both IfcElementAssembly
        /// entities and plain elements without a representation that aggregate others, which
        /// ConvertElement adds. The aggregation and relationship steps look here when an element
        /// has no entity.
        /// </summary>
        Dictionary<IfcElement, Assembly> mAssemblyMap = new Dictionary<IfcElement, Assembly>();
        /// <summary>
        /// Surface colour per styled representation item. It is filled from IfcStyledItem entities
        /// before any element is converted, so that lookups during geometry conversion can find it.
        /// </summary>
        Dictionary<IfcRepresentationItem, Color> mRepItemColorMap = new Dictionary<IfcRepresentationItem, Color>();
        /// <summary>
        /// The bolt and weld exclusion flags go to the base; ConvertElement reads them back as
        /// mExcludeBolts and mExcludeWelds.
        /// </summary>
        public Ifc2X4Converter(TALLENEX.Applications.StruWalker.Controls.StruWalkerModel model, bool excludeBolts, bool excludeWelds)
            : base(model, excludeBolts, excludeWelds)
        {
        }

        /// <summary>
        /// Raised with a whole percentage as the element pass moves on; see ReportProgress.
        /// </summary>
        public override event ProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Runs the conversion in a fixed order: register attribute definitions, sort entities,
        /// read project units and colours, convert elements, then build assemblies and apply
        /// aggregation, voids, fills and relationship attributes. Only the element and relationship
        /// steps are inside try blocks, so a unit or style that cannot be read throws straight out
        /// of this method. elementCount returns the number of non-assembly elements found.
        /// </summary>
        public override void ConvertIfcList(List<StepEntity> entityList, ref int elementCount)
        {
            // Definitions for the fixed attributes are registered before any entity or assembly
            // exists, because ConvertElement and the assembly loop set values under these names.
            mModel.AddAttributeDefinition("EntityNumber", typeof(int));
            mModel.AddAttributeDefinition("RepresentationType", typeof(string));
            mModel.AddAttributeDefinition("GlobalId", typeof(string));
            mModel.AddAttributeDefinition("Name", typeof(string));
            mModel.AddAttributeDefinition("Description", typeof(string));
            mModel.AddAttributeDefinition("ProfileDefName", typeof(string));
            mModel.AddAttributeDefinition("ElementType", typeof(string));
            mModel.AddAttributeDefinition("ObjectType", typeof(string));
            mModel.AddAttributeDefinition("Tag", typeof(string));

            // The pass below splits the flat list into typed lists, so each later step works on
            // its own kind whatever order the entities appear in the file.
            List<StepEntity> otherEntityList = new List<StepEntity>();
            List<IfcProject> projectList = new List<IfcProject>();
            List<IfcElementAssembly> assemblyList = new List<IfcElementAssembly>();
            List<IfcRelAggregates> aggregatesList = new List<IfcRelAggregates>();
            List<IfcElement> elementList = new List<IfcElement>();
            List<IfcSpatialStructureElement> structureList = new List<IfcSpatialStructureElement>();
            List<IfcRelationship> relationshipList = new List<IfcRelationship>();
            List<IfcRelVoidsElement> voidsList = new List<IfcRelVoidsElement>();
            List<IfcRelFillsElement> fillsList = new List<IfcRelFillsElement>();
            List<IfcStyledItem> styleList = new List<IfcStyledItem>();

            // The else-if order matters, because an entity lands only in the first list whose test
            // matches. Property sets are dropped here because they are reached through
            // IfcRelDefinesByProperties. Relationship kinds other than the ones named fall through
            // to otherEntityList.
            foreach (StepEntity entity in entityList)
            {
                // Openings and fasteners fall into elementList along with every other element
                // subtype. This lets the fill step find openings that were converted to entities.
                if (entity is IfcElement)
                {
                    // IfcElementAssembly is itself an IfcElement, so it is taken out first.
                    // Assemblies never go through ConvertElement; they get Assembly objects in
                    // their own loop instead.
                    if (entity is IfcElementAssembly)
                        assemblyList.Add(entity as IfcElementAssembly);
                    else
                        elementList.Add(entity as IfcElement);
                }
                else if (entity is IfcRelAggregates)
                    aggregatesList.Add(entity as IfcRelAggregates);
                else if (entity is IfcSpatialStructureElement)
                    structureList.Add(entity as IfcSpatialStructureElement);
                else if (entity is IfcRelDefinesByProperties || entity is IfcRelAssociatesMaterial || entity is IfcRelDefinesByType)
                    relationshipList.Add(entity as IfcRelationship);
                else if (entity is IfcProject)
                    projectList.Add(entity as IfcProject);
                else if (entity is IfcRelVoidsElement)
                    voidsList.Add(entity as IfcRelVoidsElement);
                else if (entity is IfcRelFillsElement)
                    fillsList.Add(entity as IfcRelFillsElement);
                else if (entity is IfcPropertySet)
                {
                }
                else if (entity is IfcStyledItem)
                    styleList.Add(entity as IfcStyledItem);
                else
                    otherEntityList.Add(entity);
            }


            // Only the first project is read. Its GlobalId becomes the model identifier, and
            // SetProjectProperties stores the unit factors here, before any geometry is converted,
            // because the lengths, areas and angles read later are scaled by them.
            if (projectList.Count >= 1)
            {
                mModel.Identifier = ToGuid(projectList[0].GlobalId.Value).ToString();
                SetProjectProperties(projectList[0]);
            }

            // Collect the styles for the shape representation
            foreach (IfcStyledItem styleItem in styleList)
            {
                // need as item and styles before anything else is done with this
                if (styleItem.Item != null && styleItem.Styles != null)
                {
                    // A styled item may carry several assignments, each with several styles. All
                    // are walked, and only shading colours of surface styles are kept.
                    foreach (IfcStyleAssignmentSelect assignmentSelect in styleItem.Styles)
                    {
                        // A style that is no assignment (nor a surface style, which comes
                        // wrapped in one) gives no colour and is passed over.
                        IfcPresentationStyleAssignment assignmentStyle = assignmentSelect as IfcPresentationStyleAssignment;
                        if (assignmentStyle == null)
                            continue;
                        foreach (IfcPresentationStyleSelect presentationStyleSelect in assignmentStyle.Styles)
                        {
                            // Styles other than surface styles give no colour here.
                            if (presentationStyleSelect is IfcSurfaceStyle)
                            {
                                foreach (IfcSurfaceStyleElementSelect surfaceStyleElementSelect in ((IfcSurfaceStyle)presentationStyleSelect).Styles)
                                {
                                    // The test is by type, so any entry deriving from
                                    // IfcSurfaceStyleShading also gives its surface colour.
                                    if (surfaceStyleElementSelect is IfcSurfaceStyleShading)
                                    {
                                        // everything in rgb
                                        IfcColourRgb colour = ((IfcSurfaceStyleShading)surfaceStyleElementSelect).SurfaceColour;
                                        // Each channel is a fraction from 0 to 1 scaled to 0 to
                                        // 255. Convert.ToInt32 rounds halves to the even integer,
                                        // so 0.5 gives 127.5 and then 128, and 0.2 gives 51.
                                        int red = Convert.ToInt32(colour.Red.Value.Value * 255);
                                        int green = Convert.ToInt32(colour.Green.Value.Value * 255);
                                        int blue = Convert.ToInt32(colour.Blue.Value.Value * 255);

                                        // Pure black, where all three channels round to 0, is
                                        // treated as no colour. Items with it fall back to the
                                        // type colour in ConvertElement.
                                        if (red > 0 || green > 0 || blue > 0)
                                        {
                                            // When several styles name the same item, the first
                                            // colour found is kept; a plain Add would throw on the
                                            // duplicate key.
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


            // Progress counts element conversions only. Each element adds 100 divided by
            // elementList.Count: for 400 elements that is 0.25 each, so the event fires at every
            // fourth element. With no elements the quotient is infinity, but the loop never runs.
            int reportProgressValue = 0;
            float valumePerProgressValue = (float)100 / elementList.Count;
            float currentValumeForProgressValue = 0;
            foreach (IfcElement element in elementList)
            {
                // An exception for one element is caught below and logged in mMessages, so one bad
                // element does not stop the rest from converting.
                try
                {
                    // Representation type, profile name and colour are filled by appending and
                    // overwriting while this element's geometry converts. They are cleared first,
                    // or the previous element's values would leak into this one.
                    mRepresentationType = string.Empty;
                    mProfileDefName = string.Empty;
                    mCurrentColor = null;

                    bool elementIsAssembly = false;
                    // An element counts as an assembly when some IfcRelAggregates names it, by
                    // GlobalId, as its relating object. The scan runs over all aggregates for each
                    // element.
                    foreach (IfcRelAggregates rag in aggregatesList)
                    {
                        if (rag.RelatingObject.GlobalId.Value == element.GlobalId.Value)
                        {
                            elementIsAssembly = true;
                            break;
                        }
                    }

                    // This returns null for excluded fasteners and for aggregating elements
                    // without a representation, which ConvertElement turns into assemblies itself.
                    // Neither gets an entity or element properties here.
                    Entity entity = ConvertElement(element, elementIsAssembly);

                    if (entity != null)
                    {
                        // The element goes into mElementMap before attributes are assigned,
                        // because AssignAttributeCollection only writes to elements it finds in
                        // that map.
                        mElementMap.Add(element, entity);
                        mModel.AddEntity(entity);

                        // The element class's own properties are applied first. Because
                        // AssignAttributeCollection never overwrites, they win over later values
                        // for the same attribute definition coming from property sets or
                        // materials.
                        AttributeCollection atts = ConvertElementProperties(element);
                        AssignAttributeCollection(atts, element);
                    }
                }
                catch (Exception ex)
                {
                    // The message names the element's class, its GlobalId and the exception text,
                    // for example: Cannot convert IfcBeam GlobalId="..." with: element has no
                    // product representation.
                    string message = string.Format("Cannot convert {0} GlobalId=\"{1}\" with: {2}", element.GetType().Name, element.GlobalId.Value, ex.Message);
                    mMessages.Add(message);
                }

                // Calculate the progress and call the event if the progress has changed
                currentValumeForProgressValue += valumePerProgressValue;
                // The running total is truncated to an int, and the event fires only when that
                // whole percentage changes, so listeners see each step at most once.
                if ((int)currentValumeForProgressValue != reportProgressValue)
                {
                    reportProgressValue = (int)currentValumeForProgressValue;
                    this.ReportProgress(reportProgressValue);
                }
            }

            // Assemblies
            foreach (IfcElementAssembly assembly in assemblyList)
            {
                // Every IfcElementAssembly becomes an Assembly here, whether or not it has a
                // representation. It is never in elementList, so ConvertElement cannot already
                // have added its key to the map.
                Assembly asm = new Assembly(mModel);
                mModel.AddAssembly(asm);
                mAssemblyMap.Add(assembly, asm);

                // The GlobalId is stored both as an attribute and, through ToGuid, as the instance
                // identifier, in the same way ConvertElement does for entities.
                asm.SetAttribute("GlobalId", ((IfcRoot)assembly).GlobalId.Value);
                asm.InstanceID = ToGuid(((IfcRoot)assembly).GlobalId.Value).ToString();

                if (assembly.Name.HasValue)
                    asm.SetAttribute("Name", assembly.Name.Value.Value);

                if (assembly.Description.HasValue)
                    asm.SetAttribute("Description", assembly.Description.Value.Value);
            }

            // Aggregates
            foreach (IfcRelAggregates aggregate in aggregatesList)
            {
                // Find the assembly in the assembly map?
                if (aggregate.RelatingObject is IfcElement)
                {
                    // The relating element is looked up in mAssemblyMap, which holds both
                    // IfcElementAssembly objects and representation-less aggregating elements.
                    // Aggregates whose relating object is not in that map add nothing.
                    IfcElement relatingElement = aggregate.RelatingObject as IfcElement;
                    if (mAssemblyMap.ContainsKey(relatingElement))
                    {
                        // Add the aggregated elements
                        Assembly asm = mAssemblyMap[relatingElement];

                        // Only related elements that produced entities are attached. Excluded or
                        // failed parts, and nested assemblies, which sit in mAssemblyMap rather
                        // than mElementMap, are skipped without a message. Each related object
                        // that is not an element logs one message.
                        foreach (IfcObjectDefinition relatedObject in aggregate.RelatedObjects)
                        {
                            if (relatedObject is IfcElement)
                            {
                                if (mElementMap.ContainsKey(relatedObject as IfcElement))
                                {
                                    Entity part = mElementMap[relatedObject as IfcElement];
                                    asm.AddEntity(part);
                                }
                            }
                            else
                                mMessages.Add("IfcRelAggregates expected to contain elements");
                        }

                    }
                }
            }

            // Void elements
            Dictionary<IfcElement, string> voidsNames = new Dictionary<IfcElement, string>();
            // Openings are collected per host element as a comma-joined list of opening GlobalIds
            // in the order the relations appear. A wall voided by opening A and then opening B
            // ends with A,B.
            foreach (IfcRelVoidsElement voidsElement in voidsList)
            {
                string stringContainer = null;

                // get or sets the value for a key
                if (voidsNames.TryGetValue(voidsElement.RelatingElement, out stringContainer))
                {
                    // Appending builds a new string, so the result is written back under the same
                    // host key.
                    stringContainer += ",";
                    stringContainer += voidsElement.RelatedOpening.GlobalId.Value;
                    voidsNames[voidsElement.RelatingElement] = stringContainer;
                }
                else
                {
                    voidsNames.Add(voidsElement.RelatingElement, voidsElement.RelatedOpening.GlobalId.Value);
                }
            }

            // The VoidElements definition is created only when at least one void relation exists.
            // The list is attached only to hosts that were converted to entities.
            if (voidsNames.Count > 0)
            {
                AttributeDefinition def = mModel.AddAttributeDefinition("VoidElements", typeof(string));
                foreach (IfcElement ifcElement in voidsNames.Keys)
                {
                    Entity entity = null;
                    if (mElementMap.TryGetValue(ifcElement, out entity))
                        entity.Attributes.Add(def, voidsNames[ifcElement]);
                }
            }

            // Fill elements
            Dictionary<IfcOpeningElement, string> fillsNames = new Dictionary<IfcOpeningElement, string>();
            // Fill relations are grouped the other way round, by opening. Each opening collects
            // the comma-joined GlobalIds of the elements placed in it.
            foreach (IfcRelFillsElement fillsElement in fillsList)
            {
                string stringContainer = null;

                // get or sets the value for a key
                if (fillsNames.TryGetValue(fillsElement.RelatingOpeningElement, out stringContainer))
                {
                    stringContainer += ",";
                    stringContainer += fillsElement.RelatedBuildingElement.GlobalId.Value;
                    fillsNames[fillsElement.RelatingOpeningElement] = stringContainer;
                }
                else
                {
                    fillsNames.Add(fillsElement.RelatingOpeningElement, fillsElement.RelatedBuildingElement.GlobalId.Value);
                }
            }

            // The FillElements list goes on the opening's own entity. It appears only when the
            // opening itself was converted with geometry and kept in mElementMap.
            if (fillsNames.Count > 0)
            {
                AttributeDefinition def = mModel.AddAttributeDefinition("FillElements", typeof(string));
                foreach (IfcOpeningElement ifcOpeningElement in fillsNames.Keys)
                {
                    Entity entity = null;
                    if (mElementMap.TryGetValue(ifcOpeningElement, out entity))
                        entity.Attributes.Add(def, fillsNames[ifcOpeningElement]);
                }
            }

            // Relationships
            foreach (IfcRelationship rel in relationshipList)
            {
                try
                {
                    AttributeCollection atts = null;

                    if (rel is IfcRelDefinesByProperties)
                    {
                        IfcRelDefinesByProperties rdbp = rel as IfcRelDefinesByProperties;
                        // A relation with no related objects is reported through the catch below
                        // instead of reaching AssignAttributeCollection.
                        if (rdbp.RelatedObjects == null)
                            throw new Exception(string.Format("IfcRelDefinesByProperties #{0} with no related objects", rdbp.Number));

                        // A property set or quantity set becomes one attribute collection, which
                        // is then copied to every related element or assembly. RelatedObjects is
                        // passed straight in as the params array.
                        atts = ConvertRelDefinesByProperties(rdbp);
                        AssignAttributeCollection(atts, rdbp.RelatedObjects);
                    }
                    else if (rel is IfcRelAssociatesMaterial)
                    {
                        IfcRelAssociatesMaterial ram = rel as IfcRelAssociatesMaterial;
                        if (ram.RelatedObjects == null)
                            throw new Exception(string.Format("IfcRelAssociatesMaterial #{0} with no related objects", ram.Number));

                        // Material names, and layer thicknesses in converted length units, become
                        // attributes on each related object.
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
                    string message = string.Format("Cannot convert {0}, entity number {1}, with: {2}", rel.GetType().Name, rel.Number, ex.Message);
                    mMessages.Add(message);
                }
            }

            // The count is of non-assembly elements seen, including those that were excluded,
            // failed or became assemblies, not of entities created.
            elementCount = elementList.Count;
        }

        /// <summary>
        /// Raises ProgressEvent synchronously on the converting thread, with the percentage and no
        /// user state. Nothing happens when no handler is attached.
        /// </summary>
        private void ReportProgress(int progressValue)
        {
            if (this.ProgressEvent != null)
            {
                this.ProgressEvent.Invoke(this, new ProgressChangedEventArgs(progressValue, null));
            }
        }

        /// <summary>
        /// Builds attributes from the element's class by reflection. Only public properties
        /// declared on the concrete class itself are read; inherited ones are skipped. Null values
        /// are left out, enums become their names, and IfcValue wrappers are unwrapped through
        /// ConvertValue. Other values are stored as they are, under the property's name.
        /// </summary>
        AttributeCollection ConvertElementProperties(IfcElement element)
        {
            AttributeCollection atts = new AttributeCollection();
   
            // Get the properties of the element
            Type elementType = element.GetType();
            foreach(PropertyInfo propInfo in elementType.GetProperties())
            {
                // Ignore inheritted members
                if (propInfo.DeclaringType == elementType)
                {
                    object propValue = propInfo.GetValue(element, null);
                    if (propValue != null)
                    {
                        if (propValue.GetType().IsEnum)
                            propValue = propValue.ToString();
                        else if (propValue is IfcValue)
                            propValue = ConvertValue(propValue as IfcValue);

                        AddAttributeToCollection(propInfo.Name, propValue, atts);
                    }
                }
            }

            return atts;
        }

        /// <summary>
        /// Stores scale factors only for length, area, volume, plane angle and mass units. Other SI
        /// and conversion-based units are still run through GetUnitConversion, so an unsupported
        /// prefix on any of them throws, but they change nothing here. Derived units are not read.
        /// </summary>
        void SetProjectProperties(IfcProject project)
        {
            foreach (IfcUnit unit in project.UnitsInContext.Units)
            {
                IfcUnitEnum unitEnum = IfcUnitEnum.USERDEFINED;
                double factor = 1.0;
                if (unit is IfcSIUnit || unit is IfcConversionBasedUnit)
                {
                    // unitEnum comes back as the unit's own type. For a conversion-based unit it
                    // is the declared type, not the type of the unit it is defined from.
                    GetUnitConversion(unit, ref unitEnum, ref factor);
                    switch (unitEnum)
                    {
                        case IfcUnitEnum.ELECTRICCURRENTUNIT:
                            break;
                        case IfcUnitEnum.ELECTRICRESISTANCEUNIT:
                            break;
                        case IfcUnitEnum.ELECTRICVOLTAGEUNIT:
                            break;
                        case IfcUnitEnum.FORCEUNIT:
                            break;
                        case IfcUnitEnum.FREQUENCYUNIT:
                            break;
                        case IfcUnitEnum.ILLUMINANCEUNIT:
                            break;
                        case IfcUnitEnum.LUMINOUSFLUXUNIT:
                            break;
                        case IfcUnitEnum.LUMINOUSINTENSITYUNIT:
                            break;
                        case IfcUnitEnum.POWERUNIT:
                            break;
                        case IfcUnitEnum.PRESSUREUNIT:
                            break;
                        case IfcUnitEnum.SOLIDANGLEUNIT:
                            break;
                        case IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT:
                            break;
                        case IfcUnitEnum.TIMEUNIT:
                            break;
                        // These factors convert to millimetres, square and cubic millimetres,
                        // degrees and kilograms, as set in GetUnitConversion. The geometry,
                        // quantity and material conversions below multiply by them.
                        case IfcUnitEnum.LENGTHUNIT:
                            this.mLengthFactor = factor;
                            break;
                        case IfcUnitEnum.AREAUNIT:
                            this.mAreaFactor = factor;
                            break;
                        case IfcUnitEnum.VOLUMEUNIT:
                            this.mVolumeFactor = factor;
                            break;
                        case IfcUnitEnum.PLANEANGLEUNIT:
                            this.mPlaneAngleFactor = factor;
                            break;
                        case IfcUnitEnum.MASSUNIT:
                            this.mMassFactor = factor;
                            break;
                        default:
                            // Any other unit type, such as ENERGYUNIT, scales nothing here.
                            break;
                    }
                }
                else if (unit is IfcDerivedUnit)
                {
                    // not sure this is required
                }
            }
        }

        /// <summary>
        /// Returns through the refs the unit type and a factor that turns one file unit into
        /// millimetres, square or cubic millimetres, degrees or kilograms; the remaining units are
        /// left unscaled. SI units are matched on type and name, and only the prefixes listed are
        /// accepted. Any other prefix, and any SI unit with explicit dimensions, throws
        /// NotImplementedException. Conversion-based units recurse into the unit they are defined
        /// from.
        /// </summary>
        void GetUnitConversion(IfcUnit unit, ref IfcUnitEnum unitEnum, ref double factor)
        {
            if (unit is IfcSIUnit)
            {
                IfcSIUnit siUnit = unit as IfcSIUnit;
                if (siUnit.Dimensions != null)
                    throw new NotImplementedException();    // don't need this at the moment, but may do in future

                unitEnum = siUnit.UnitType;

                if (siUnit.UnitType == IfcUnitEnum.LENGTHUNIT && siUnit.Name == IfcSIUnitName.METRE)
                {
                    factor = 1000;  // mm means that an IfcLengthMeasure of 1 = 1m
                    // A prefixed metre replaces the 1000: millimetres keep values as they are, and
                    // centimetres multiply by 10, so 2.5 cm becomes 25.
                    if (siUnit.Prefix.HasValue)
                    {
                        if (siUnit.Prefix.Value == IfcSIPrefix.MILLI)
                            factor = 1.0;   // 1 mm
                        else if (siUnit.Prefix.Value == IfcSIPrefix.CENTI)
                            factor = 10.0;   // 1 cm = 10 mm
                        else
                            throw new NotImplementedException();
                    }
                }
                else if (siUnit.UnitType == IfcUnitEnum.AREAUNIT && siUnit.Name == IfcSIUnitName.SQUARE_METRE)
                {
                    factor = 1000 * 1000;  // mm2 area e.g. 1000,000 = 1 m2
                    if (siUnit.Prefix.HasValue)
                    {
                        if (siUnit.Prefix.Value == IfcSIPrefix.MILLI)
                            factor = 1.0;   // 1 mm2
                        else if (siUnit.Prefix.Value == IfcSIPrefix.CENTI)
                            factor = 100.0;   // 1 cm2 = 100 mm2
                        else
                            throw new NotImplementedException();
                    }
                }
                else if (siUnit.UnitType == IfcUnitEnum.VOLUMEUNIT && siUnit.Name == IfcSIUnitName.CUBIC_METRE)
                {
                    factor = 1000 * 1000 * 1000;  // mm3 volume e.g. 1000,000,000 = 1 m3
                    if (siUnit.Prefix.HasValue)
                    {
                        if (siUnit.Prefix.Value == IfcSIPrefix.MILLI)
                            factor = 1.0;   // 1 mm3
                        else if (siUnit.Prefix.Value == IfcSIPrefix.CENTI)
                            factor = 1000.0;   // 1 cm3 = 1000 mm3
                        else
                            throw new NotImplementedException();
                    }
                }
                else if (siUnit.UnitType == IfcUnitEnum.PLANEANGLEUNIT && siUnit.Name == IfcSIUnitName.RADIAN)
                {
                    factor = ((180.0 / Math.PI));   // 1 radian = (180/PI) degrees
                    // A radian angle of PI/2 therefore becomes 90 wherever mPlaneAngleFactor is
                    // applied. Prefixed radians are not accepted.
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.TIMEUNIT && siUnit.Name == IfcSIUnitName.SECOND)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.ELECTRICCURRENTUNIT && siUnit.Name == IfcSIUnitName.AMPERE)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.ELECTRICVOLTAGEUNIT && siUnit.Name == IfcSIUnitName.VOLT)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.ELECTRICRESISTANCEUNIT && siUnit.Name == IfcSIUnitName.OHM)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.POWERUNIT && siUnit.Name == IfcSIUnitName.WATT)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.MASSUNIT && siUnit.Name == IfcSIUnitName.GRAM)
                {
                    factor = 1.0 / 1000.0;  // 1 g = 0.001 kg
                    // Prefixes move the base: kilograms give 1 and megagrams 1000, so 2.5 in
                    // megagram units becomes 2500 kg. Plain grams divide by 1000.
                    if (siUnit.Prefix.HasValue)
                    {
                        if (siUnit.Prefix.Value == IfcSIPrefix.KILO)
                            factor = 1.0;   // 1 kg mass
                        else if (siUnit.Prefix.Value == IfcSIPrefix.MEGA)
                            factor = 1000.0;   // 1 t mass
                        else
                            throw new NotImplementedException();
                    }
                }
                else if (siUnit.UnitType == IfcUnitEnum.SOLIDANGLEUNIT && siUnit.Name == IfcSIUnitName.STERADIAN)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT && siUnit.Name == IfcSIUnitName.DEGREE_CELSIUS)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.PRESSUREUNIT && siUnit.Name == IfcSIUnitName.PASCAL)
                {
                    // Pascals stay as they are and kilopascals multiply by 1000, the same pattern
                    // used for newtons below. SetProjectProperties does not store either factor.
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                    {
                        if (siUnit.Prefix.Value == IfcSIPrefix.KILO)
                            factor = 1000.0;   // 1 kPa
                        else
                            throw new NotImplementedException();
                    }
                }
                else if (siUnit.UnitType == IfcUnitEnum.LUMINOUSFLUXUNIT && siUnit.Name == IfcSIUnitName.LUMEN)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.ILLUMINANCEUNIT && siUnit.Name == IfcSIUnitName.LUX)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.FREQUENCYUNIT && siUnit.Name == IfcSIUnitName.HERTZ)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.LUMINOUSINTENSITYUNIT && siUnit.Name == IfcSIUnitName.CANDELA)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                        throw new NotImplementedException();
                }
                else if (siUnit.UnitType == IfcUnitEnum.FORCEUNIT && siUnit.Name == IfcSIUnitName.NEWTON)
                {
                    factor = 1.0;
                    if (siUnit.Prefix.HasValue)
                    {
                        if (siUnit.Prefix.Value == IfcSIPrefix.KILO)
                            factor = 1000.0;   // 1 kN
                        else
                            throw new NotImplementedException();
                    }
                }
                else
                    factor = 1.0;   // an SI unit not listed, such as the joule, scales nothing
            }
            else if (unit is IfcConversionBasedUnit)
            {
                // The factor is the defined-from unit's factor times the numeric value component.
                // For example, an inch defined as 0.0254 of a metre gives 1000 * 0.0254 = 25.4, so
                // 1 inch becomes 25.4 mm. A degree defined as PI/180 radians gives (180/PI) *
                // (PI/180) = 1.
                IfcConversionBasedUnit cbu = unit as IfcConversionBasedUnit;

                double incref = 1;
                IfcUnitEnum uEnum = IfcUnitEnum.USERDEFINED;
                // The recursion starts from a factor of 1. uEnum only serves the ref parameter;
                // the unit type returned is taken from the conversion-based unit itself.
                GetUnitConversion(cbu.ConversionFactor.UnitComponent, ref uEnum, ref incref);
                unitEnum = cbu.UnitType;
                // Each accepted measure type is unwrapped the same way. Any other value type
                // throws NotImplementedException.
                if (cbu.ConversionFactor.ValueComponent is IfcRatioMeasure)
                {
                    IfcRatioMeasure rm = (IfcRatioMeasure)cbu.ConversionFactor.ValueComponent;
                    factor = incref * rm.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcReal)
                {
                    IfcReal r = (IfcReal)cbu.ConversionFactor.ValueComponent;
                    factor = incref * r.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcPlaneAngleMeasure)
                {
                    IfcPlaneAngleMeasure pa = (IfcPlaneAngleMeasure)cbu.ConversionFactor.ValueComponent;
                    factor = incref * pa.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcLengthMeasure)
                {
                    IfcLengthMeasure lm = (IfcLengthMeasure)cbu.ConversionFactor.ValueComponent;
                    factor = incref * lm.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcMassMeasure)
                {
                    IfcMassMeasure mm = (IfcMassMeasure)cbu.ConversionFactor.ValueComponent;
                    factor = incref * mm.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcForceMeasure)
                {
                    IfcForceMeasure fm = (IfcForceMeasure)cbu.ConversionFactor.ValueComponent;
                    factor = incref * fm.Value;
                }
                else if (cbu.ConversionFactor.ValueComponent is IfcPressureMeasure)
                {
                    IfcPressureMeasure pm = (IfcPressureMeasure)cbu.ConversionFactor.ValueComponent;
                    factor = incref * pm.Value;
                }
                else
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Copies one attribute collection onto each given object that was converted: onto entities
        /// through mElementMap first, otherwise onto assemblies through mAssemblyMap. Definitions
        /// the target already holds are left untouched, so the first value assigned wins, whether
        /// it came from the element's own properties or from an earlier relation. A null collection
        /// is ignored, and so is any object that is not a converted element.
        /// </summary>
        void AssignAttributeCollection(AttributeCollection atts, params IfcDefinitionSelect[] objects)
        {
            if (atts != null)
            {
                foreach (IfcDefinitionSelect ifcObject in objects)
                {
                    if (ifcObject is IfcElement && mElementMap.ContainsKey(ifcObject as IfcElement))
                    {
                        // ignore any duplicate assignments
                        // the assignments were made originally to the types
                        // so they would have already been
                        Entity entity = mElementMap[ifcObject as IfcElement];
                        foreach (KeyValuePair<AttributeDefinition, object> kv in atts)
                        {
                            if (entity.Attributes.ContainsKey(kv.Key))
                            {
                                object attToCheck = entity.Attributes[kv.Key];
                            }
                            else
                                entity.Attributes.Add(kv.Key, kv.Value);
                        }
                    }
                    else if (ifcObject is IfcElement && mAssemblyMap.ContainsKey(ifcObject as IfcElement))
                    {
                        // ignore any duplicate assignments
                        // the assignments were made originally to the types
                        // so they would have already been
                        Assembly assembly = mAssemblyMap[ifcObject as IfcElement];
                        foreach (KeyValuePair<AttributeDefinition, object> kv in atts)
                        {
                            if (assembly.Attributes.ContainsKey(kv.Key))
                            {
                                object attToCheck = assembly.Attributes[kv.Key];
                            }
                            else
                                assembly.Attributes.Add(kv.Key, kv.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns a material relation into attributes. A single material gives Material, and a list
        /// gives Material0, Material1 and so on. A layer set, used directly or through a usage,
        /// gives MaterialLayer0 with the layer's material name and MaterialLayerThickness0 as a
        /// Length, and so on for each layer. Other material kinds give an empty collection.
        /// </summary>
        AttributeCollection ConvertRelAssociatesMaterial(IfcRelAssociatesMaterial ram)
        {
            AttributeCollection atts = new AttributeCollection();

            // ram.RelatedObjects -> one or more objects
            if (ram.RelatingMaterial is IfcMaterial)
            {
                IfcMaterial mat = ram.RelatingMaterial as IfcMaterial;
                AddAttributeToCollection("Material", mat.Name.Value, atts);
            }
            else if (ram.RelatingMaterial is IfcMaterialList)
            {
                IfcMaterialList matList = ram.RelatingMaterial as IfcMaterialList;
                for (int count = 0; count < matList.Materials.Length; count++ )
                {
                    IfcMaterial mat = matList.Materials[count];
                    AddAttributeToCollection("Material" + count.ToString(), mat.Name.Value, atts);
                }   
            }
            else if (ram.RelatingMaterial is IfcMaterialLayerSetUsage)
            {
                IfcMaterialLayerSetUsage mlsu = ram.RelatingMaterial as IfcMaterialLayerSetUsage;
                for (int count = 0; count < mlsu.ForLayerSet.MaterialLayers.Length; count++)
                {
                    IfcMaterialLayer layer = mlsu.ForLayerSet.MaterialLayers[count];
                    // Layers without a material still record their thickness, so a thickness index
                    // can exist without a matching name attribute.
                    if(layer.Material != null)
                        AddAttributeToCollection("MaterialLayer" + count.ToString(), layer.Material.Name.Value, atts);
                    // For example, a layer 0.2 thick in a metre project, with a length factor of
                    // 1000, becomes a Length of 200.
                    Length depth = (Length)ConvertLengthMeasure(layer.LayerThickness.Value);
                    AddAttributeToCollection("MaterialLayerThickness" + count.ToString(), depth, atts);
                }
 
            }
            else if (ram.RelatingMaterial is IfcMaterialLayerSet)
            {
                IfcMaterialLayerSet mls = ram.RelatingMaterial as IfcMaterialLayerSet;
                for (int count = 0; count < mls.MaterialLayers.Length; count++)
                {
                    IfcMaterialLayer layer = mls.MaterialLayers[count];
                    if (layer.Material != null)
                        AddAttributeToCollection("MaterialLayer" + count.ToString(), layer.Material.Name.Value, atts);
                    Length depth = (Length)ConvertLengthMeasure(layer.LayerThickness.Value);
                    AddAttributeToCollection("MaterialLayerThickness" + count.ToString(), depth, atts);
                }
            }

            return atts;
        }

        /// <summary>
        /// Chooses the converter by the kind of property definition. Any other kind throws, and the
        /// relationship loop logs that against the relation's entity number.
        /// </summary>
        AttributeCollection ConvertRelDefinesByProperties(IfcRelDefinesByProperties rdbp)
        {
            // rdbp.RelatedObjects -> one or more objects
            AttributeCollection atts = null;
           
            if (rdbp.RelatingPropertyDefinition is IfcPropertySet)
                atts = ConvertPropertySet(rdbp.RelatingPropertyDefinition as IfcPropertySet);
            else if (rdbp.RelatingPropertyDefinition is IfcElementQuantity)
                atts = ConvertElementQuantity(rdbp.RelatingPropertyDefinition as IfcElementQuantity);
            else
                throw new NotImplementedException();

            return atts;
        }

        /// <summary>
        /// Converts one simple quantity to a typed value. Areas, volumes and weights are multiplied
        /// by their project factors and wrapped as Area, Volume and Mass, and lengths go through
        /// the length factor. Counts and times are returned unscaled. For example, an area of 1.5
        /// in square metres becomes Area 1,500,000. Other quantity kinds throw
        /// NotImplementedException.
        /// </summary>
        object ConvertPhysicalQuantity(IfcPhysicalQuantity physicalQuantity)
        {
            object obj = null;

            if (physicalQuantity is IfcQuantityArea)
            {
                IfcQuantityArea qa = physicalQuantity as IfcQuantityArea;
                obj = (Area)(this.mAreaFactor * qa.AreaValue.Value);
            }
            else if (physicalQuantity is IfcQuantityCount)
            {
                IfcQuantityCount qc = physicalQuantity as IfcQuantityCount;
                obj = qc.CountValue.Value;
            }
            else if (physicalQuantity is IfcQuantityLength)
            {
                IfcQuantityLength ql = physicalQuantity as IfcQuantityLength;
                obj = (Length)ConvertLengthMeasure(ql.LengthValue);
            }
            else if (physicalQuantity is IfcQuantityTime)
            {
                IfcQuantityTime qt = physicalQuantity as IfcQuantityTime;
                obj = qt.TimeValue.Value;
            }
            else if (physicalQuantity is IfcQuantityVolume)
            {
                IfcQuantityVolume qv = physicalQuantity as IfcQuantityVolume;
                obj = (Volume)(this.mVolumeFactor * qv.VolumeValue.Value);
            }
            else if (physicalQuantity is IfcQuantityWeight)
            {
                IfcQuantityWeight qw = physicalQuantity as IfcQuantityWeight;
                obj = (Mass)(this.mMassFactor * qw.WeightValue.Value);
            }
            else
                throw new NotImplementedException();

            return obj;
        }

        /// <summary>
        /// Flattens a quantity set into attributes named after each quantity. The members of a
        /// complex quantity are added under their own names, one level deep, into the same
        /// collection. A repeated name with the same value type keeps the first value.
        /// </summary>
        AttributeCollection ConvertElementQuantity(IfcElementQuantity elementQuantity)
        {
            AttributeCollection atts = new AttributeCollection();

            foreach (IfcPhysicalQuantity physQuantity in elementQuantity.Quantities)
            {
                if (physQuantity is IfcPhysicalSimpleQuantity)
                {
                    object obj = ConvertPhysicalQuantity(physQuantity);
                    if (obj != null)
                        AddAttributeToCollection(physQuantity.Name.Value, obj, atts);
                }
                else if (physQuantity is IfcPhysicalComplexQuantity)
                {
                    IfcPhysicalComplexQuantity pcQuantity = physQuantity as IfcPhysicalComplexQuantity;
                    foreach (IfcPhysicalQuantity has in pcQuantity.HasQuantities)
                    {
                        object obj = ConvertPhysicalQuantity(has);
                        if (obj != null)
                            AddAttributeToCollection(has.Name.Value, obj, atts);
                    }
                }
            }

            return atts;
        }

        /// <summary>
        /// Dispatches on the three IfcValue families. Any other value gives null, which
        /// AddAttributeToCollection then skips, so that property adds no attribute.
        /// </summary>
        object ConvertValue(IfcValue value)
        {
            if (value is IfcMeasureValue)
                return ConvertMeasureValue(value as IfcMeasureValue);
            else if (value is IfcSimpleValue)
                return ConvertSimpleValue(value as IfcSimpleValue);
            else if (value is IfcDerivedMeasureValue)
                return ConvertDerivedMeasureValue(value as IfcDerivedMeasureValue);
            else
                return null;
        }

        object ConvertPropertySingleValue(IfcPropertySingleValue psv)
        {
            return ConvertValue(psv.NominalValue);
        }

        /// <summary>
        /// Adds one property to atts, recursing through complex properties so their members appear
        /// flat under their own names. Unsupported property kinds, and references to anything other
        /// than a material, throw NotImplementedException, so the whole relationship is logged as
        /// failed.
        /// </summary>
        void ConvertProperty(IfcProperty property, AttributeCollection atts)
        {
            if (property is IfcPropertySingleValue)
            {
                object obj = ConvertPropertySingleValue(property as IfcPropertySingleValue);
                AddAttributeToCollection(property.Name.Value, obj, atts);
            }
            else if (property is IfcPropertyEnumeratedValue)
            {
                IfcPropertyEnumeratedValue epv = property as IfcPropertyEnumeratedValue;
                string enumeratedValues = string.Empty;
                // Enumerated values are converted and joined with no separator, so values A and B
                // give AB. Null entries are skipped, and an empty result adds nothing.
                foreach (IfcValue value in epv.EnumerationValues)
                {
                    if (value != null)
                    {
                        object obj = ConvertValue(value);
                        enumeratedValues += obj.ToString();
                    }
                }

                if (enumeratedValues != string.Empty)
                    AddAttributeToCollection(property.Name.Value, enumeratedValues, atts);
            }
            else if (property is IfcComplexProperty)
            {
                foreach (IfcProperty sub in (property as IfcComplexProperty).HasProperties)
                    ConvertProperty(sub, atts);
            }
            else if (property is IfcPropertyReferenceValue)
            {
                // IfcMaterial
                object propPropertyReferenceValue = string.Empty;
                IfcPropertyReferenceValue prv = property as IfcPropertyReferenceValue;
                if (prv.PropertyReference is IfcMaterial)
                {
                    propPropertyReferenceValue = (prv.PropertyReference as IfcMaterial).Name.Value;
                }
                else
                {
                    throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertProperty", prv.PropertyReference.GetType().Name));
                }

                AddAttributeToCollection(prv.Name.Value, propPropertyReferenceValue, atts);
            }
            else
                throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertProperty", property.GetType().Name));
        }

        /// <summary>
        /// Each property of the set converts into one shared collection; an exception from any
        /// property abandons the whole set.
        /// </summary>
        AttributeCollection ConvertPropertySet(IfcPropertySet ps)
        {
            AttributeCollection atts = new AttributeCollection();
            foreach (IfcProperty prop in ps.HasProperties)
                ConvertProperty(prop, atts);

            return atts;
        }

        /// <summary>
        /// Finds or creates the attribute definition keyed by the name plus the value's runtime
        /// type name, then adds the value unless the collection already holds that definition. For
        /// example, Width holding a double uses the key WidthSystem.Double, so a Width holding a
        /// string gets a separate definition. Null values are ignored.
        /// </summary>
        void AddAttributeToCollection(string name, object value, AttributeCollection attribCollection)
        {
            if (value != null)
            {
                Type t = value.GetType();
                AttributeDefinition def = mModel.GetAttributeDefinition(name + t.ToString());
                if (def == null)
                {
                    def = mModel.AddUserAttributeDefinition(name, t);
                    def.Key = name + t.ToString();
                }

                if(!attribCollection.ContainsKey(def))
                    attribCollection.Add(def, value);
            }
        }

        /// <summary>
        /// Builds a coordinate system from a 2D or 3D placement, with the origin in converted
        /// length units. Any other placement kind gives null.
        /// </summary>
        CoordinateSystem ConvertAxis2Placement(IfcAxis2Placement a2p)
        {
            if (a2p is IfcAxis2Placement3D)
            {
                IfcAxis2Placement3D a2p3 = a2p as IfcAxis2Placement3D;
                CoordinateSystem cs = new CoordinateSystem();

                if (a2p3.Location != null)
                    cs.Origin = ConvertCartesianPoint3(a2p3.Location);

                // The axes are replaced only when both directions are given; otherwise the new
                // system keeps its default axes. X is then rebuilt from Y and Z, so a RefDirection
                // that leans towards Axis does not go into the frame unchanged.
                if (a2p3.Axis != null && a2p3.RefDirection != null)
                {
                    // 1. AxisZ is Axis
                    // 2. AxisX is RefDirection
                    // 3. AxisY is AxisZ * AxisX
                    // 4. AxisX is AxisY * AxisZ

                    cs.AxisZ = this.ConvertDirection(a2p3.Axis);
                    cs.AxisX = this.ConvertDirection(a2p3.RefDirection);
                    cs.AxisY = (cs.AxisZ * cs.AxisX).GetNormalizedCopy();
                    cs.AxisX = (cs.AxisY * cs.AxisZ).GetNormalizedCopy();
                }

                return cs;
            }
            else if (a2p is IfcAxis2Placement2D)
            {
                // A 2D placement keeps Z as the global Z axis and takes X from RefDirection. X is
                // not rebuilt afterwards.
                IfcAxis2Placement2D a2p2 = a2p as IfcAxis2Placement2D;
                CoordinateSystem cs = new CoordinateSystem();

                if (a2p2.Location != null)
                    cs.Origin = ConvertCartesianPoint3(a2p2.Location);

                if (a2p2.RefDirection != null)
                {
                    // 1. AxisZ is Z axis
                    // 2. AxisX is RefDirection
                    // 3. AxisY is AxisZ * AxisX

                    cs.AxisZ = Vector3.ZAxis;
                    cs.AxisX = this.ConvertDirection(a2p2.RefDirection);
                    cs.AxisY = (cs.AxisZ * cs.AxisX).GetNormalizedCopy();
                }

                return cs;
            }

            return null;
        }

        /// <summary>
        /// Two direction ratios give a vector in the XY plane as stored, so (3,4) stays at length
        /// 5. Three ratios are normalised, so (0,0,2) becomes (0,0,1). Any other count throws
        /// NotImplementedException. Directions carry no length units.
        /// </summary>
        Vector3 ConvertDirection(IfcDirection dir)
        {
            switch (dir.DirectionRatios.Length)
            {
                case 2:
                    {
                        return new Vector3(dir.DirectionRatios[0], dir.DirectionRatios[1], 0);
                    }
                case 3:
                    {
                        Vector3 v = new Vector3(dir.DirectionRatios[0], dir.DirectionRatios[1], dir.DirectionRatios[2]);
                        v = v.GetNormalizedCopy();
                        return v;
                    }
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Resolves a chain of local placements recursively. The parent chain is resolved first and
        /// the relative placement is then mapped into it, so a placement several levels deep ends
        /// up in global coordinates. A missing parent ends the chain, and the relative system is
        /// used as it is. Other placement kinds give null.
        /// </summary>
        CoordinateSystem ConvertObjectPlacement(IfcObjectPlacement op)
        {
            if (op is IfcLocalPlacement)
            {
                IfcLocalPlacement localPlacement = op as IfcLocalPlacement;

                CoordinateSystem csParent = ConvertObjectPlacement(localPlacement.PlacementRelTo);
                CoordinateSystem csRelative = ConvertAxis2Placement(localPlacement.RelativePlacement);

                if (csParent == null)
                    return csRelative;

                CoordinateSystem cs = new CoordinateSystem();

                // The origin is mapped as a position and the three axes as vectors, so the
                // parent's origin moves only the point, not the directions.
                cs.Origin = csParent.PositionLocalToGlobal(csRelative.Origin);
                cs.AxisX = csParent.VectorLocalToGlobal(csRelative.AxisX);
                cs.AxisY = csParent.VectorLocalToGlobal(csRelative.AxisY);
                cs.AxisZ = csParent.VectorLocalToGlobal(csRelative.AxisZ);

                return cs;
            }

            return null;
        }

        // if both set sort out for calculating outer bounds
        List<IfcFaceBound> CollectFaceBounds(IfcFaceBound[] fba, out bool calculateOuter)
        {
            // Outer bounds are placed first, then the other bounds, each group in input order.
            // ConvertFace takes the face plane from the first loop, so a marked outer bound
            // defines the plane.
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
        /// Reads only the first two coordinates, each scaled by the length factor; any z value is
        /// dropped.
        /// </summary>
        Vector2 ConvertCartesianPoint2(IfcCartesianPoint cp)
        {
            return new Vector2(ConvertLengthMeasure(cp.Coordinates[0]), ConvertLengthMeasure(cp.Coordinates[1]));
        }

        /// <summary>
        /// Every length read from the file passes through here. In a metre project, with a factor
        /// of 1000, a value of 0.3 becomes 300.
        /// </summary>
        double ConvertLengthMeasure(IfcLengthMeasure value)
        {
            return this.mLengthFactor * value.Value;
        }

        /// <summary>
        /// Two-coordinate points get z = 0, so 2D profile and placement points fit the 3D geometry.
        /// Other coordinate counts throw.
        /// </summary>
        Vector3 ConvertCartesianPoint3(IfcCartesianPoint cp)
        {
            switch (cp.Coordinates.Length)
            {
                case 2:
                    {
                        return new Vector3(ConvertLengthMeasure(cp.Coordinates[0]), ConvertLengthMeasure(cp.Coordinates[1]), 0);
                    }
                case 3:
                    {
                        return new Vector3(ConvertLengthMeasure(cp.Coordinates[0]), ConvertLengthMeasure(cp.Coordinates[1]), ConvertLengthMeasure(cp.Coordinates[2]));
                    }
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns one shared Vertex per point key, so faces that meet at a point reference the
        /// same vertex. The map belongs to ConvertConnectedFaceSet and lasts for one face set.
        /// </summary>
        Vertex ConvertVertex(IfcCartesianPoint cp, Dictionary<IfcCartesianPoint, Vertex> vertexMap)
        {
            if (vertexMap.ContainsKey(cp))
                return vertexMap[cp];

            Vertex v = new Vertex(ConvertCartesianPoint3(cp));
            vertexMap.Add(cp, v);
            return v;
        }

        void OrderLoops(ref List<Loop> loopList)
        {
        }

        /// <summary>
        /// Builds a planar face from the IFC face's poly loops, sharing vertices and edges with
        /// other faces of the same shell through vertexMap and edgeMap. Each boundary segment
        /// becomes a coedge on an edge keyed by its two point numbers, lowest first. The coedge's
        /// direction says whether the loop runs along the edge or against it. The plane comes from
        /// the first loop. Bounds that are not poly loops throw NotImplementedException.
        /// </summary>
        Face ConvertFace(IfcFace f, Dictionary<IfcCartesianPoint, Vertex> vertexMap, Dictionary<string, Edge> edgeMap)
        {
            bool calculateOuter;
            List<IfcFaceBound> bounds = this.CollectFaceBounds(f.Bounds, out calculateOuter);

            List<Loop> loopList = new List<Loop>();
            foreach (IfcFaceBound bound in bounds)
            {
                Loop loop = null;
                IfcLoop polyLoop = bound.Bound;
                List<Coedge> coedges = new List<Coedge>();

                if (polyLoop is IfcPolyLoop)
                {
                    IfcPolyLoop pl = polyLoop as IfcPolyLoop;

                    // Reversing here also rewrites the IFC data: Orientation becomes true and
                    // Polygon is replaced by its reverse. Later reads of this bound, including a
                    // second conversion of it, see the flipped loop.
                    if (bound.Orientation == false)
                    {
                        // if this IfcFaceBound is a Void then reverse this polygon set so that it's winding is reversed due to it being a void and the winding should be reversed
                        // found an example that suggests this implementation is the one to be used
                        bound.Orientation = true;
                        pl.Polygon = pl.Polygon.Reverse().ToArray();
                    }

                    //.OPPOSITE. - if the normal vector to the face that would otherwise be based
                    //on the bounded area, points in the opposite hemisphere of space compared to the normal
                    //vector of p and the Orientation of the boundedSurface is true
                    //or if the normal vector to the face that would otherwise be based
                    //on the bounded area, points in the same hemisphere of space compared to the normal
                    //vector of p and the Orientation of the boundedSurface is false
                    for (int count = 0; count < pl.Polygon.Length; count++)
                    {
                        // use the lower number first, and the higher number second so that the direction is opposite on any mathcing coedges
                        
                        // Orientation == true
                        IfcCartesianPoint cp1 = pl.Polygon[count];
                        // The modulo closes the loop by pairing the last point with the first.
                        IfcCartesianPoint cp2 = pl.Polygon[(count + 1) % pl.Polygon.Length];
                        // For example, a loop #5, #9, #3 gives edge 5-9 forward, edge 3-9 reversed
                        // for the step from 9 to 3, and edge 3-5 forward. Only a traversal from
                        // the lower to the higher number is forward.
                        IfcCartesianPoint cpOrigin = cp1.Number < cp2.Number ? cp1 : cp2;
                        IfcCartesianPoint cpEnd = cp1.Number > cp2.Number ? cp1 : cp2;

                        Vertex v1 = ConvertVertex(cpOrigin, vertexMap);
                        Vertex v2 = ConvertVertex(cpEnd, vertexMap);

                        // The key string ties every face that walks this boundary segment to one
                        // Edge; points #9 and #3 give 3-9 whichever way they are walked.
                        string edgeString = string.Format("{0}-{1}", cpOrigin.Number, cpEnd.Number);
                        Edge edge = null;
                        if (edgeMap.ContainsKey(edgeString))
                        {
                            edge = edgeMap[edgeString];
                        }
                        else
                        {
                            edge = new Edge(v1, v2);
                            edgeMap.Add(edgeString, edge);
                        }

                        Coedge coedge = null;
                        // if the order of the verts matches the start, or in this case, lower value cp's order
                        // then the direction should be same / forwards
                        if ((cp1 == cpOrigin) == bound.Orientation)
                        {
                            // if the forward edge exists
                            if (edge.ForwardCoedge == null)
                            {
                                coedge = new Coedge(loop, edge, Coedge.Direction.Forward);
                            }
                            else
                            {
                                edgeMap.Remove(edgeString);
                                edge = new Edge(v1, v2);
                                edgeMap.Add(edgeString, edge);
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
                                edgeMap.Remove(edgeString);
                                edge = new Edge(v1, v2);
                                edgeMap.Add(edgeString, edge);
                                coedge = new Coedge(loop, edge, Coedge.Direction.Reversed);
                            }
                        }

                        coedges.Add(coedge);
                    }
                }
                else
                    throw new NotImplementedException();

                loop = new Loop(coedges.ToArray());
                loopList.Add(loop);
            }

            if(calculateOuter)
                this.OrderLoops(ref loopList);

            Plane plane = null;
            // The plane passes through the first vertex of the first loop, with a normal that
            // Functions.CalculateNormal computes from all of that loop's start positions. A face
            // with no bounds gets a null plane.
            if (loopList.Count > 0)
            {
                // create the plane surface
                List<Vector3> positions = new List<Vector3>();
                foreach (Coedge c in loopList[0].CoedgeList)
                    positions.Add(c.StartVertex.Position);

                Vector3 referencePosition = positions[0];
                Vector3 referenceNormal = Functions.CalculateNormal(positions);
                plane = new Plane(positions[0], referenceNormal);
            }

            return new Face(plane, loopList.ToArray());
        }

        /// <summary>
        /// Reorients the bounds of a set of faces so that neighbouring faces walk their shared
        /// edges in opposite directions. It groups connected faces into shells and flips each shell
        /// as a whole with OrientShell. Edges used by more than two face boundaries count as
        /// non-manifold and never carry orientation from one face to the next. Only the Orientation
        /// flags of the IFC face bounds are written.
        /// </summary>
        void FixShell(IfcFace[] faceArray)
        {
            // walk through and create a vertex order map
            // {point1, point2} -> # of times this ordering was used
            Dictionary<Tuple<int, int>, int> vertexOrderMap = new Dictionary<Tuple<int, int>, int>();
            foreach (IfcFace face in faceArray)
            {
                foreach (IfcFaceBound fb in face.Bounds)
                {
                    IfcLoop bound = fb.Bound;
                    if (bound is IfcPolyLoop)
                    {
                        IfcPolyLoop pl = bound as IfcPolyLoop;
                        for (int count = 0; count < pl.Polygon.Length; count++)
                        {
                            int nextCount = (count + 1) % pl.Polygon.Length;

                            int point1 = pl.Polygon[count].Number;
                            int point2 = pl.Polygon[nextCount].Number;

                            // Edges are counted undirected, keyed by the lower then the higher
                            // point number, so a segment walked as 4-7 in one face and 7-4 in
                            // another counts twice.
                            Tuple<int, int> t = new Tuple<int, int>(Math.Min(point1, point2), Math.Max(point1, point2));
                            if (vertexOrderMap.ContainsKey(t))
                                vertexOrderMap[t] = vertexOrderMap[t] + 1;
                            else
                                vertexOrderMap[t] = 1;
                        }
                    }
                }
            }

            // collect the non-manifold list
            List<Tuple<int, int>> nonManifoldEdges = new List<Tuple<int, int>>();
            foreach (Tuple<int, int> t in vertexOrderMap.Keys)
            {
                // On a closed box every edge is walked by two faces and counts 2. An edge where
                // three faces meet counts 3 and is listed here.
                if (vertexOrderMap[t] > 2)
                    nonManifoldEdges.Add(t);
            }

            // Faces leave remainingFaces as they join a shell, and the first remaining face seeds
            // each new shell with its own orientation. coedgeList is declared outside the loop, so
            // open coedges left from one shell are still present while the next shell grows.
            List<IfcFace> remainingFaces = new List<IfcFace>(faceArray);
            List<Tuple<int, int>> coedgeList = new List<Tuple<int, int>>();

            // first face of the first shell correct
            do
            {
                int remaining = 0;
                List<IfcFace> faceList = new List<IfcFace>();
                IfcFace firstFace = remainingFaces[0];
                faceList.Add(firstFace);
                // The seed face's directed coedges are recorded as open, except those on
                // non-manifold edges.
                foreach (Tuple<int, int> t in GetCoedges(firstFace))
                {
                    Tuple<int, int> actualTuple = new Tuple<int, int>(Math.Min(t.Item1, t.Item2), Math.Max(t.Item1, t.Item2));
                    if (!nonManifoldEdges.Contains(actualTuple))
                        coedgeList.Add(t);
                }
                remainingFaces.RemoveAt(0);

                // run through the list several times until we are no longer adding faces
                do
                {
                    // MakeShellConsistent is repeated until a pass adds no face, since within one
                    // pass a face can only match coedges already open when the pass reaches it.
                    remaining = remainingFaces.Count;
                    faceList.AddRange(this.MakeShellConsistent(coedgeList, remainingFaces, nonManifoldEdges));
                }
                while (remaining > remainingFaces.Count);

                // orient the shell overall for what is likely to be an outer shell
                this.OrientShell(faceList);
            }
            while (remainingFaces.Count > 0);
        }

        /// <summary>
        /// Decides whether a shell faces inward and, if so, flips every bound in it. The point with
        /// the largest converted x is found first, because an outward-facing boundary at that
        /// extreme should face +x. Among the bounds that contain that point, the normal most
        /// aligned with the X axis decides: a negative value flips the whole shell.
        /// </summary>
        void OrientShell(List<IfcFace> faceList)
        {
            // for now, the test face is the one with the highest number x
            int testFaceNumber = 0;
            // testFaceNumber holds the entity number of the extreme point, not of a face; faces
            // are matched to it below by their points' numbers.
            double maxXPosition = double.MinValue;
            foreach (IfcFace face in faceList)
            {
                foreach (IfcFaceBound fb in face.Bounds)
                {
                    IfcLoop bound = fb.Bound;
                    if (bound is IfcPolyLoop)
                    {
                        IfcPolyLoop pl = bound as IfcPolyLoop;
                        foreach (IfcCartesianPoint point in pl.Polygon)
                        {
                            double x = this.ConvertLengthMeasure(point.Coordinates[0]);
                            if (x > maxXPosition)
                            {
                                testFaceNumber = point.Number;
                                maxXPosition = x;
                            }
                        }
                    }
                }
            }

            List<IfcCartesianPoint[]> polyPropertiesList = new List<IfcCartesianPoint[]>();

            double dotProductForTestFace = 0;
            foreach (IfcFace face in faceList)
            {
                foreach (IfcFaceBound fb in face.Bounds)
                {
                    IfcLoop bound = fb.Bound;
                    if (bound is IfcPolyLoop)
                    {
                        IfcPolyLoop pl = bound as IfcPolyLoop;
                        // The polygon is read in its effective direction, reversed when
                        // Orientation is false, so the normal reflects the orientation chosen by
                        // MakeShellConsistent.
                        IfcCartesianPoint[] polygon = fb.Orientation ? pl.Polygon : pl.Polygon.Reverse().ToArray();

                        // check if this is the test face
                        bool isTestFace = false;
                        foreach (IfcCartesianPoint cp in polygon)
                        {
                            if (cp.Number == testFaceNumber)
                            {
                                isTestFace = true;
                                break;
                            }
                        }

                        // if so calculate the normal
                        if (isTestFace)
                        {
                            List<Vector3> points = new List<Vector3>();
                            foreach (IfcCartesianPoint cp in polygon)
                            {
                                points.Add(this.ConvertCartesianPoint3(cp));
                            }

                            Vector3 testNormal = Functions.CalculateNormal(points);

                            double dotProduct = testNormal % Vector3.XAxis;

                            // When several faces touch the extreme point, the one whose value has
                            // the largest magnitude wins, for example -0.9 over 0.3, and its sign
                            // decides the flip.
                            if (Math.Abs(dotProduct) > Math.Abs(dotProductForTestFace))
                                dotProductForTestFace = dotProduct;
                        }
                    }
                }
            }

            // A value of zero, when no face at the point had any x alignment, leaves the shell as
            // it is.
            if (dotProductForTestFace < 0)
            {
                // turn all the faces the other way
                foreach (IfcFace face in faceList)
                {
                    foreach (IfcFaceBound fb in face.Bounds)
                        fb.Orientation = !fb.Orientation;
                }
            }
        }

        /// <summary>
        /// Lists a face's directed boundary segments as point-number pairs in effective direction,
        /// including the closing segment. For example, bound 1, 2, 3 with Orientation false reads
        /// 3, 2, 1 and gives (3,2), (2,1), (1,3).
        /// </summary>
        List<Tuple<int, int>> GetCoedges(IfcFace face)
        {
            List<Tuple<int, int>> coedgeList = new List<Tuple<int, int>>();

            foreach (IfcFaceBound fb in face.Bounds)
            {
                IfcLoop bound = fb.Bound;
                if (bound is IfcPolyLoop)
                {
                    IfcPolyLoop pl = bound as IfcPolyLoop;
                    IfcCartesianPoint[] polygon = fb.Orientation ? pl.Polygon : pl.Polygon.Reverse().ToArray();

                    for (int count = 0; count < polygon.Length; count++)
                    {
                        int p1 = polygon[count].Number;
                        int p2 = polygon[(count + 1) % polygon.Length].Number;

                        coedgeList.Add(new Tuple<int, int>(p1, p2));
                    }
                }
            }

            return coedgeList;
        }

        /// <summary>
        /// Makes one pass that attaches faces to the growing shell. A face joins when any of its
        /// raw segments matches an open coedge: the same direction sets Orientation false, so its
        /// effective direction opposes the neighbour, and the opposite direction sets it true. The
        /// face's effective coedges then close matching open ones, and the rest become open unless
        /// they lie on non-manifold edges. Joined faces are returned and removed from
        /// unconnectedFaces.
        /// </summary>
        List<IfcFace> MakeShellConsistent(List<Tuple<int, int>> coedgeList, List<IfcFace> unconnectedFaces, List<Tuple<int, int>> nonManifoldEdges)
        {
            List<IfcFace> newConsistentfaces = new List<IfcFace>();

            foreach (IfcFace face in unconnectedFaces)
            {
                bool madeFaceConsistent = false;
                foreach (IfcFaceBound fb in face.Bounds)
                {
                    IfcLoop bound = fb.Bound;
                    if (bound is IfcPolyLoop)
                    {
                        IfcPolyLoop pl = bound as IfcPolyLoop;

                        // Every segment is tested, so when segments disagree, the last match in
                        // the loop decides the bound's Orientation.
                        for (int count = 0; count < pl.Polygon.Length; count++)
                        {
                            int nextCount = (count + 1) % pl.Polygon.Length;

                            int point1 = pl.Polygon[count].Number;
                            int point2 = pl.Polygon[nextCount].Number;

                            Tuple<int, int> tuple = new Tuple<int, int>(point1, point2);
                            // Segments are compared as stored in Polygon, not in effective
                            // direction, because Orientation is being decided here.
                            if (coedgeList.Contains(tuple)) // same orientation
                            {
                                fb.Orientation = false;
                                madeFaceConsistent = true;
                            }
                            else
                            {
                                // reversed orientation
                                tuple = new Tuple<int, int>(point2, point1);
                                if (coedgeList.Contains(tuple))
                                {
                                    fb.Orientation = true;
                                    madeFaceConsistent = true;
                                }
                            }
                        }
                    }
                }

                if (madeFaceConsistent)
                {
                    newConsistentfaces.Add(face);

                    // A segment whose reverse is already open closes that pair, so both sides of
                    // the shared edge are accounted for. Any other segment is left open for faces
                    // still to come.
                    foreach (Tuple<int, int> t in GetCoedges(face))
                    {
                        Tuple<int, int> reversedTuple = new Tuple<int, int>(t.Item2, t.Item1);
                        if (coedgeList.Contains(reversedTuple))
                        {
                            coedgeList.Remove(reversedTuple);
                        }
                        else
                        {
                            // if it's not a non-manifold vertex store it
                            Tuple<int, int> actualTuple = new Tuple<int, int>(Math.Min(t.Item1, t.Item2), Math.Max(t.Item1, t.Item2));
                            if (!nonManifoldEdges.Contains(actualTuple))
                                coedgeList.Add(t);
                        }
                    }
                }
            }

            // remove the new consistent faces from the unconnected list
            foreach (IfcFace newFace in newConsistentfaces)
            {
                // Removal waits until the loop ends, because changing unconnectedFaces during its
                // foreach would throw InvalidOperationException.
                unconnectedFaces.Remove(newFace);
            }

            return newConsistentfaces;
        }

        /// <summary>
        /// Converts one connected face set into a shell, with fresh vertex and edge maps so that
        /// vertices and edges are shared only between faces of this set.
        /// </summary>
        Shell ConvertConnectedFaceSet(IfcConnectedFaceSet connectedFaceSet)
        {
            List<Face> faceList = new List<Face>();
            Dictionary<IfcCartesianPoint, Vertex> vertexMap = new Dictionary<IfcCartesianPoint, Vertex>();
            Dictionary<string, Edge> edgeMap = new Dictionary<string, Edge>();

            foreach (IfcFace f in connectedFaceSet.CfsFaces)
            {
                Face face = this.ConvertFace(f, vertexMap, edgeMap);
                faceList.Add(face);
            }

            return new Shell(faceList.ToArray());
        }

        /// <summary>
        /// Only the outer shell is converted; the result is a solid with a single lump.
        /// </summary>
        BrepSolid ConvertFacetedBrep(IfcFacetedBrep facetedBrep)
        {
            Shell shell = this.ConvertConnectedFaceSet(facetedBrep.Outer);
            if (shell != null)
                return new BrepSolid(new Lump(shell));
            return null;
        }

        /// <summary>
        /// All face sets of the surface model go into one lump as separate shells. With no shells
        /// the result is null.
        /// </summary>
        BrepSolid ConvertFaceBasedSurfaceModel(IfcFaceBasedSurfaceModel fbsm)
        {
            List<Shell> shellList = new List<Shell>();
            foreach (IfcConnectedFaceSet faceSet in fbsm.FbsmFaces)
            {
                Shell shell = this.ConvertConnectedFaceSet(faceSet);
                if (shell != null)
                    shellList.Add(shell);
            }

            if (shellList.Count > 0)
                return new BrepSolid(new Lump(shellList.ToArray()));
            return null;
        }




        /// <summary>
        /// Turns a composite curve into coedges. Each polyline segment gives one edge per pair of
        /// points, each with its own new vertices, and each trimmed curve gives one edge. SameSense
        /// false walks a polyline backwards with reversed coedges. With connectEdges the curve is
        /// treated as closed, and consecutive coedges are made to share their joining vertex.
        /// </summary>
        List<Coedge> ConvertCompositeCurve(IfcCompositeCurve cc, bool connectEdges)
        {
            List<Coedge> coedges = new List<Coedge>();

            foreach (IfcCompositeCurveSegment segment in cc.Segments)
            {
                // ignore segment transition information (segment.Transition)

                if (segment.ParentCurve is IfcPolyline)
                {
                    IfcPolyline pl = segment.ParentCurve as IfcPolyline;

                    if (segment.SameSense)
                    {
                        // process each polyline segment in forwards order
                        for (int count = 0; count < pl.Points.Length - 1; count++)
                        {
                            Vertex v1 = new Vertex(this.ConvertCartesianPoint3(pl.Points[count]));
                            Vertex v2 = new Vertex(this.ConvertCartesianPoint3(pl.Points[count + 1]));
                            Edge e = new Edge(v1, v2);
                            Coedge c = new Coedge(null, e, Coedge.Direction.Forward);
                            coedges.Add(c);
                        }
                    }
                    else
                    {
                        // process each polyline segment in reverse order
                        for (int count = pl.Points.Length - 1; count > 0; count--)
                        {
                            // For example, points P0, P1, P2 against the sense give edge P1-P2 and
                            // then edge P0-P1, both reversed, so the traversal runs P2, P1, P0.
                            Vertex v1 = new Vertex(this.ConvertCartesianPoint3(pl.Points[count - 1]));
                            Vertex v2 = new Vertex(this.ConvertCartesianPoint3(pl.Points[count]));
                            Edge e = new Edge(v1, v2);
                            Coedge c = new Coedge(null, e, Coedge.Direction.Reversed);
                            coedges.Add(c);
                        }
                    }
                }
                else if (segment.ParentCurve is IfcTrimmedCurve)
                {
                    Edge e = this.ConvertTrimmedCurve(segment.ParentCurve as IfcTrimmedCurve);
                    Coedge c = segment.SameSense ? new Coedge(null, e, Coedge.Direction.Forward) : new Coedge(null, e, Coedge.Direction.Reversed);
                    coedges.Add(c);
                }
                else
                    throw new NotImplementedException();
            }

            if (connectEdges)
            {
                // if the end positions of sequential edges don't match then attempt to connect them
                // if this doesn't happen there are gaps in the construction item
                for (int count = 0; count < coedges.Count; count++)
                {
                    // The modulo pairs the last coedge with the first, so this check treats the
                    // curve as closed.
                    Coedge cPlus1 = coedges[count];
                    Coedge cNext = coedges[(count + 1) % coedges.Count];
                    // Ends closer than 0.5 in converted units, a squared distance under 0.25, are
                    // joined; a wider gap throws and fails the element. For example, in
                    // millimetres an end at x 100.0 and a start at x 100.3 are joined.
                    if ((cPlus1.EndVertex.Position - cNext.StartVertex.Position).LengthSquared() < (0.5 * 0.5))
                    {
                        // connect the edges
                        // can connect an edge by changing the edge (which one depending on orientation)
                        // or changing it's ReversedCoedge (which one)
                        if (cNext.Orientation == Coedge.Direction.Forward)
                            cNext.Edge.StartVertex = cPlus1.EndVertex;
                        else
                            cNext.Edge.EndVertex = cPlus1.EndVertex;
                    }
                    else
                        throw new Exception("sequential curves not connected in composite curve");
                }
            }

            return coedges;
        }

        /// <summary>
        /// Picks the first trimming value of the preferred kind: a point for CARTESIAN or a
        /// parameter for PARAMETER. With no match, or any other preference, it returns the first
        /// value. An empty list throws IndexOutOfRangeException.
        /// </summary>
        IfcTrimmingSelect GetTrimmingValue(IfcTrimmingPreference pref, params IfcTrimmingSelect[] values)
        {
            if (pref == IfcTrimmingPreference.CARTESIAN)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] is IfcCartesianPoint)
                        return values[i];
                }
            }
            else if (pref == IfcTrimmingPreference.PARAMETER)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] is IfcParameterValue)
                        return values[i];
                }
            }

            return values[0];
        }

        /// <summary>
        /// Builds a profile face in the XY plane from a profile definition, in converted length
        /// units. Parameterised profiles are built by Construct and then moved by their Position.
        /// Arbitrary, centre-line and composite profiles use the plane z = 0 directly, and a
        /// derived profile transforms its converted parent. A null profile throws, as does any kind
        /// not handled.
        /// </summary>
        Face ConvertProfileDef(IfcProfileDef pd)
        {
            if (pd == null)
                throw new NullReferenceException("missing profile definition in swept area solid");

            // Profile names are appended without a separator to mProfileDefName, which
            // ConvertIfcList clears per element. An element with two named profiles therefore
            // stores both names run together.
            if (pd.ProfileName.HasValue)
                this.mProfileDefName += pd.ProfileName.Value.Value;

            Face profileFace = null;

            if (pd is IfcParameterizedProfileDef)
            {
                IfcParameterizedProfileDef ppd = pd as IfcParameterizedProfileDef;

                // Hollow rectangles and hollow circles are tested before the solid kinds, since in
                // this schema each hollow type is also its solid type and would otherwise take
                // that branch.
                if (ppd is IfcRectangleHollowProfileDef)
                {
                    IfcRectangleHollowProfileDef rectH = ppd as IfcRectangleHollowProfileDef;
                    double innerFilletRadius = 0.0;
                    if (rectH.InnerFilletRadius.HasValue)
                        innerFilletRadius = this.ConvertLengthMeasure(rectH.InnerFilletRadius.Value.Value);

                    double outerFilletRadius = 0.0;
                    if (rectH.OuterFilletRadius.HasValue)
                        outerFilletRadius = this.ConvertLengthMeasure(rectH.OuterFilletRadius.Value.Value);

                    Construct.MakeRectangleHollowFace(this.ConvertLengthMeasure(rectH.XDim.Value),
                        this.ConvertLengthMeasure(rectH.YDim.Value),
                        this.ConvertLengthMeasure(rectH.WallThickness.Value),
                        innerFilletRadius, outerFilletRadius,
                        out profileFace);
                }
                else if (ppd is IfcRectangleProfileDef)
                {
                    IfcRectangleProfileDef rect = ppd as IfcRectangleProfileDef;
                    Construct.MakeRectangleFace(this.ConvertLengthMeasure(rect.XDim.Value),
                       this.ConvertLengthMeasure(rect.YDim.Value), out profileFace);
                }
                else if (ppd is IfcCircleHollowProfileDef)
                {
                    IfcCircleHollowProfileDef cHollow = ppd as IfcCircleHollowProfileDef;
                    Construct.MakeCircleHollowFace(this.ConvertLengthMeasure(cHollow.Radius.Value), this.ConvertLengthMeasure(cHollow.WallThickness.Value), out profileFace);
                }
                else if (ppd is IfcCircleProfileDef)
                {
                    IfcCircleProfileDef cPlain = ppd as IfcCircleProfileDef;
                    Construct.MakeCircleFace(this.ConvertLengthMeasure(cPlain.Radius.Value), out profileFace);
                }
                else if (ppd is IfcIShapeProfileDef)
                {
                    IfcIShapeProfileDef iShape = ppd as IfcIShapeProfileDef;

                    double filletRadius = 0.0;
                    if (iShape.FilletRadius.HasValue)
                        filletRadius = this.ConvertLengthMeasure(iShape.FilletRadius.Value.Value);

                    double flangeEdgeRadius = 0.0;
                    if (iShape.FlangeEdgeRadius.HasValue)
                        flangeEdgeRadius = ConvertLengthMeasure(iShape.FlangeEdgeRadius.Value.Value);

                    double flangeSlope = 0;
                    // The flange slope is passed as a tangent. The stored angle times the plane
                    // angle factor gives degrees, which are converted to radians before the
                    // tangent is taken. For example, 8 degrees with a factor of 1 gives
                    // tan(0.1396), about 0.14.
                    if (iShape.FlangeSlope.HasValue)
                        flangeSlope = Math.Tan(iShape.FlangeSlope.Value.Value * this.mPlaneAngleFactor * Math.PI / 180);

                    Construct.MakeIShapeFace(this.ConvertLengthMeasure(iShape.OverallDepth.Value),
                        this.ConvertLengthMeasure(iShape.OverallWidth.Value),
                        this.ConvertLengthMeasure(iShape.FlangeThickness.Value),
                        this.ConvertLengthMeasure(iShape.WebThickness.Value),
                        filletRadius, flangeEdgeRadius, flangeSlope, ref profileFace);
                }
                else if (ppd is IfcEllipseProfileDef)
                {
                    throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertProfileDef", ppd.GetType().Name));
                }
                else if (ppd is IfcTShapeProfileDef)
                {
                    IfcTShapeProfileDef t = ppd as IfcTShapeProfileDef;

                    double filletRadius = 0.0;
                    double flangeEdgeRadius = 0.0;
                    double webEdgeRadius = 0.0;
                    double webSlope = 0;
                    double flangeSlope = 0;

                    if (t.FilletRadius.HasValue)
                        filletRadius = this.ConvertLengthMeasure(t.FilletRadius.Value.Value);

                    if (t.FlangeEdgeRadius.HasValue)
                        flangeEdgeRadius = ConvertLengthMeasure(t.FlangeEdgeRadius.Value.Value);

                    if (t.WebEdgeRadius.HasValue)
                        webEdgeRadius = ConvertLengthMeasure(t.WebEdgeRadius.Value.Value);

                    // Slopes for the T, L and U shapes are passed to Construct as stored, without
                    // the plane angle factor or a tangent.
                    if (t.WebSlope.HasValue)
                        webSlope = t.WebSlope.Value.Value;

                    if (t.FlangeSlope.HasValue)
                        flangeSlope = t.FlangeSlope.Value.Value;

                    Construct.MakeTShapeFace(this.ConvertLengthMeasure(t.Depth.Value),
                        this.ConvertLengthMeasure(t.FlangeWidth.Value),
                        this.ConvertLengthMeasure(t.WebThickness.Value),
                        this.ConvertLengthMeasure(t.FlangeThickness.Value),
                        filletRadius, flangeEdgeRadius, webEdgeRadius, webSlope, flangeSlope,
                        ref profileFace);
                }
                else if (ppd is IfcLShapeProfileDef)
                {
                    IfcLShapeProfileDef l = ppd as IfcLShapeProfileDef;

                    double filletRadius = 0.0;
                    double edgeRadius = 0.0;
                    double legSlope = 0;

                    if (l.FilletRadius.HasValue)
                        filletRadius = this.ConvertLengthMeasure(l.FilletRadius.Value.Value);

                    if (l.EdgeRadius.HasValue)
                        edgeRadius = ConvertLengthMeasure(l.EdgeRadius.Value.Value);

                    if (l.LegSlope.HasValue)
                        legSlope = l.LegSlope.Value.Value;

                    Construct.MakeLShapeFace(this.ConvertLengthMeasure(l.Depth.Value), 
                        this.ConvertLengthMeasure(l.Width.Value.Value),
                        this.ConvertLengthMeasure(l.Thickness.Value),
                        filletRadius, edgeRadius, legSlope,
                        ref profileFace);
                }
                else if (ppd is IfcUShapeProfileDef)
                {
                    IfcUShapeProfileDef u = ppd as IfcUShapeProfileDef;

                    double filletRadius = 0.0;
                    double edgeRadius = 0.0;
                    double flangeSlope = 0;

                    if (u.FilletRadius.HasValue)
                        filletRadius = this.ConvertLengthMeasure(u.FilletRadius.Value.Value);

                    if (u.EdgeRadius.HasValue)
                        edgeRadius = ConvertLengthMeasure(u.EdgeRadius.Value.Value);

                    if (u.FlangeSlope.HasValue)
                        flangeSlope = u.FlangeSlope.Value.Value;

                    Construct.MakeUShapeFace(this.ConvertLengthMeasure(u.Depth.Value),
                        this.ConvertLengthMeasure(u.FlangeWidth.Value), 
                        this.ConvertLengthMeasure(u.WebThickness.Value), 
                        this.ConvertLengthMeasure(u.FlangeThickness.Value), 
                        filletRadius, edgeRadius, flangeSlope,
                        ref profileFace);
                }

                // Position is applied after the face is built, so the parameterised face ends up
                // in the profile's placement.
                CoordinateSystem cs = this.ConvertAxis2Placement(pd.Position);
                Transform.LocalToGlobal(profileFace, cs);
            }
            else if (pd is IfcArbitraryClosedProfileDef)
            {
                IfcArbitraryClosedProfileDef acpd = pd as IfcArbitraryClosedProfileDef;
                // ConvertCurveToLoop winds the outer curve not clockwise and inner curves
                // clockwise, so a profile with voids has its holes wound against its boundary.
                Loop outerCurveLoop = this.ConvertCurveToLoop(acpd.OuterCurve, true);

                if(acpd is IfcArbitraryProfileDefWithVoids)
                {
                    IfcArbitraryProfileDefWithVoids void_acpd = acpd as IfcArbitraryProfileDefWithVoids;
                    List<Loop> loopList = new List<Loop>();
                    loopList.Add(outerCurveLoop);

                    foreach (IfcCurve innerCurve in void_acpd.InnerCurves)
                    {
                        Loop innerLoop = this.ConvertCurveToLoop(innerCurve, false);
                        loopList.Add(innerLoop);
                    }

                    profileFace = new Face(new Plane(Vector3.Zero, Vector3.ZAxis), loopList.ToArray());
                }
                else
                    profileFace = new Face(new Plane(Vector3.Zero, Vector3.ZAxis), outerCurveLoop);
            }
            else if (pd is IfcCenterLineProfileDef)
            {
                IfcCenterLineProfileDef clpd = pd as IfcCenterLineProfileDef;
                if (clpd.Curve is IfcPolyline)
                {
                    Vector2[] pl = this.ConvertPolyline(clpd.Curve as IfcPolyline);
                    Loop outerCurveLoop = null;
                    // The centre line is thickened by the converted thickness into one closed
                    // loop.
                    Construct.MakeThickPolylineLoop(pl, this.ConvertLengthMeasure(clpd.Thickness.Value), out outerCurveLoop);
                    profileFace = new Face(new Plane(Vector3.Zero, Vector3.ZAxis), outerCurveLoop);
                }
                else
                    throw new NotImplementedException(string.Format("Not yet implemented {0} curve for IfcCenterLineProfileDef in ConvertProfileDef", clpd.Curve.GetType().Name));
            }
            else if (pd is IfcDerivedProfileDef)
            {
                IfcDerivedProfileDef dpd = pd as IfcDerivedProfileDef;
                // The parent profile is converted first, including its own position and name, and
                // is then moved as a whole by the operator's rotation, uniform scale and
                // translation.
                profileFace = ConvertProfileDef(dpd.ParentProfile);
                Matrix4 operatorMatrix = ConvertCartesianTransformationOperator(dpd.Operator);
                profileFace.Transform(operatorMatrix);
            }
            else if(pd is IfcCompositeProfileDef)
            {
                // Each member profile converts on its own, and all their loops go into one face on
                // the plane z = 0. Separate members therefore become several loops of one face.
                IfcCompositeProfileDef cpd = pd as IfcCompositeProfileDef;
                List<Loop> loopList = new List<Loop>();
                foreach(IfcProfileDef ipd in cpd.Profiles)
                {
                    Face face = ConvertProfileDef(ipd);
                    loopList.AddRange(face.LoopList);
                }

                profileFace = new Face(new Plane(Vector3.Zero, Vector3.ZAxis), loopList.ToArray());
            }
            else
                throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertProfileDef", pd.GetType().Name));

            return profileFace;
        }

        /// <summary>
        /// Converts a 2D profile curve into one loop in converted units. Polylines are wound so
        /// that an outer loop is not clockwise and an inner loop is, as judged by
        /// Functions.IsClockwise. Composite curves are stitched closed, and a circle is built as a
        /// circle face, placed, and its first loop taken. Other curve types throw.
        /// </summary>
        Loop ConvertCurveToLoop(IfcCurve curve, bool isOuter)
        {
            Loop loop = null;
            if (curve is IfcPolyline)
            {
                IfcPolyline polyLine = curve as IfcPolyline;
                Vector2[] v2Array = new Vector2[polyLine.Points.Length];
                for (int pointCount = 0; pointCount < polyLine.Points.Length; pointCount++)
                    v2Array[pointCount] = this.ConvertCartesianPoint2(polyLine.Points[pointCount]);

                // For example, an outer square given as 0,0 then 0,1 then 1,1 then 1,0 is
                // clockwise and is reversed; the same points given as an inner curve are kept.
                if (isOuter && Functions.IsClockwise(v2Array))
                    v2Array = v2Array.Reverse().ToArray(); // turn outer in right way round
                else if(!isOuter && !Functions.IsClockwise(v2Array))
                    v2Array = v2Array.Reverse().ToArray();

                Construct.MakePolygonLoop(v2Array, ref loop);
            }
            else if(curve is IfcCompositeCurve)
            {
                loop = new Loop(this.ConvertCompositeCurve(curve as IfcCompositeCurve, true).ToArray());
            }
            else if(curve is IfcCircle)
            {
                IfcCircle c = (IfcCircle)curve;
                CoordinateSystem cs = this.ConvertAxis2Placement(c.Position);

                Face face = null;
                Construct.MakeCircleFace(this.ConvertLengthMeasure(c.Radius.Value), out face);
                Transform.LocalToGlobal(face, cs);
                loop = face.LoopList.First();
            }
            else
                throw new NotImplementedException();

            return loop;
        }




        /// <summary>
        /// Sweeps the profile along the extrusion vector in the solid's local frame, then moves the
        /// solid by its Position. For example, a depth of 3 with a length factor of 1000 and
        /// direction (0,0,1) gives a sweep vector of (0,0,3000). A null profile face leaves the
        /// result null.
        /// </summary>
        BrepSolid ConvertExtrudedAreaSolid(IfcExtrudedAreaSolid eas)
        {
            BrepSolid bs = null;

            Face face = this.ConvertProfileDef(eas.SweptArea);
            if (face != null)
            {
                CoordinateSystem cs = this.ConvertAxis2Placement(eas.Position);
                Vector3 d = ConvertDirection(eas.ExtrudedDirection);
                Vector3 vector = ConvertLengthMeasure(eas.Depth.Value) * d;
                Sweep.SweepFace(face, vector, out bs);

                bs.TransformLocalToGlobal(cs);
            }

            return bs;
        }

        /// <summary>
        /// Builds a matrix from an IFC transformation operator. The rotation comes from Axis1 and
        /// Axis2, with the third axis derived from them, and stays identity unless both axes are
        /// given. The scale is uniform, taken from Scale or 1 when absent, and the translation is
        /// LocalOrigin in converted length units.
        /// </summary>
        Matrix4 ConvertCartesianTransformationOperator(IfcCartesianTransformationOperator cto)
        {
            // get the rotation matrix first
            Matrix3 m = Matrix3.Identity;

            if (cto.Axis1 != null && cto.Axis2 != null)
            {
                Vector3 vA1 = this.ConvertDirection(cto.Axis1);
                Vector3 vA2 = this.ConvertDirection(cto.Axis2);
                Vector3 av3 = vA1 * vA2;   // vA3 calculated from vA1 and vA2

                m = Matrix3.AxesRotation(vA1, vA2, av3);
            }

            // set the scaling
            double s = 1.0;
            // The scale is a plain ratio and is not multiplied by any unit factor.
            if(cto.Scale.HasValue)
                s = cto.Scale.Value;

            // set the translation
            Vector3 localOrigin = this.ConvertCartesianPoint3(cto.LocalOrigin);

            return Matrix4.ComposeMatrix(m, new Vector3(s, s, s), localOrigin);
        }

        /// <summary>
        /// Converts the mapped representation afresh and moves it into place: first into the
        /// mapping origin's local frame, then by the target operator. Nothing is cached, so a
        /// representation mapped many times is converted each time, and its items also add to
        /// mRepresentationType and may set the colour. A null mapped representation gives null.
        /// </summary>
        BrepSolid ConvertMappedItem(IfcMappedItem mappedItem)
        {
            BrepSolid bs = null;

            if (mappedItem.MappingSource.MappedRepresentation != null)
            {
                CoordinateSystem cs = this.ConvertAxis2Placement(mappedItem.MappingSource.MappingOrigin);
                Matrix4 mm = this.ConvertCartesianTransformationOperator(mappedItem.MappingTarget);

                bs = this.ConvertRepresentation(mappedItem.MappingSource.MappedRepresentation);
                bs.TransformGlobalToLocal(cs);
                bs.Transform(mm);
            }

            return bs;
        }

        /// <summary>
        /// Revolves the profile about an axis, given by a point and a direction in the solid's
        /// local frame, then moves it by Position. The angle is scaled by the plane angle factor,
        /// so PI/2 in radian units reaches RevolveFace as 90.
        /// </summary>
        BrepSolid ConvertRevolvedAreaSolid(IfcRevolvedAreaSolid ras)
        {
            BrepSolid bs = null;

            Face face = this.ConvertProfileDef(ras.SweptArea);
            Vector3 vAxis1 = this.ConvertCartesianPoint3(ras.Axis.Location);
            Vector3 vAxis2 = this.ConvertDirection(ras.Axis.Axis);
            Sweep.RevolveFace(face, vAxis1, vAxis2, this.mPlaneAngleFactor * ras.Angle.Value, out bs);

            // set the coordinate system
            CoordinateSystem cs = ConvertAxis2Placement(ras.Position);
            bs.TransformLocalToGlobal(cs);

            return bs;
        }

        /// <summary>
        /// An operand that is a styled representation item sets the colour before it converts, so a
        /// styled operand inside a boolean can set the element colour. Half spaces give null
        /// instead of a solid, and unknown operand kinds throw.
        /// </summary>
        BrepSolid ConvertBooleanOperand(IfcBooleanOperand bo)
        {
            if(bo is IfcRepresentationItem)
            {
                IfcRepresentationItem ri = bo as IfcRepresentationItem;
                Color colour;
                if(this.mRepItemColorMap.TryGetValue(ri, out colour))
                    mCurrentColor = colour;
            }

            if (bo is IfcFacetedBrep)
                return this.ConvertFacetedBrep(bo as IfcFacetedBrep);
            else if (bo is IfcExtrudedAreaSolid)
                return this.ConvertExtrudedAreaSolid(bo as IfcExtrudedAreaSolid);
            else if (bo is IfcBooleanResult)
                return this.ConvertBooleanResult((bo as IfcBooleanResult));
            else if (bo is IfcSurfaceCurveSweptAreaSolid)
                return this.ConvertSurfaceCurveSweptAreaSolid(bo as IfcSurfaceCurveSweptAreaSolid);
            else if (bo is IfcPolygonalBoundedHalfSpace)
                return null;
            else if (bo is IfcHalfSpaceSolid)
                return null;
            else
                throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertBooleanOperand", bo.GetType().Name));
        }

        /// <summary>
        /// Returns the first operand's solid. Converting the second operand can still set
        /// mCurrentColor, or throw for an unsupported kind.
        /// </summary>
        BrepSolid ConvertBooleanResult(IfcBooleanResult br)
        {
            BrepSolid bs = ConvertBooleanOperand(br.FirstOperand);
            ConvertBooleanOperand(br.SecondOperand);
            return bs;
        }




        /// <summary>
        /// Turns a sweep path into coedges. A composite curve is converted without closing or
        /// stitching, and a trimmed curve becomes one forward edge. A polyline becomes one forward
        /// edge per pair of points, with new vertices for each edge. Other curves throw.
        /// </summary>
        List<Coedge> ConvertCurveToCoedgeList(IfcCurve c)
        {
            List<Coedge> coedgeList = null;

            if (c is IfcCompositeCurve)
            {
                coedgeList = this.ConvertCompositeCurve(c as IfcCompositeCurve, false);
            }
            else if (c is IfcTrimmedCurve)
            {
                coedgeList = new List<Coedge>();
                Edge e = this.ConvertTrimmedCurve(c as IfcTrimmedCurve);
                coedgeList.Add(new Coedge(null, e, Coedge.Direction.Forward));
            }
            else if (c is IfcPolyline)
            {
                coedgeList = new List<Coedge>();
                IfcPolyline pl = c as IfcPolyline;

                // process each polyline segment in forwards order
                for (int count = 0; count < pl.Points.Length - 1; count++)
                {
                    Vertex v1 = new Vertex(this.ConvertCartesianPoint3(pl.Points[count]));
                    Vertex v2 = new Vertex(this.ConvertCartesianPoint3(pl.Points[count + 1]));
                    Edge e = new Edge(v1, v2);
                    Coedge coedge = new Coedge(null, e, Coedge.Direction.Forward);
                    coedgeList.Add(coedge);
                }
            }
            else
                throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertCurveToCoedgeList", c.GetType().Name));

            return coedgeList;
        }

        /// <summary>
        /// Returns the polyline's points as 2D vectors in converted units; z is dropped.
        /// </summary>
        Vector2[] ConvertPolyline(IfcPolyline p)
        {
            Vector2[] v = new Vector2[p.Points.Length];
            for (int count = 0; count < p.Points.Length; count++)
                v[count] = ConvertCartesianPoint2(p.Points[count]);

            return v;
        }

        /// <summary>
        /// Sweeps a circle of the converted radius along the directrix coedges; only Directrix and
        /// Radius are read.
        /// </summary>
        BrepSolid ConvertSweptDiskSolid(IfcSweptDiskSolid sds)
        {
            BrepSolid bs = null;

            List<Coedge> pathList = ConvertCurveToCoedgeList(sds.Directrix);

            // create the disk
            Face diskFace = null;
            Construct.MakeCircleFace(ConvertLengthMeasure(sds.Radius.Value), out diskFace);

            Sweep.SweepAlongPaths(diskFace, pathList, ref bs);

            return bs;
        }

        CoordinateSystem ConvertPlaneToCoordinateSystem(IfcPlane p)
        {
            return this.ConvertAxis2Placement(p.Position);
        }

        /// <summary>
        /// Sweeps the profile along a directrix lying on a reference plane. Only a plane reference
        /// with a polyline or trimmed-curve directrix is handled; other kinds throw. A polyline
        /// directrix becomes connected coedges at z = 0 that share vertices between segments, so
        /// points a, b, c give edges a-b and b-c.
        /// </summary>
        BrepSolid ConvertSurfaceCurveSweptAreaSolid(IfcSurfaceCurveSweptAreaSolid scsas)
        {
            BrepSolid bs = null;

            Face f = this.ConvertProfileDef(scsas.SweptArea);

            List<Coedge> pathList = null;
            if (scsas.ReferenceSurface is IfcPlane)
            {
                this.ConvertPlaneToCoordinateSystem((IfcPlane)scsas.ReferenceSurface);

                if (scsas.Directrix is IfcPolyline)
                {
                    // assume that directrix is correct as one way of making a path along which to sweep
                    Vector2[] v = this.ConvertPolyline(scsas.Directrix as IfcPolyline);
                    pathList = new List<Coedge>();
                    Vertex vLast = null;
                    for (int count = 0; count < v.Length; count++)
                    {
                        Vertex v1 = new Vertex(new Vector3(v[count], 0));
                        if (vLast != null)
                        {
                            Edge e = new Edge(vLast, v1);
                            pathList.Add(new Coedge(null, e, Coedge.Direction.Forward));
                        }
                        vLast = v1;
                    }

                    Sweep.SweepAlongPaths(f, pathList, ref bs);
                }
                else if (scsas.Directrix is IfcTrimmedCurve)
                {
                    Edge e = this.ConvertTrimmedCurve(scsas.Directrix as IfcTrimmedCurve);
                    Coedge c = new Coedge(null, e, Coedge.Direction.Forward);
                    pathList = new List<Coedge>();
                    pathList.Add(c);

                    Sweep.SweepAlongPaths(f, pathList, ref bs);
                }
                else
                    throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertSurfaceCurveSweptAreaSolid", scsas.Directrix.GetType().Name));
            }
            else
                throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertSurfaceCurveSweptAreaSolid", scsas.ReferenceSurface.GetType().Name));

            return bs;
        }

        /// <summary>
        /// Converts one representation item by kind and appends the kind and a dot to
        /// mRepresentationType. A styled item's colour is applied after conversion, so it overrides
        /// any colour set by nested items. For example, a mapped item holding an extrusion leaves
        /// IfcExtrudedAreaSolid.IfcMappedItem. because the inner item converts first.
        /// </summary>
        BrepSolid ConvertRepresentationItem(IfcRepresentationItem ri)
        {
            BrepSolid bs = null;
            if (ri is IfcFacetedBrep)
            {
                bs = this.ConvertFacetedBrep(ri as IfcFacetedBrep);
                mRepresentationType += "IfcFacetedBrep.";
            }
            else if (ri is IfcFaceBasedSurfaceModel)
            {
                bs = this.ConvertFaceBasedSurfaceModel(ri as IfcFaceBasedSurfaceModel);
                mRepresentationType += "IfcFaceBasedSurfaceModel.";
            }
            else if (ri is IfcShellBasedSurfaceModel)
            {
                bs = this.ConvertShellBasedSurfaceModel(ri as IfcShellBasedSurfaceModel);
                mRepresentationType += "IfcShellBasedSurfaceModel.";
            }
            else if (ri is IfcExtrudedAreaSolid)
            {
                bs = ConvertExtrudedAreaSolid(ri as IfcExtrudedAreaSolid);
                mRepresentationType += "IfcExtrudedAreaSolid.";
            }
            else if (ri is IfcMappedItem)
            {
                bs = ConvertMappedItem(ri as IfcMappedItem);
                mRepresentationType += "IfcMappedItem.";
            }
            else if (ri is IfcRevolvedAreaSolid)
            {
                bs = ConvertRevolvedAreaSolid(ri as IfcRevolvedAreaSolid);
                mRepresentationType += "IfcRevolvedAreaSolid.";
            }
            else if (ri is IfcBooleanResult)
            {
                bs = this.ConvertBooleanResult((ri as IfcBooleanResult));
                mRepresentationType += "IfcBooleanResult.";
            }
            else if (ri is IfcSweptDiskSolid)
            {
                bs = ConvertSweptDiskSolid(ri as IfcSweptDiskSolid);
                mRepresentationType += "IfcSweptDiskSolid.";
            }
            else if (ri is IfcSurfaceCurveSweptAreaSolid)
            {
                bs = ConvertSurfaceCurveSweptAreaSolid(ri as IfcSurfaceCurveSweptAreaSolid);
                mRepresentationType += "IfcSurfaceCurveSweptAreaSolid.";
            }
            else
                throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertRepresentationItem", ri.GetType().Name));

            Color colour;
            if (this.mRepItemColorMap.TryGetValue(ri, out colour))
                mCurrentColor = colour;

            return bs;
        }

        /// <summary>
        /// Converts every item of a representation and merges the results into one solid by moving
        /// the lumps of each later solid onto the first. Items that give null are skipped. With
        /// none left the result is null, which ConvertElement reports as a failure.
        /// </summary>
        BrepSolid ConvertRepresentation(IfcRepresentation r)
        {
            List<BrepSolid> bodyList = new List<BrepSolid>();
            foreach (IfcRepresentationItem ri in r.Items)
            {
                BrepSolid bs = this.ConvertRepresentationItem(ri);
                if (bs != null)
                {
                    bodyList.Add(bs);
                }
            }

            BrepSolid returnSolid = null;

            if (bodyList.Count == 1)
            {
                returnSolid = bodyList[0];
            }
            else if (bodyList.Count > 1)
            {
                // join all the remainder BrepSolids on to the first one
                returnSolid = bodyList[0];
                for (int count = 1; count < bodyList.Count; count++)
                    returnSolid.MoveLumps(bodyList[count]); // use a method to move lumps from one solid onto another
            }

            return returnSolid;
        }

        /// <summary>
        /// Picks the representation most likely to hold solid geometry. A representation's score is
        /// the value set by its last matching item. A higher score replaces the current choice, so
        /// ties keep the earlier representation. For example, an axis representation with a
        /// polyline scores 2 and a body with an extrusion scores 12, so the body wins.
        /// Representations with no scored items score 0, which still beats -1, so one is returned
        /// whenever any exists.
        /// </summary>
        IfcRepresentation ChooseRepresentation(IfcProductRepresentation pr)
        {
            IfcRepresentation returnProductRep = null;
            int engineCode = -1;
            for (int count = 0; count < pr.Representations.Length; count++)
            {
                int thisEngineCode = 0;
                // for each Representation that contains rep items, calc some score for how likely we this contains geometry
                for (int itemCount = 0; itemCount < pr.Representations[count].Items.Length; itemCount++)
                {
                    IfcRepresentationItem ri = pr.Representations[count].Items[itemCount];
                    if (ri is IfcExtrudedAreaSolid)
                        thisEngineCode = 12;
                    else if (ri is IfcFacetedBrep)
                        thisEngineCode = 10;
                    else if (ri is IfcShellBasedSurfaceModel)
                        thisEngineCode = 9;
                    else if (ri is IfcFaceBasedSurfaceModel)
                        thisEngineCode = 9;
                    else if (ri is IfcRevolvedAreaSolid)
                        thisEngineCode = 7;
                    else if (ri is IfcSweptDiskSolid)
                        thisEngineCode = 7;
                    else if (ri is IfcBooleanClippingResult)
                        thisEngineCode = 6;
                    else if (ri is IfcMappedItem)
                        thisEngineCode = 5;
                    else if (ri is IfcSurfaceCurveSweptAreaSolid)
                        thisEngineCode = 4;
                    else if (ri is IfcGeometricSet)
                        thisEngineCode = 3;
                    else if (ri is IfcPolyline)
                        thisEngineCode = 2;
                }

                if (thisEngineCode > engineCode)
                {
                    // found the one to use
                    engineCode = thisEngineCode;
                    returnProductRep = pr.Representations[count];
                }
            }

            return returnProductRep;
        }

        /// <summary>
        /// Converts an element into a placed entity or, for an aggregating element without a
        /// representation, into an assembly. Excluded fasteners and such assemblies return null. An
        /// element with no representation that aggregates nothing, or whose representation yields
        /// no solid, throws, and ConvertIfcList logs it. mRepresentationType and mProfileDefName
        /// are read only after the geometry is converted, because the conversion fills them.
        /// </summary>
        Entity ConvertElement(IfcElement element, bool elementIsAssembly)
        {
            // exclude bolts and welds depending on settings
            if ((element is IfcFastener && !(element is IfcMechanicalFastener) && this.mExcludeWelds) ||
                (element is IfcFastener && element is IfcMechanicalFastener && this.mExcludeBolts))
                return null;

            Entity entity = null;
            // The assembly keeps the element's identifiers and is registered in mAssemblyMap so
            // the aggregation loop can attach the parts later. RepresentationType is still empty
            // here, since the caller has just reset it.
            if (element.Representation == null && elementIsAssembly)
            {
                //create an assembly
                Assembly assembly = new Assembly(this.mModel);
                assembly.SetAttribute("EntityNumber", element.Number);
                assembly.SetAttribute("RepresentationType", this.mRepresentationType);
                assembly.SetAttribute("ElementType", element.GetType().Name);
                assembly.SetAttribute("GlobalId", element.GlobalId.Value);
                assembly.InstanceID = ToGuid(element.GlobalId.Value).ToString();

                if (element.ObjectType.HasValue)
                    assembly.SetAttribute("ObjectType", element.ObjectType.Value.Value);

                if (element.Name.HasValue)
                    assembly.SetAttribute("Name", element.Name.Value.Value);

                if (element.Description.HasValue)
                    assembly.SetAttribute("Description", element.Description.Value.Value);

                if (element.Tag.HasValue)
                    assembly.SetAttribute("Tag", element.Tag.Value.Value);

                this.mModel.AddAssembly(assembly);
                mAssemblyMap.Add(element, assembly);
                return null;
            }
            else if (element.Representation == null)
                throw new Exception("element has no product representation");

            // The element's placement becomes the matrix that places the body, while the solid is
            // built in the element's local coordinates.
            CoordinateSystem elementCS = this.ConvertObjectPlacement(element.ObjectPlacement);
            BrepSolid bodyGeometry = null;

            IfcRepresentation rep = this.ChooseRepresentation(element.Representation);
            if (rep != null)
                bodyGeometry = this.ConvertRepresentation(rep);

            if (bodyGeometry == null)
                throw new Exception("failed to convert the product representation");

            Body body = new Body(this.mModel, bodyGeometry, true, 0);
            // The placement's axes and origin become one matrix with unit scale.
            Matrix4 m = Matrix4.ComposeMatrix(elementCS.Axes, Vector3.One, elementCS.Origin);
            entity = new Entity(this.mModel, body, m);

            #region *** Add BIMStream properties ***
            {
                entity.SetAttribute("EntityNumber", element.Number);
                entity.SetAttribute("RepresentationType", this.mRepresentationType);
                entity.SetAttribute("ElementType", element.GetType().Name);
                entity.SetAttribute("GlobalId", element.GlobalId.Value);
                entity.SetInstanceID(ToGuid(element.GlobalId.Value).ToString());
                entity.SetAttribute("ProfileDefName", this.mProfileDefName);

                if (element.ObjectType.HasValue)
                    entity.SetAttribute("ObjectType", element.ObjectType.Value.Value);

                if (element.Name.HasValue)
                    entity.SetAttribute("Name", element.Name.Value.Value);

                if (element.Description.HasValue)
                    entity.SetAttribute("Description", element.Description.Value.Value);

                if (element.Tag.HasValue)
                    entity.SetAttribute("Tag", element.Tag.Value.Value);
            }
            #endregion

            // A colour from the styled items wins. Without one, ColorByType chooses by the
            // element's class name, such as IfcBeam.
            if(this.mCurrentColor.HasValue)
                entity.SetInitialColor(this.mCurrentColor.Value);
            else
                entity.SetInitialColor(this.ColorByType(element.GetType().Name));

            entity.SetDisplayDefaults();
            return entity;
        }

    }
}
