/*
 * Converts a parsed list of IFC2X2 step entities into the entities, assemblies and attributes of a
 * StruWalker model. ConvertIfcList first sorts the entities by kind, then reads unit factors from
 * the project and colours from styled items. Next it turns each element's best-scoring
 * representation into a boundary-representation solid placed by the element's object placement,
 * and afterwards builds assemblies, aggregation links, void and fill attributes and relationship
 * attributes. Per-element state (mRepresentationType, mProfileDefName, mCurrentColor) is reset
 * before each element, filled while the geometry converters run, and read when the entity is
 * built. Unit factors must be set before any geometry or quantity is read, and a failure in one
 * element or relationship is recorded in mMessages while conversion goes on.
 */
using System;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;

using TALLENEX.Shared.Utility;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;

using StruMIS.BIMReview.Interop.IFC;
using StruMIS.BIMReview.Interop.IFC.IFC2X2;

namespace TALLENEX.Applications.StruWalker.Controls.IFC
{
    public partial class Ifc2X2Converter : IfcConverter
    {
        /// <summary>
        /// Passes the model and the bolt and weld exclusion flags to the base class; no state of
        /// this class is set here.
        /// </summary>
        public Ifc2X2Converter(StruWalkerModel model, bool excludeBolts, bool excludeWelds)
            :
            base(model, excludeBolts, excludeWelds)
        { }

        /// <summary>
        /// Event that notifies when the conversion from IFC to StruModel progresses.
        /// </summary>
        public override event ProgressChangedEventHandler ProgressEvent;

        /// <summary>
        /// Links each IFC element that produced an entity to that entity. It is filled in the
        /// element loop and later read by the aggregation, void, fill and relationship passes, so
        /// those passes only reach elements that converted. Excluded fasteners and elements whose
        /// conversion threw are absent.
        /// </summary>
        private Dictionary<IfcElement, Entity> mElementMap = new Dictionary<IfcElement, Entity>();
        /// <summary>
        /// Links IFC elements to the assemblies built for them, both from IfcElementAssembly
        /// entries and from aggregating elements without a representation in ConvertElement.
        /// Dictionary.Add throws if the same element is registered twice.
        /// </summary>
        private Dictionary<IfcElement, Assembly> mAssemblyMap = new Dictionary<IfcElement, Assembly>();
        /// <summary>
        /// Holds the surface colour of each representation item that a styled item gives a
        /// non-black shading colour; the first such colour per item is kept.
        /// </summary>
        private Dictionary<IfcRepresentationItem, System.Drawing.Color> mRepItemColorMap = new Dictionary<IfcRepresentationItem, System.Drawing.Color>();
        /// <summary>
        /// Holds the colour of the most recently converted coloured item or boolean operand of the
        /// current element; null lets ColorByType choose the colour from the element type.
        /// </summary>
        private Color? mCurrentColor = null;

        /// <summary>
        /// The phases run in a fixed order: attribute definitions, sorting, project units, colours,
        /// elements, assemblies, aggregations, voids, fills, then relationships. elementCount is
        /// written only at the very end, as the number of non-assembly elements including skipped
        /// and failed ones, so an exception that escapes an earlier phase leaves it unchanged. The
        /// attribute names registered first match the SetAttribute calls made later by
        /// ConvertElement and the assembly loop.
        /// </summary>
        public override void ConvertIfcList(List<StepEntity> entityList, ref int elementCount)
        {
            //Object types we expect to be converted in this method
            mModel.AddAttributeDefinition("EntityNumber", typeof(int));
            mModel.AddAttributeDefinition("RepresentationType", typeof(string));
            mModel.AddAttributeDefinition("GlobalId", typeof(string));
            mModel.AddAttributeDefinition("Name", typeof(string));
            mModel.AddAttributeDefinition("Description", typeof(string));
            mModel.AddAttributeDefinition("ProfileDefName", typeof(string));
            mModel.AddAttributeDefinition("ElementType", typeof(string));
            mModel.AddAttributeDefinition("ObjectType", typeof(string));
            mModel.AddAttributeDefinition("Tag", typeof(string));

            //Create ordered lists of objects (it appears they are not ordered by step file)
            List<StepEntity> otherEntityList = new List<StepEntity>();
            // Sorting into one list per kind lets each later phase see every entity of its kind
            // regardless of where it sits in the step file, so a relationship can refer to an
            // element that appears after it.
            List<IfcProject> projectList = new List<IfcProject>();
            List<IfcElementAssembly> assemblyList = new List<IfcElementAssembly>();
            List<IfcRelAggregates> relAggList = new List<IfcRelAggregates>();
            List<IfcElement> elementList = new List<IfcElement>();
            List<IfcSpatialStructureElement> spatialStructList = new List<IfcSpatialStructureElement>();
            List<IfcRelationship> relationshipList = new List<IfcRelationship>();
            List<IfcRelVoidsElement> relVoidsList = new List<IfcRelVoidsElement>();
            List<IfcRelFillsElement> relFillsList = new List<IfcRelFillsElement>();
            List<IfcStyledItem> styledItemList = new List<IfcStyledItem>();

            // The first matching test wins, so each entity lands in at most one list: an
            // IfcElementAssembly goes only to assemblyList and never to elementList. Property sets
            // are dropped here because they are reached through their IfcRelDefinesByProperties
            // relationships.
            foreach (StepEntity se in entityList)
            {
                if (se is IfcElement)
                {
                    if (se is IfcElementAssembly)
                        assemblyList.Add(se as IfcElementAssembly);
                    else
                        elementList.Add(se as IfcElement);
                }
                else if (se is IfcRelAggregates)
                    relAggList.Add(se as IfcRelAggregates);
                else if (se is IfcSpatialStructureElement)
                    spatialStructList.Add(se as IfcSpatialStructureElement);
                else if (se is IfcRelDefinesByProperties ||
                    se is IfcRelAssociatesMaterial ||
                    se is IfcRelDefinesByType)
                    relationshipList.Add(se as IfcRelationship);
                else if (se is IfcProject)
                    projectList.Add(se as IfcProject);
                else if (se is IfcRelVoidsElement)
                    relVoidsList.Add(se as IfcRelVoidsElement);
                else if (se is IfcRelFillsElement)
                    relFillsList.Add(se as IfcRelFillsElement);
                else if (se is IfcPropertySet)
                {
                    //skip
                }
                else if (se is IfcStyledItem)
                    styledItemList.Add(se as IfcStyledItem);
                else
                    otherEntityList.Add(se);
            }

            // Every project sets unit factors; with more than one project, a later project
            // overwrites any factor of a unit type it also defines.
            foreach (IfcProject p in projectList)
            {
                this.SetProjectProperties(p);
            }
            //Test out project relationship
            if(projectList.Count >= 1)
            {
                // The model identifier comes from the GlobalId of the first project only.
                mModel.Identifier = ToGuid(projectList[0].GlobalId.Value).ToString();
            }

            //Collect color information
            foreach(IfcStyledItem receipt in styledItemList)
            {
                // Styled items without an item or without styles cannot attach a colour and are
                // passed over.
                if (receipt.Item != null && receipt.Styles != null)
                {
                    foreach (IfcPresentationStyleAssignment ipsa in receipt.Styles)
                    {
                        // A style given without an assignment reads as null and is passed over.
                        if (ipsa == null)
                            continue;
                        // The walk goes from style assignment to style selects, then to surface
                        // styles and their elements; only shading elements supply a colour, and
                        // every other style kind is ignored.
                        foreach (IfcPresentationStyleSelect ipss in ipsa.Styles)
                        {
                            if (ipss is IfcSurfaceStyle)
                            {
                                IfcSurfaceStyle iss = ipss as IfcSurfaceStyle;
                                foreach (IfcSurfaceStyleElementSelect styleSelect in iss.Styles)
                                {
                                    if (styleSelect is IfcSurfaceStyleShading)
                                    {
                                        IfcColourRgb icolor = (styleSelect as IfcSurfaceStyleShading).SurfaceColour;
                                        // Components are expected in the range 0 to 1 and are
                                        // scaled to 0 to 255. Convert.ToInt32 rounds half to even,
                                        // so a red of 0.5 gives 127.5 and then 128. This loop is
                                        // outside any try, so an exception thrown here leaves
                                        // ConvertIfcList.
                                        int red = Convert.ToInt32(icolor.Red.Value.Value * 255);
                                        int green = Convert.ToInt32(icolor.Green.Value.Value * 255);
                                        int blue = Convert.ToInt32(icolor.Blue.Value.Value * 255);
                                        // Pure black (0, 0, 0) is treated as no colour, so such
                                        // items fall back to the type-based colour in
                                        // ConvertElement.
                                        if (red > 0 || green > 0 || blue > 0)
                                        {
                                            // When several styles colour the same item, the first
                                            // colour found is kept and later ones are ignored.
                                            if (!mRepItemColorMap.ContainsKey(receipt.Item))
                                            {
                                                mRepItemColorMap.Add(receipt.Item, Color.FromArgb(red, green, blue));
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }

            // Progress is spread over the non-assembly elements only. For example, with 400
            // elements the factor is 0.25, so the truncated value rises by one every fourth
            // element and an event fires at 1, 2, up to 100. With no elements the factor is
            // infinite, but the loop body never runs.
            int lastProgressValue = 0;
            float progressFactor = 100.0f / elementList.Count;
            float progressValue = 0.0f;

            foreach (IfcElement element in elementList)
            {
                try
                {
                    // These fields collect names and colour while the element's geometry converts,
                    // so they are cleared first to keep one element's values from leaking into the
                    // next.
                    this.mRepresentationType = string.Empty;
                    this.mProfileDefName = string.Empty;
                    this.mCurrentColor = null;

                    // Check whether the element is being treated as a subassembly
                    bool elementIsAssembly = false;
                    // The element counts as aggregating when any aggregation names it as the
                    // relating object. The match is by GlobalId value rather than by object
                    // reference, and the scan costs one pass over relAggList per element.
                    foreach (IfcRelAggregates ra in relAggList)
                    {
                        if (ra.RelatingObject.GlobalId.Value == element.GlobalId.Value)
                        {
                            elementIsAssembly = true;
                            break;
                        }
                    }

                    // A null result means either an excluded fastener or an aggregating element
                    // without a representation, which ConvertElement has already registered as an
                    // assembly; neither gets an entity.
                    Entity e = ConvertElement(element, elementIsAssembly);
                    if (e != null)
                    {
                        // The entity enters the map before the later passes run, because those
                        // passes find elements only through this map.
                        mElementMap.Add(element, e);
                        mModel.AddEntity(e);

                        //Convert the properties of the element
                        AttributeCollection ePropCol = this.ConvertElementProperties(element);
                        // The element's own reflected properties are assigned before any
                        // relationship attributes. Since AssignAttributeCollection never
                        // overwrites a value, these properties take precedence over relationship
                        // values with the same definition.
                        AssignAttributeCollection(ePropCol, element);
                    }

                }
                catch (Exception ex)
                {
                    // The message names the IFC type and GlobalId so the failing element can be
                    // found in the source file; the element is left out of mElementMap.
                    string message = string.Format("Cannot convert {0} GlobalId=\"{1}\" with: {2}",
                        element.GetType().Name,
                        element.GlobalId.Value,
                        ex.Message);
                    mMessages.Add(message);
                }
                // Progress advances even when an element failed or was skipped, so the count still
                // reaches 100 at the end.
                progressValue += progressFactor;
                if((int)progressValue != lastProgressValue)
                {
                    lastProgressValue = (int)progressValue;
                    this.ReportProgress(lastProgressValue);
                }
            }

            // Assemblies are built after the elements. This loop is outside any try, so a
            // duplicate key in mAssemblyMap or a failing GUID conversion stops the whole
            // conversion.
            foreach (IfcElementAssembly assembly in assemblyList)
            {
                Assembly a = new Assembly(mModel);
                mModel.AddAssembly(a);
                mAssemblyMap.Add(assembly, a);

                a.SetAttribute<string>("GlobalId", assembly.GlobalId.Value);
                a.InstanceID = ToGuid(assembly.GlobalId.Value).ToString();

                // Name and Description are optional in IFC and are set only when present.
                if (assembly.Name.HasValue)
                    a.SetAttribute<string>("Name", assembly.Name.Value.Value);
                if (assembly.Description.HasValue)
                    a.SetAttribute<string>("Description", assembly.Description.Value.Value);
            }

            // Only parents that already have an assembly are linked: either IfcElementAssembly
            // entries or aggregating elements that ConvertElement registered. A child that is
            // itself an assembly has no entity in mElementMap and is passed over without a
            // message. Each related object that is not an element adds its own message.
            foreach (IfcRelAggregates ra in relAggList)
            {
                if (ra.RelatingObject is IfcElement)
                {
                    IfcElement parent = ra.RelatingObject as IfcElement;
                    if (mAssemblyMap.ContainsKey(parent))
                    {
                        Assembly assem = mAssemblyMap[parent];
                        foreach (IfcObject o in ra.RelatedObjects)
                        {
                            if (o is IfcElement)
                            {
                                if (mElementMap.ContainsKey(o as IfcElement))
                                {
                                    Entity ent = mElementMap[o as IfcElement];
                                    assem.AddEntity(ent);
                                }
                            }
                            else
                                mMessages.Add("IfcRelAggregates expected to contain elements");
                        }
                    }
                }
            }

            //Add voiding/filling relations
            Dictionary<IfcElement, string> voidElementsDict = new Dictionary<IfcElement, string>();
            // All openings of one building element are joined into a comma-separated list of
            // GlobalIds. For example, a wall voided by openings with ids A and B ends up as "A,B",
            // in the order the relationships were sorted.
            foreach (IfcRelVoidsElement rve in relVoidsList)
            {
                string opElemString = null;
                if (voidElementsDict.TryGetValue(rve.RelatingBuildingElement, out opElemString))
                {
                    opElemString += ",";
                    opElemString += rve.RelatedOpeningElement.GlobalId.Value;
                    voidElementsDict[rve.RelatingBuildingElement] = opElemString;
                }
                else
                {
                    voidElementsDict.Add(rve.RelatingBuildingElement, rve.RelatedOpeningElement.GlobalId.Value);
                }
            }
            // The VoidElements definition is created only when at least one voiding relationship
            // exists.
            if (voidElementsDict.Count > 0)
            {
                AttributeDefinition voidElementsAttDef = mModel.AddAttributeDefinition("VoidElements", typeof(string));

                foreach (IfcElement elem in voidElementsDict.Keys)
                {
                    Entity ent = null;
                    // Only building elements that produced an entity receive the list; the others
                    // are passed over.
                    if (this.mElementMap.TryGetValue(elem, out ent))
                    {
                        ent.Attributes.Add(voidElementsAttDef, voidElementsDict[elem]);
                    }
                }
            }

            // Fill relationships are collected per opening: each opening maps to the GlobalIds of
            // the elements filling it, joined by commas, and the list is attached to the opening's
            // own entity.
            Dictionary<IfcOpeningElement, string> fillElementsDict = new Dictionary<IfcOpeningElement, string>();
            foreach (IfcRelFillsElement rfe in relFillsList)
            {
                string relBuildString = null;
                if (fillElementsDict.TryGetValue(rfe.RelatingOpeningElement, out relBuildString))
                {
                    relBuildString += ",";
                    relBuildString += rfe.RelatedBuildingElement.GlobalId.Value;
                    fillElementsDict[rfe.RelatingOpeningElement] = relBuildString;
                }
                else
                {
                    fillElementsDict.Add(rfe.RelatingOpeningElement, rfe.RelatedBuildingElement.GlobalId.Value);
                }
            }
            if (fillElementsDict.Count > 0)
            {
                AttributeDefinition fillElementsAttDef = mModel.AddAttributeDefinition("FillElements", typeof(string));

                foreach (IfcOpeningElement elem in fillElementsDict.Keys)
                {
                    Entity ent = null;
                    // As with voids, openings that produced no entity are skipped.
                    if (this.mElementMap.TryGetValue(elem, out ent))
                        ent.Attributes.Add(fillElementsAttDef, fillElementsDict[elem]);
                }
            }

            //Convert relationships - this needs to be done a second time so that the Related Objects can be added
            foreach (IfcRelationship ir in relationshipList)
            {
                // Each relationship is converted inside its own try, so one bad relationship adds
                // a message and the loop continues with the next.
                try
                {
                    AttributeCollection attCol = null;
                    // A property set or quantity set is converted once and then given to every
                    // related object. Because existing values are kept, the first relationship
                    // that supplies a definition to an object wins over later ones.
                    if (ir is IfcRelDefinesByProperties)
                    {
                        IfcRelDefinesByProperties rdbp = ir as IfcRelDefinesByProperties;

                        if (rdbp.RelatedObjects == null)
                        {
                            // A relationship without related objects has nowhere to put its
                            // attributes; the thrown exception becomes a message that carries the
                            // entity number.
                            throw new Exception(string.Format("IfcRelDefinesByProperties #{0} with no related objects", rdbp.Number));
                        }

                        attCol = ConvertRelDefinesByProperties(rdbp);
                        AssignAttributeCollection(attCol, rdbp.RelatedObjects);
                    }
                    else if (ir is IfcRelAssociatesMaterial)
                    {
                        IfcRelAssociatesMaterial ram = ir as IfcRelAssociatesMaterial;

                        if (ram.RelatedObjects == null)
                        {
                            throw new Exception(string.Format("IfcRelAssociatesMaterial #{0} with no related objects", ram.Number));
                        }

                        // Material names, and layer thicknesses when present, become attributes of
                        // every related element or assembly.
                        attCol = ConvertRelAssociatesMaterial(ram);
                        AssignAttributeCollection(attCol, ram.RelatedObjects);
                    }
                    else if (ir is IfcRelDefinesByType)
                    {
                        IfcRelDefinesByType rdbt = ir as IfcRelDefinesByType;

                        if (rdbt.RelatedObjects == null)
                        {
                            throw new Exception(string.Format("IfcRelDefinesByType #{0} with no related objects", rdbt.Number));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message carries the relationship's type and step entity number, since
                    // relationships have no GlobalId checked here.
                    string message = string.Format("Cannot convert {0}, entity number {1}, with: {2}",
                        ir.GetType().Name,
                        ir.Number,
                        ex.Message);
                    mMessages.Add(message);
                }
            }
            elementCount = elementList.Count;
        }

        /// <summary>
        /// Raises ProgressEvent with a percentage and no user state; nothing happens when no
        /// handler is attached.
        /// </summary>
        private void ReportProgress(int progressValue)
        {
            if (ProgressEvent != null)
                ProgressEvent(this, new ProgressChangedEventArgs(progressValue, null));
        }

        /// <summary>
        /// Reflection reads only the properties declared by the element's concrete type itself, so
        /// properties inherited from base IFC classes are left out here. Non-null values are kept:
        /// enums become their names, IFC values become primitives, and anything else is stored as
        /// it is. Each attribute's definition is keyed by the property name plus the value's
        /// runtime type.
        /// </summary>
        private AttributeCollection ConvertElementProperties(IfcElement element)
        {
            AttributeCollection atts = new AttributeCollection();
            Type eType = element.GetType();
            foreach (System.Reflection.PropertyInfo pInfo in eType.GetProperties())
            {
                if (pInfo.DeclaringType == eType)
                {
                    object val = pInfo.GetValue(element, null);
                    if (val != null)
                    {
                        if (val.GetType().IsEnum)
                        {
                            // An enum value is stored as its member name; for example, a value of
                            // ELEMENTTYPE.BEAM would be stored as the string "BEAM".
                            val = val.ToString();
                        }
                        else if (val is IfcValue)
                        {
                            // ConvertValue returns null for value kinds it does not handle, and
                            // AddAttributeToCollection then skips the attribute.
                            val = ConvertValue(val as IfcValue);
                        }
                        AddAttributeToCollection(pInfo.Name, val, atts);
                    }
                }
            }

            return atts;
        }

        /// <summary>
        /// A unit that scales nothing here (such as an energy or a monetary unit) is passed
        /// over; this call is outside any catch.
        /// </summary>
        private void SetProjectProperties(IfcProject project)
        {
            // Only SI units and conversion-based units reach GetUnitConversion. That method throws
            // NotImplementedException for prefixes, dimensions or value kinds it does not handle,
            // and such an exception leaves ConvertIfcList.
            foreach (IfcUnit unit in project.UnitsInContext.Units)
            {
                // These defaults apply to units that are not examined, and they fall through to
                // the default case without changing any factor.
                IfcUnitEnum unitEnum = IfcUnitEnum.USERDEFINED;
                double factor = 1.0;
                // Derived, monetary and other units are accepted and ignored.
                if (unit is IfcSIUnit || unit is IfcConversionBasedUnit)
                {
                    // GetUnitConversion sets both the unit type and the factor; the switch then
                    // decides which base-class factor, if any, receives it.
                    GetUnitConversion(unit, ref unitEnum, ref factor);
                    switch (unitEnum)
                    {
                        case IfcUnitEnum.ELECTRICCURRENTUNIT:
                        case IfcUnitEnum.ELECTRICRESISTANCEUNIT:
                        case IfcUnitEnum.ELECTRICVOLTAGEUNIT:
                        case IfcUnitEnum.FORCEUNIT:
                        case IfcUnitEnum.FREQUENCYUNIT:
                        case IfcUnitEnum.ILLUMINANCEUNIT:
                        case IfcUnitEnum.LUMINOUSFLUXUNIT:
                        case IfcUnitEnum.LUMINOUSINTENSITYUNIT:
                        case IfcUnitEnum.POWERUNIT:
                        case IfcUnitEnum.PRESSUREUNIT:
                        case IfcUnitEnum.SOLIDANGLEUNIT:
                        case IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT:
                        case IfcUnitEnum.TIMEUNIT:
                            break;
                        // Only length, area, volume, plane angle and mass store a factor. The
                        // other listed types are accepted and dropped, and a later unit of the
                        // same type overwrites an earlier factor.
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
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Computes the multiplier that turns a value in the file's unit into the model's unit:
        /// millimetres for lengths, square and cubic millimetres for areas and volumes, degrees for
        /// angles and kilograms for mass. Conversion-based units recurse into their unit component
        /// and multiply the result by their own value.
        /// </summary>
        private void GetUnitConversion(IfcUnit unit, ref IfcUnitEnum unitEnum, ref double factor)
        {
            if(unit is IfcSIUnit)
                {
                    IfcSIUnit siu = unit as IfcSIUnit;
                    // SI units that carry derived dimensions are not handled.
                    if(siu.Dimensions != null)
                    {
                        throw new System.NotImplementedException();
                    }

                    unitEnum = siu.UnitType;
                    if(siu.UnitType == IfcUnitEnum.LENGTHUNIT && siu.Name == IfcSIUnitName.METRE)
                    {
                        // A metre with no prefix gives 1000, MILLI gives 1 and CENTI gives 10; any
                        // other prefix throws. For example, 2.5 in a file measured in metres
                        // becomes 2500.
                        factor = 1000; //Struwin uses mm
                        if(siu.Prefix != null)
                        {
                            if(siu.Prefix.Value == IfcSIPrefix.MILLI)
                            {
                                factor = 1;
                            }
                            else if(siu.Prefix.Value == IfcSIPrefix.CENTI)
                            {
                                factor = 10;
                            }
                            else
                                throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.AREAUNIT && siu.Name == IfcSIUnitName.SQUARE_METRE)
                    {
                        // Area factors are squares of the length factors: one square metre is
                        // 1,000,000 mm² and one square centimetre is 100 mm².
                        factor = 1000000; //Struwin uses mm2
                        if (siu.Prefix != null)
                        {
                            if (siu.Prefix.Value == IfcSIPrefix.MILLI)
                            {
                                factor = 1;
                            }
                            else if (siu.Prefix.Value == IfcSIPrefix.CENTI)
                            {
                                factor = 100;
                            }
                            else
                                throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.VOLUMEUNIT && siu.Name == IfcSIUnitName.CUBIC_METRE)
                    {
                        // Volume factors are cubes of the length factors: one cubic metre is 1e9
                        // mm³ and one cubic centimetre is 1000 mm³.
                        factor = 1000000000; //Struwin uses mm3
                        if (siu.Prefix != null)
                        {
                            if (siu.Prefix.Value == IfcSIPrefix.MILLI)
                            {
                                factor = 1;
                            }
                            else if (siu.Prefix.Value == IfcSIPrefix.CENTI)
                            {
                                factor = 1000;
                            }
                            else
                                throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.PLANEANGLEUNIT && siu.Name == IfcSIUnitName.RADIAN)
                    {
                        // Radians are converted to degrees with 180/π, about 57.2958, so an angle
                        // of π/2 becomes 90.
                        factor = 180 / Math.PI; //Struwin uses degrees
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.TIMEUNIT && siu.Name == IfcSIUnitName.SECOND)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.ELECTRICCURRENTUNIT && siu.Name == IfcSIUnitName.AMPERE)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.ELECTRICVOLTAGEUNIT && siu.Name == IfcSIUnitName.VOLT)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.ELECTRICRESISTANCEUNIT && siu.Name == IfcSIUnitName.OHM)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.POWERUNIT && siu.Name == IfcSIUnitName.WATT)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.MASSUNIT && siu.Name == IfcSIUnitName.GRAM)
                    {
                        // The target is kilograms: grams give 1e-3 and KILO gives 1, so 2500 g
                        // becomes 2.5; any other prefix throws.
                        factor = 1e-3;
                        if (siu.Prefix != null)
                        {
                            if(siu.Prefix.Value == IfcSIPrefix.KILO)
                            {
                                factor = 1;
                            }
                            else
                                throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.SOLIDANGLEUNIT && siu.Name == IfcSIUnitName.STERADIAN)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT && siu.Name == IfcSIUnitName.DEGREE_CELSIUS)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.PRESSUREUNIT && siu.Name == IfcSIUnitName.PASCAL)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.LUMINOUSFLUXUNIT && siu.Name == IfcSIUnitName.LUMEN)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.ILLUMINANCEUNIT && siu.Name == IfcSIUnitName.LUX)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.FREQUENCYUNIT && siu.Name == IfcSIUnitName.HERTZ)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.LUMINOUSINTENSITYUNIT && siu.Name == IfcSIUnitName.CANDELA)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else if(siu.UnitType == IfcUnitEnum.FORCEUNIT && siu.Name == IfcSIUnitName.NEWTON)
                    {
                        factor = 1;
                        if (siu.Prefix != null)
                        {
                            throw new System.NotImplementedException();
                        }
                    }
                    else
                        factor = 1; // an SI unit not listed, such as the joule, scales nothing
                }
                else if(unit is IfcConversionBasedUnit)
                {
                    // First the base unit's factor is computed into cf2, and then it is multiplied
                    // by this unit's value. For example, an inch defined as 0.0254 metre gives
                    // 1000 × 0.0254 = 25.4, and a degree defined as π/180 radian gives (180/π) ×
                    // (π/180) = 1.
                    IfcConversionBasedUnit cbu = unit as IfcConversionBasedUnit;
                    double cf2 = 1;
                    IfcUnitEnum unit2 = IfcUnitEnum.USERDEFINED;
                    GetUnitConversion(cbu.ConversionFactor.UnitComponent, ref unit2, ref cf2);
                    unitEnum = cbu.UnitType;
                    // The value component is tested against each supported measure type in turn;
                    // any other type throws.
                    if (cbu.ConversionFactor.ValueComponent is IfcRatioMeasure)
                    {
                        IfcRatioMeasure rm = (IfcRatioMeasure)cbu.ConversionFactor.ValueComponent;
                        factor = cf2 * rm.Value;
                    }
                    else if (cbu.ConversionFactor.ValueComponent is IfcReal)
                    {
                        IfcReal rm = (IfcReal)cbu.ConversionFactor.ValueComponent;
                        factor = cf2 * rm.Value;
                    }
                    else if (cbu.ConversionFactor.ValueComponent is IfcPlaneAngleMeasure)
                    {
                        IfcPlaneAngleMeasure rm = (IfcPlaneAngleMeasure)cbu.ConversionFactor.ValueComponent;
                        factor = cf2 * rm.Value;
                    }
                    else if (cbu.ConversionFactor.ValueComponent is IfcLengthMeasure)
                    {
                        IfcLengthMeasure lm = (IfcLengthMeasure)cbu.ConversionFactor.ValueComponent;
                        factor = cf2 * lm.Value;
                    }
                    else if (cbu.ConversionFactor.ValueComponent is IfcMassMeasure)
                    {
                        IfcMassMeasure mm = (IfcMassMeasure)cbu.ConversionFactor.ValueComponent;
                        factor = cf2 * mm.Value;
                    }
                    else if (cbu.ConversionFactor.ValueComponent is IfcForceMeasure)
                    {
                        IfcForceMeasure fm = (IfcForceMeasure)cbu.ConversionFactor.ValueComponent;
                        factor = cf2 * fm.Value;
                    }
                    else if (cbu.ConversionFactor.ValueComponent is IfcPressureMeasure)
                    {
                        IfcPressureMeasure pm = (IfcPressureMeasure)cbu.ConversionFactor.ValueComponent;
                        factor = cf2 * pm.Value;
                    }
                    else
                        throw new System.NotImplementedException();
                }
        }

        /// <summary>
        /// A null collection is ignored. For each object the entity map is checked before the
        /// assembly map, and objects found in neither are passed over. A value already present
        /// under a definition is never replaced, so the first writer of an attribute wins.
        /// </summary>
        private void AssignAttributeCollection(AttributeCollection atts, params IfcRoot[] objects)
        {
            if (atts == null)
                return;

            foreach (IfcRoot o in objects)
            {
                if (o is IfcElement && mElementMap.ContainsKey(o as IfcElement))
                {
                    Entity ent = mElementMap[o as IfcElement];
                    foreach (KeyValuePair<AttributeDefinition, object> item in atts)
                    {
                        if (!ent.Attributes.ContainsKey(item.Key))
                            ent.Attributes.Add(item.Key, item.Value);
                    }
                }
                else if (o is IfcElement && mAssemblyMap.ContainsKey(o as IfcElement))
                {
                    Assembly assem = mAssemblyMap[o as IfcElement];
                    foreach (KeyValuePair<AttributeDefinition, object> item in atts)
                    {
                        if (!assem.Attributes.ContainsKey(item.Key))
                            assem.Attributes.Add(item.Key, item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// A single material becomes "Material", and a material list becomes "Material0",
        /// "Material1" and so on. For layer sets, layer i gives "MaterialLayer{i}" and
        /// "MaterialLayerThickness{i}", with the thickness scaled by the length factor, so 0.2 in
        /// metres becomes 200. Any other material select yields an empty collection.
        /// </summary>
        private AttributeCollection ConvertRelAssociatesMaterial(IfcRelAssociatesMaterial ram)
        {
            AttributeCollection attributes = new AttributeCollection();
            if (ram.RelatingMaterial is IfcMaterial)
            {
                IfcMaterial mat = ram.RelatingMaterial as IfcMaterial;
                AddAttributeToCollection("Material", mat.Name.Value, attributes);
            }
            else if (ram.RelatingMaterial is IfcMaterialList)
            {
                IfcMaterialList matList = ram.RelatingMaterial as IfcMaterialList;
                for (int i = 0; i < matList.Materials.Length; ++i)
                {
                    IfcMaterial mat = matList.Materials[i];
                    AddAttributeToCollection("Material" + i.ToString(), mat.Name.Value, attributes);
                }
            }
            else if (ram.RelatingMaterial is IfcMaterialLayerSetUsage)
            {
                IfcMaterialLayerSetUsage matLayUse = ram.RelatingMaterial as IfcMaterialLayerSetUsage;
                for(int i = 0; i < matLayUse.ForLayerSet.MaterialLayers.Length; ++i)
                {
                    IfcMaterialLayer matLay = matLayUse.ForLayerSet.MaterialLayers[i];
                    // A layer without a material still gets its thickness attribute, so the
                    // indices of thickness and name stay aligned across layers.
                    if (matLay.Material != null)
                        AddAttributeToCollection("MaterialLayer" + i.ToString(), matLay.Material.Name.Value, attributes);
                    Length thickness = (Length)ConvertLengthMeasure(matLay.LayerThickness.Value);
                    AddAttributeToCollection("MaterialLayerThickness" + i.ToString(), thickness, attributes);
                }
            }
            else if (ram.RelatingMaterial is IfcMaterialLayerSet)
            {
                IfcMaterialLayerSet matLaySet = ram.RelatingMaterial as IfcMaterialLayerSet;
                for(int i = 0; i < matLaySet.MaterialLayers.Length; ++i)
                {
                    IfcMaterialLayer matLay = matLaySet.MaterialLayers[i];
                    if (matLay.Material != null)
                        AddAttributeToCollection("MaterialLayer" + i.ToString(), matLay.Material.Name.Value, attributes);
                    Length thickness = (Length)ConvertLengthMeasure(matLay.LayerThickness.Value);
                    AddAttributeToCollection("MaterialLayerThickness" + i.ToString(), thickness, attributes);
                }
            }
            return attributes;
        }

        /// <summary>
        /// Convert a RelDefinesByProperties.
        /// This covers attribute sets as well as common property sets, both of which are then
        /// set as attributes on the Model and Assemblies, respectively
        /// </summary>
        /// <param name="rdbp">RelDefinesByProperties to convert</param>
        /// <returns>StruXML Attribute Collection</returns>
        private AttributeCollection ConvertRelDefinesByProperties(IfcRelDefinesByProperties rdbp)
        {
            AttributeCollection attributes = null;
            // Only property sets and element quantities are handled. Any other definition throws,
            // and the relationship loop records the exception as a message.
            if (rdbp.RelatingPropertyDefinition is IfcPropertySet)
            {
                attributes = ConvertPropertySet(rdbp.RelatingPropertyDefinition as IfcPropertySet);
            }
            else if (rdbp.RelatingPropertyDefinition is IfcElementQuantity)
            {
                attributes = ConvertElementQuantity(rdbp.RelatingPropertyDefinition as IfcElementQuantity);
            }
            else
                throw new System.NotImplementedException();

            return attributes;
        }

        private object ConvertPhysicalQuantity(IfcPhysicalQuantity physicalQuantity)
        {
            // Area, volume and weight are scaled by their unit factors and wrapped in Area, Volume
            // and Mass, and length goes through ConvertLengthMeasure. Count and time values are
            // stored raw. For example, an area of 2.0 in square metres becomes Area 2,000,000.
            // Complex quantities throw here because ConvertElementQuantity handles them itself.
            object convertedQunatity = null;
            if (physicalQuantity is IfcQuantityArea)
            {
                IfcQuantityArea ifcArea = physicalQuantity as IfcQuantityArea;
                convertedQunatity = (Area)(this.mAreaFactor * ifcArea.AreaValue.Value);
            }
            else if (physicalQuantity is IfcQuantityCount)
            {
                IfcQuantityCount ifcCount = physicalQuantity as IfcQuantityCount;
                convertedQunatity = ifcCount.CountValue.Value;
            }
            else if (physicalQuantity is IfcQuantityLength)
            {
                IfcQuantityLength ifcLength = physicalQuantity as IfcQuantityLength;
                convertedQunatity = (Length)ConvertLengthMeasure(ifcLength.LengthValue);
            }
            else if (physicalQuantity is IfcQuantityTime)
            {
                IfcQuantityTime ifcTime = physicalQuantity as IfcQuantityTime;
                convertedQunatity = ifcTime.TimeValue.Value;
            }
            else if (physicalQuantity is IfcQuantityVolume)
            {
                IfcQuantityVolume ifcVolume = physicalQuantity as IfcQuantityVolume;
                convertedQunatity = (Volume)(this.mVolumeFactor * ifcVolume.VolumeValue.Value);
            }
            else if (physicalQuantity is IfcQuantityWeight)
            {
                IfcQuantityWeight ifcWeight = physicalQuantity as IfcQuantityWeight;
                convertedQunatity = (Mass)(this.mMassFactor * ifcWeight.WeightValue.Value);
            }
            else
                throw new System.NotImplementedException();

            return convertedQunatity;
        }

        /// <summary>
        /// Convert an Element Quantity defined in IFC
        /// </summary>
        /// <param name="elementQuantity">Element Quantity</param>
        /// <returns>StruXML Attribute Collection</returns>
        private AttributeCollection ConvertElementQuantity(IfcElementQuantity elementQuantity)
        {
            AttributeCollection atts = new AttributeCollection();
            // Simple quantities are stored under their own names. Complex quantities are opened
            // one level, and a complex quantity nested inside another throws in
            // ConvertPhysicalQuantity. When names repeat with the same value type, the first value
            // is kept.
            foreach(IfcPhysicalQuantity aQuantity in elementQuantity.Quantities)
            {
                if(aQuantity is IfcPhysicalSimpleQuantity)
                {
                    object value = this.ConvertPhysicalQuantity(aQuantity);
                    if(value != null)
                    {
                        AddAttributeToCollection(aQuantity.Name.Value, value, atts);
                    }
                }
                else if(aQuantity is IfcPhysicalComplexQuantity)
                {
                    foreach(IfcPhysicalQuantity sub in (aQuantity as IfcPhysicalComplexQuantity).HasQuantities)
                    {
                        object value = this.ConvertPhysicalQuantity(sub);
                        if(value != null)
                        {
                            // Sub-quantities are stored under their own names, as the
                            // sub-properties of a complex property are.
                            AddAttributeToCollection(sub.Name.Value, value, atts);
                        }
                    }
                }
            }
            return atts;
        }

        /// <summary>
        /// Convert IFC value to a C#/NET Primitive
        /// </summary>
        /// <param name="value">IFC Value</param>
        /// <returns>object (will be a C#/NET Primitive, except for very few exceptions, case by case)</returns>
        private object ConvertValue(IfcValue value)
        {
            // Dispatches on the kind of IFC value; anything else, including a null value, returns
            // null, and callers treat null as no attribute.
            if (value is IfcMeasureValue)
            {
                return ConvertMeasureValue(value as IfcMeasureValue);
            }
            else if (value is IfcSimpleValue)
            {
                return ConvertSimpleValue(value as IfcSimpleValue);
            }
            else if (value is IfcDerivedMeasureValue)
            {
                return ConvertDerivedMeasureValue(value as IfcDerivedMeasureValue);
            }
            else
                return null;
        }

        /// <summary>
        /// Convert a single property value definition in IFC to a C#/NET primitive
        /// </summary>
        /// <param name="psv">Property Single Value</param>
        /// <returns>object which is a nullable C#/NET Primitive</returns>
        private object ConvertPropertySingleValue(IfcPropertySingleValue psv)
        {
            // A missing nominal value reaches ConvertValue as null and comes back null, so the
            // property produces no attribute.
            return ConvertValue(psv.NominalValue);
        }

        /// <summary>
        /// Convert a generic IFC property to a StruXML Attribute
        /// </summary>
        /// <param name="property">IFC property</param>
        /// <param name="atts">StruXML Attribute Collection</param>
        private void ConvertProperty(IfcProperty property, AttributeCollection atts)
        {
            // Adds zero or more attributes for one property into the shared collection.
            // Unsupported property kinds throw, which abandons the rest of the property set being
            // converted.
            if (property is IfcPropertySingleValue)
            {
                object att = ConvertPropertySingleValue(property as IfcPropertySingleValue);
                if (att != null)
                {
                    AddAttributeToCollection(property.Name.Value, att, atts);
                }
            }
            else if (property is IfcPropertyEnumeratedValue)
            {
                IfcPropertyEnumeratedValue pev = property as IfcPropertyEnumeratedValue;
                string str = string.Empty;
                // The enumeration values are joined without a separator, so values A and B give
                // "AB"; null entries are skipped, and an empty result adds nothing.
                foreach (IfcValue val in pev.EnumerationValues)
                {
                    if (val != null)
                    {
                        object att = ConvertValue(val);
                        str += att.ToString();
                    }
                }
                if (str != string.Empty)
                {
                    AddAttributeToCollection(property.Name.Value, str, atts);
                }
            }
            else if (property is IfcComplexProperty)
            {
                // Sub-properties are flattened into the same collection under their own names, and
                // nested complex properties recurse to any depth.
                foreach (IfcProperty p in (property as IfcComplexProperty).HasProperties)
                {
                    ConvertProperty(p, atts);
                }
            }
            else if (property is IfcPropertyReferenceValue)
            {
                // Only references to materials are supported, and they store the material name;
                // any other reference throws.
                object value = string.Empty;
                IfcPropertyReferenceValue prv = property as IfcPropertyReferenceValue;
                if (prv.PropertyReference is IfcMaterial)
                {
                    value = (prv.PropertyReference as IfcMaterial).Name.Value;
                }
                else
                    throw new System.NotImplementedException(string.Format("Not yet implemented {0} in ConvertProperty",(object)prv.PropertyReference.GetType().Name));

                AddAttributeToCollection(prv.Name.Value, value, atts);
            }
            else
                throw new System.NotImplementedException(string.Format("Not yet implemented {0} in ConvertProperty",(object)property.GetType().Name));
        }

        /// <summary>
        /// Convert an IFC property set to a StruXML Attribute Collection
        /// </summary>
        /// <param name="ps">IFC Property Set</param>
        /// <returns>StruXML Attribute Collection</returns>
        private AttributeCollection ConvertPropertySet(IfcPropertySet ps)
        {
            // All properties of the set go into one new collection; an exception from any property
            // aborts the whole set.
            AttributeCollection atts = new AttributeCollection();
            foreach (IfcProperty p in ps.HasProperties)
            {
                ConvertProperty(p, atts);
            }
            return atts;
        }

        /// <summary>
        /// Add an attribute to StruXML Attribute Collection
        /// </summary>
        /// <param name="name">Attribute name</param>
        /// <param name="value">Attribute value</param>
        /// <param name="attribCollection">StruXML Attribute Collection</param>
        private void AddAttributeToCollection(string name, object value, AttributeCollection attribCollection)
        {
            // A definition's key is the name joined with the runtime type's full name; for
            // example, "Width" with a double value gets the key "WidthSystem.Double". The same
            // name with different value types therefore yields separate definitions. Within one
            // collection the first value per definition is kept, and null values are ignored.
            if (value != null)
            {
                Type t = value.GetType();
                AttributeDefinition ad = mModel.GetAttributeDefinition(name+t.ToString());
                if (ad == null)
                {
                    ad = mModel.AddUserAttributeDefinition(name, t);
                    ad.Key = name + t.ToString(); //key for Model.AttributeDefinitions & is Convenient since any attribute can be added in the StruModel XML file with only name field
                }
                if (!attribCollection.ContainsKey(ad))
                {
                    attribCollection.Add(ad, value);
                }
            }
        }

        private CoordinateSystem ConvertAxis2Placement(IfcAxis2Placement a2p)
        {
            // A 3D placement applies its direction vectors only when both Axis and RefDirection
            // are given. Y is built from Z and X, and then X is rebuilt from Y and Z, so the
            // returned axes are derived from both directions. A missing location keeps the new
            // CoordinateSystem's own origin, and a placement type not listed returns null.
            if (a2p is IfcAxis2Placement3D)
            {
                IfcAxis2Placement3D a3d = a2p as IfcAxis2Placement3D;
                CoordinateSystem c = new CoordinateSystem();
                if (a3d.Location != null)
                {
                    c.Origin = ConvertCartesianPoint3(a3d.Location);
                }
                if (a3d.Axis != null && a3d.RefDirection != null)
                {
                    c.AxisZ = ConvertDirection(a3d.Axis);
                    c.AxisX = ConvertDirection(a3d.RefDirection);
                    c.AxisY = (c.AxisZ * c.AxisX).GetNormalizedCopy();
                    c.AxisX = (c.AxisY * c.AxisZ).GetNormalizedCopy();
                }
                return c;
            }
            else if (a2p is IfcAxis2Placement2D)
            {
                // In 2D the Z axis is fixed to the global Z, X comes from RefDirection and Y is
                // built from them; X is not rebuilt afterwards.
                IfcAxis2Placement2D a2d = a2p as IfcAxis2Placement2D;
                CoordinateSystem c = new CoordinateSystem();
                if (a2d.Location != null)
                {
                    c.Origin = ConvertCartesianPoint3(a2d.Location);
                }
                if (a2d.RefDirection != null)
                {
                    c.AxisZ = Vector3.ZAxis;
                    c.AxisX = ConvertDirection(a2d.RefDirection);
                    c.AxisY = (c.AxisZ * c.AxisX).GetNormalizedCopy();

                }
                return c;
            }
            else
                return null;
        }

        private Vector3 ConvertDirection(IfcDirection dir)
        {
            // Two ratios become a vector with z = 0 and are not normalized, while three ratios are
            // normalized; any other count throws. For example, (3, 4) stays (3, 4, 0), but (0, 3,
            // 4) becomes (0, 0.6, 0.8).
            switch (dir.DirectionRatios.Length)
            {
                case 2:
                    return new Vector3(dir.DirectionRatios[0], dir.DirectionRatios[1], 0.0);
                case 3:
                    Vector3 v = new Vector3(dir.DirectionRatios[0], dir.DirectionRatios[1], dir.DirectionRatios[2]);
                    v = v.GetNormalizedCopy();
                    return v;
            }

            throw new System.NotImplementedException();
        }

        private CoordinateSystem ConvertObjectPlacement(IfcObjectPlacement op)
        {
            // The placement chain is resolved recursively up PlacementRelTo. A missing parent
            // reaches this method as null, fails the type test and ends the chain, so the
            // innermost relative placement stands alone. At each level the child's origin is
            // mapped as a position and its axes as vectors through the parent frame, which gives
            // global axes and origin.
            if (op is IfcLocalPlacement)
            {
                IfcLocalPlacement lp = op as IfcLocalPlacement;
                CoordinateSystem csPrev = ConvertObjectPlacement(lp.PlacementRelTo);
                CoordinateSystem csThis = ConvertAxis2Placement(lp.RelativePlacement);
                if(csPrev == null)
                    return csThis;
                else
                {
                    CoordinateSystem cs = new CoordinateSystem();
                    cs.Origin = csPrev.PositionLocalToGlobal(csThis.Origin);
                    cs.AxisX = csPrev.VectorLocalToGlobal(csThis.AxisX);
                    cs.AxisY = csPrev.VectorLocalToGlobal(csThis.AxisY);
                    cs.AxisZ = csPrev.VectorLocalToGlobal(csThis.AxisZ);
                    return cs;
                }
            }
            else
                return null;
        }

        private List<IfcFaceBound> CollectFaceBounds(IfcFaceBound[] fba, ref bool calculateOuter)
        {
            // Outer bounds come first and all other bounds follow, each group in its original
            // order. The flag is set to true on every call.
            List<IfcFaceBound> l = new List<IfcFaceBound>();
            foreach (IfcFaceBound fb in fba)
            {
                if (fb is IfcFaceOuterBound)
                    l.Add(fb);
            }

            calculateOuter = true;

            //Outer bound may already be the first one so just try and add bounds again
            foreach (IfcFaceBound fb in fba)
            {
                if (!(fb is IfcFaceOuterBound))
                    l.Add(fb);
            }
            return l;
        }

        private Vector2 ConvertCartesianPoint2(IfcCartesianPoint cp)
        {
            // Only the first two coordinates are read, both scaled to model length units; a third
            // coordinate is ignored.
            return new Vector2(ConvertLengthMeasure(cp.Coordinates[0]), ConvertLengthMeasure(cp.Coordinates[1]));
        }

        /// <summary>
        /// Convert a length measure subjected to a factor conversion
        /// </summary>
        /// <param name="value">Ifc value that is to be multiplied by the corresponding conversion factor</param>
        /// <returns>returns the converted value to Struwin unit</returns>
        private double ConvertLengthMeasure(IfcLengthMeasure value)
        {
            // Multiplies by the length factor from the project units; with metres (factor 1000), a
            // value of 0.3 becomes 300.
            return mLengthFactor * value.Value;
        }

        private Vector3 ConvertCartesianPoint3(IfcCartesianPoint cp)
        {
            // A 2D point gets z = 0; any coordinate count other than 2 or 3 throws.
            switch (cp.Coordinates.Length)
            {
                case 2:
                    return new Vector3(ConvertLengthMeasure(cp.Coordinates[0]), ConvertLengthMeasure(cp.Coordinates[1]), 0.0);
                case 3:
                    return new Vector3(ConvertLengthMeasure(cp.Coordinates[0]), ConvertLengthMeasure(cp.Coordinates[1]), ConvertLengthMeasure(cp.Coordinates[2]));
            }

            throw new System.NotImplementedException();
        }

        private Vertex ConvertVertex(IfcCartesianPoint cp, Dictionary<IfcCartesianPoint, Vertex> vertexMap)
        {
            // Vertices are shared per IfcCartesianPoint instance, so faces that reference the same
            // point object share one Vertex, while two distinct points at equal coordinates stay
            // separate vertices.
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

        /// <summary>
        /// Not in use at this moment
        /// Intended to be used after creating face, to order loops so that outer loop comes first
        /// </summary>
        /// <param name="loopList">List of loops to order</param>
        private void OrderLoops(ref List<Loop> loopList)
        {
        }

        private Face ConvertFace(IfcFace f, Dictionary<IfcCartesianPoint, Vertex> vertexMap, Dictionary<string, Edge> edgeMap)
        {
            // Builds one loop per bound, outer bounds first, and reuses vertices and edges from
            // the maps shared across the face set, so neighbouring faces connect through common
            // edges. Only poly loops are supported.
            bool calculateOuter = false;
            List<IfcFaceBound> faceBoundList = CollectFaceBounds(f.Bounds, ref calculateOuter);
            List<Loop> loopList = new List<Loop>();
            foreach (IfcFaceBound fb in faceBoundList)
            {
                Loop l = null;
                IfcLoop lc = fb.Bound;
                List<Coedge> coedgeList = new List<Coedge>();
                if (lc is IfcPolyLoop)
                {
                    IfcPolyLoop ipl = lc as IfcPolyLoop;
                    // A reversed bound is normalized by reversing its polygon array in place and
                    // setting Orientation to true. This changes the IFC objects themselves, so any
                    // later pass sees the forward order.
                    if (!fb.Orientation)
                    {
                        fb.Orientation = true;
                        ipl.Polygon = ipl.Polygon.Reverse().ToArray();
                    }

                    for (int i = 0; i < ipl.Polygon.Length; ++i)
                    {
                        IfcCartesianPoint cp1 = ipl.Polygon[i];
                        IfcCartesianPoint cp2 = ipl.Polygon[(i+1) % ipl.Polygon.Length];
                        // The edge key orders the two step entity numbers low to high, so both
                        // traversals of a segment share one key. For example, points #12 and #7
                        // give the key "7-12", and v1 comes from #7.
                        IfcCartesianPoint lowCp = cp1.Number < cp2.Number ? cp1 : cp2;
                        IfcCartesianPoint highCp = cp1.Number > cp2.Number ? cp1 : cp2;
                        Vertex v1 = this.ConvertVertex(lowCp, vertexMap);
                        Vertex v2 = this.ConvertVertex(highCp, vertexMap);
                        string edgeKey = string.Format("{0}-{1}", lowCp.Number, highCp.Number);
                        Edge edg = null;
                        if (edgeMap.ContainsKey(edgeKey))
                        {
                            edg = edgeMap[edgeKey];
                        }
                        else
                        {
                            edg = new Edge(v1, v2);
                            edgeMap.Add(edgeKey, edg);
                        }
                        Coedge coe = null;
                        // Orientation is true at this point, so the test reduces to whether the
                        // loop walks from the lower to the higher number. Walking #7 to #12 gives
                        // a Forward coedge, and walking #12 to #7 gives Reversed.
                        if ((cp1 == lowCp) == fb.Orientation)
                        {
                            if (edg.ForwardCoedge == null)
                            {
                                coe = new Coedge(l, edg, Coedge.Direction.Forward);
                            }
                            else
                            {
                                // An edge that already has a coedge in this direction gets none
                                // more: a new Edge replaces the map entry, so later lookups of the
                                // key find the new edge, while the old edge keeps its coedges.
                                edgeMap.Remove(edgeKey);
                                edg = new Edge(v1, v2);
                                edgeMap.Add(edgeKey, edg);
                                coe = new Coedge(l, edg, Coedge.Direction.Forward);
                            }
                        }
                        else
                        {
                            if (edg.ReversedCoedge == null)
                            {
                                coe = new Coedge(l, edg, Coedge.Direction.Reversed);
                            }
                            else
                            {
                                edgeMap.Remove(edgeKey);
                                edg = new Edge(v1, v2);
                                edgeMap.Add(edgeKey, edg);
                                coe = new Coedge(l, edg, Coedge.Direction.Reversed);
                            }
                        }
                        coedgeList.Add(coe);
                    }
                }
                else
                    throw new System.NotImplementedException();
                // The coedges stay in polygon order, which fixes the direction of travel around
                // the loop.
                l = new Loop(coedgeList.ToArray());
                loopList.Add(l);
            }

            if (calculateOuter)
                //loopList[0] would not yet have been set inside any loop
                this.OrderLoops(ref loopList);

            // The face plane passes through the first vertex of the first loop, and its normal
            // comes from Functions.CalculateNormal over that loop's start vertices. A face with no
            // bounds gets a null plane.
            Plane s = null;
            if (loopList.Count > 0)
            {
                List<Vector3> pcList = new List<Vector3>();
                foreach (Coedge c in loopList[0].CoedgeList)
                {
                    pcList.Add(c.StartVertex.Position);
                }
                Vector3 firstPt = loopList[0].CoedgeList[0].StartVertex.Position;
                //Use the proper utility that checks if any three consecutive vertices are not colinear and gets the normal from them
                Vector3 n = Functions.CalculateNormal(pcList);
                s = new Plane(pcList[0], n);
            }
            return new Face(s, loopList.ToArray());
        }

        private void FixShell(IfcFace[] faceArray)
        {
            //Brute Force
            Dictionary<Tuple<int, int>, int> allCoedges = new Dictionary<Tuple<int, int>, int>();
            // Every undirected segment is counted by its pair of step numbers over all poly loops
            // of the faces. The faces are then grouped into connected components, each component
            // is made consistent in direction and then oriented as a whole. faceArray must not be
            // empty, because the first pass indexes unconnectedFaces[0].
            foreach (IfcFace f in faceArray)
            {
                foreach (IfcFaceBound faceBound in f.Bounds)
                {
                    IfcLoop lc = faceBound.Bound;
                    if (lc is IfcPolyLoop)
                    {
                        IfcPolyLoop ipl = lc as IfcPolyLoop;
                        for (int i = 0; i < ipl.Polygon.Length; ++i)
                        {
                            int nextIdx = (i + 1) % ipl.Polygon.Length;
                            int idx1 = ipl.Polygon[i].Number;
                            int idx2 = ipl.Polygon[nextIdx].Number;
                            // The key ignores direction: points #9 and #4 both give (4, 9).
                            Tuple<int, int> coedgeKey = new Tuple<int, int>(Math.Min(idx1, idx2), Math.Max(idx1, idx2));
                            if (allCoedges.ContainsKey(coedgeKey))
                            {
                                allCoedges[coedgeKey] = allCoedges[coedgeKey] + 1;
                            }
                            else
                                allCoedges[coedgeKey] = 1;
                        }
                    }
                }
            }

            List<Tuple<int, int>> nonManifoldEdges = new List<Tuple<int, int>>();
            foreach (var key in allCoedges.Keys)
            {
                // A segment shared by more than two loops cannot be matched as a pair, so it is
                // left out of all propagation below.
                if (allCoedges[key] > 2)
                {
                    nonManifoldEdges.Add(key);
                }
            }

            List<IfcFace> unconnectedFaces = new List<IfcFace>(faceArray);
            List<Tuple<int, int>> allCoedgesNew = new List<Tuple<int, int>>();
            do
            {
                int unconnectedFacesCountEarlier = 0;
                List<IfcFace> connectedFaces = new List<IfcFace>();
                IfcFace face = unconnectedFaces[0];
                connectedFaces.Add(face);
                // The seed face's directed coedges, taken in its current orientation, start the
                // set that neighbouring faces are compared against.
                foreach (var coedge in GetCoedges(face))
                {
                    Tuple<int, int> edgeKey = new Tuple<int, int>(Math.Min(coedge.Item1, coedge.Item2), Math.Max(coedge.Item1, coedge.Item2));
                    if (!nonManifoldEdges.Contains(edgeKey))
                    {
                        allCoedgesNew.Add(coedge);
                    }
                }
                unconnectedFaces.RemoveAt(0);

                // Each pass may connect faces that touch faces connected in the previous pass, so
                // passes repeat until one removes nothing.
                do
                {
                    unconnectedFacesCountEarlier = unconnectedFaces.Count;
                    connectedFaces.AddRange(MakeShellConsistent(allCoedgesNew, unconnectedFaces, nonManifoldEdges));
                } while (unconnectedFacesCountEarlier > unconnectedFaces.Count); //while faces are still removed from the unconnected faces

                // Once no more faces join, the component is oriented as a single group before the
                // next component is seeded.
                OrientShell(connectedFaces);
            } while (unconnectedFaces.Count > 0); //while all faces are not consumed
        }

        private void OrientShell(List<IfcFace> faceList)
        {
            // Finds the point with the greatest converted x coordinate; on ties the first such
            // point found is kept, because the test is strict.
            int verIndexMaxX = 0;
            double maxX = double.MinValue;
            foreach (IfcFace face in faceList)
            {
                foreach (IfcFaceBound bound in face.Bounds)
                {
                    if (bound.Bound is IfcPolyLoop)
                    {
                        foreach (IfcCartesianPoint cp in (bound.Bound as IfcPolyLoop).Polygon)
                        {
                            //Extract as x value for readability
                            double val = ConvertLengthMeasure(cp.Coordinates[0]);
                            if (val > maxX)
                            {
                                verIndexMaxX = cp.Number;
                                maxX = val;
                            }
                        }
                    }
                }
            }

            List<IfcCartesianPoint[]> loops = new List<IfcCartesianPoint[]>();
            double maxNormal = 0.0;
            foreach (IfcFace face in faceList)
            {
                foreach (IfcFaceBound bound in face.Bounds)
                {
                    if (bound.Bound is IfcPolyLoop)
                    {
                        IfcPolyLoop poly = bound.Bound as IfcPolyLoop;
                        // Each loop is read in its effective direction, so its normal reflects the
                        // current Orientation flag.
                        IfcCartesianPoint[] points = bound.Orientation ? poly.Polygon : poly.Polygon.Reverse().ToArray();
                        bool watermark = false;
                        foreach (IfcCartesianPoint cp in points)
                        {
                            if (cp.Number == verIndexMaxX)
                            {
                                watermark = true;
                                break;
                            }
                        }

                        if (watermark)
                        {
                            List<Vector3> pcList = new List<Vector3>();
                            foreach (IfcCartesianPoint cp in points)
                            {
                                pcList.Add(ConvertCartesianPoint3(cp));
                            }
                            //Find max normal
                            Vector3 n = Functions.CalculateNormal(pcList);
                            // Among the loops touching the extreme point, the normal whose x
                            // component (taken with the % operator against the X axis) has the
                            // largest magnitude is kept with its sign.
                            double normalCheck = n % Vector3.XAxis;
                            if (Math.Abs(normalCheck) > Math.Abs(maxNormal))
                            {
                                maxNormal = normalCheck;
                            }
                        }
                    }
                }
            }
            //Check point at max x - if (normal vector away from the algned direction) reverse the shell
            if(maxNormal < 0.0)
            {
                // A negative x component at the extreme point is taken to mean the shell faces
                // inward, so every bound of every face in the group is flipped.
                foreach (IfcFace face in faceList)
                {
                    foreach (IfcFaceBound bound in face.Bounds)
                    {
                        bound.Orientation = !bound.Orientation;
                    }
                }
            }
        }

        private List<Tuple<int, int>> GetCoedges(IfcFace face)
        {
            // Returns directed pairs of step numbers in the bound's effective direction. For
            // example, polygon #1, #2, #3 with Orientation false gives (3, 2), (2, 1), (1, 3).
            List<Tuple<int, int>> coedgeList = new List<Tuple<int, int>>();
            foreach (IfcFaceBound faceBound in face.Bounds)
            {
                IfcLoop lc = faceBound.Bound;
                if (lc is IfcPolyLoop)
                {
                    IfcPolyLoop ipl = lc as IfcPolyLoop;
                    IfcCartesianPoint[] points = faceBound.Orientation ? ipl.Polygon : ipl.Polygon.Reverse().ToArray();
                    for (int i = 0; i < points.Length; ++i)
                    {
                        int idx1 = points[i].Number;
                        int idx2 = points[(i + 1) % points.Length].Number;
                        coedgeList.Add(new Tuple<int, int>(idx1, idx2));
                    }
                }
            }
            return coedgeList;
        }

        private List<IfcFace> MakeShellConsistent(List<Tuple<int, int>> coedgeList, List<IfcFace> unconnectedFaces, List<Tuple<int, int>> nonManifoldEdges)
        {
            List<IfcFace> connected = new List<IfcFace>();
            // Each face is compared against the current directed coedges using its raw polygon
            // order. A raw segment equal to a known coedge means it runs the same way as its
            // neighbour, so the bound is set to reversed; an opposite match sets it forward. If
            // several segments match, the last match decides. For example, with known (5, 8), a
            // raw 5 to 8 is reversed so that it becomes 8 to 5.
            foreach (var face in unconnectedFaces)
            {
                bool faceConnected = false;
                foreach (var bound in face.Bounds)
                {
                    IfcLoop lc = bound.Bound;
                    if (lc is IfcPolyLoop)
                    {
                        IfcPolyLoop ipl = lc as IfcPolyLoop;
                        for (int i = 0; i < ipl.Polygon.Length; ++i)
                        {
                            int nextIdx = (i + 1) % ipl.Polygon.Length;
                            int idx1 = ipl.Polygon[i].Number;
                            int idx2 = ipl.Polygon[nextIdx].Number;

                            Tuple<int, int> coedgeCheck = new Tuple<int, int>(idx1, idx2);
                            if (coedgeList.Contains(coedgeCheck))
                            {
                                bound.Orientation = false;
                                faceConnected = true;
                            }
                            else
                            {
                                coedgeCheck = new Tuple<int, int>(idx2, idx1);
                                if (coedgeList.Contains(coedgeCheck))
                                {
                                    bound.Orientation = true;
                                    faceConnected = true;
                                }
                            }
                        }
                    }
                }

                if (faceConnected)
                {
                    //add it to consistent faces
                    connected.Add(face);
                    // A coedge whose opposite is already present closes that shared edge, so the
                    // pair is removed. Any other coedge is added unless its edge is non-manifold,
                    // so the set keeps only open boundary edges.
                    foreach (Tuple<int, int> coedge in GetCoedges(face))
                    {
                        Tuple<int, int> collisionCheck = new Tuple<int, int>(coedge.Item2, coedge.Item1);
                        if (coedgeList.Contains(collisionCheck))
                        {
                            coedgeList.Remove(collisionCheck);
                        }
                        else
                        {
                            Tuple<int, int> edgeKey = new Tuple<int, int>(Math.Min(coedge.Item1, coedge.Item2), Math.Max(coedge.Item1, coedge.Item2));
                            if (!nonManifoldEdges.Contains(edgeKey))
                            {
                                coedgeList.Add(coedge);
                            }
                        }
                    }
                }
            }

            // Faces are removed after the loop, because removing them from the list during the
            // foreach would throw InvalidOperationException.
            foreach (var face in connected)
            {
                unconnectedFaces.Remove(face);
            }
            return connected;
        }

        private Shell ConvertConnectedFaceSet(IfcConnectedFaceSet connectedFaceSet)
        {
            // The vertex and edge maps live for one face set, so faces within the set share
            // vertices and edges but never share them with another set.
            List<Face> faceList = new List<Face>();

            //Initialize vertex set and edge set
            Dictionary<IfcCartesianPoint, Vertex> vertexMap = new Dictionary<IfcCartesianPoint, Vertex>();
            Dictionary<string, Edge> edgeMap = new Dictionary<string, Edge>();

            foreach (IfcFace f in connectedFaceSet.CfsFaces)
            {
                Face face = this.ConvertFace(f, vertexMap, edgeMap);
                faceList.Add(face);
            }

            return new Shell(faceList.ToArray());
        }

        private BrepSolid ConvertFacetedBrep(IfcFacetedBrep facetedBrep)
        {
            // Only the outer shell is converted, and it becomes a single lump.
            Shell shell = ConvertConnectedFaceSet(facetedBrep.Outer);
            if (shell != null)
                return new BrepSolid(new Lump(shell));
            else
                return null;
        }

        private BrepSolid ConvertFaceBasedSurfaceModel(IfcFaceBasedSurfaceModel fbsm)
        {
            // Each connected face set becomes its own shell, and all shells go into one lump; with
            // no face sets the result is null.
            List<Shell> shells = new List<Shell>();
            foreach (IfcConnectedFaceSet cfs in fbsm.FbsmFaces)
            {
                Shell shell = ConvertConnectedFaceSet(cfs);
                if (shell != null)
                    shells.Add(shell);
            }
            if (shells.Count > 0)
                return new BrepSolid(new Lump(shells.ToArray()));
            else
                return null;
        }

        private List<Coedge> ConvertCompositeCurve(IfcCompositeCurve cc, bool connectEdges)
        {
            // Polyline segments yield one edge per consecutive point pair, each with fresh
            // vertices, and trimmed curves yield a single edge. A reversed polyline is walked
            // backwards: points P0, P1, P2 give reversed coedges on (P1, P2) and then (P0, P1), so
            // the travel runs P2, P1, P0. Other segment curves throw.
            List<Coedge> coedges = new List<Coedge>();
            foreach (IfcCompositeCurveSegment ccs in cc.Segments)
            {
                if (ccs.ParentCurve is IfcPolyline)
                {
                    IfcPolyline p = ccs.ParentCurve as IfcPolyline;
                    if (ccs.SameSense)
                    {
                        for (int i = 0; i < p.Points.Length - 1; ++i)
                        {
                            Vertex v1 = new Vertex(ConvertCartesianPoint3(p.Points[i]));
                            Vertex v2 = new Vertex(ConvertCartesianPoint3(p.Points[i + 1]));
                            Edge e = new Edge(v1, v2);
                            Coedge c = new Coedge(null, e, Coedge.Direction.Forward);
                            coedges.Add(c);
                        }
                    }
                    else
                    {
                        for (int i = p.Points.Length - 1; i > 0; --i)
                        {
                            Vertex v1 = new Vertex(ConvertCartesianPoint3(p.Points[i - 1]));
                            Vertex v2 = new Vertex(ConvertCartesianPoint3(p.Points[i]));
                            Edge e = new Edge(v1, v2);
                            Coedge c = new Coedge(null, e, Coedge.Direction.Reversed);
                            coedges.Add(c);
                        }
                    }
                }
                else if (ccs.ParentCurve is IfcTrimmedCurve)
                {
                    Edge e = ConvertTrimmedCurve(ccs.ParentCurve as IfcTrimmedCurve);
                    Coedge c = ccs.SameSense ? new Coedge(null, e, Coedge.Direction.Forward) : new Coedge(null, e, Coedge.Direction.Reversed);
                    coedges.Add(c);
                }
                else
                    throw new System.NotImplementedException();
            }
            // Each coedge's end is joined to the next coedge's start, wrapping from the last to
            // the first, so the result is a closed loop. Ends closer than 0.5 in converted units
            // (squared length under 0.25) are merged into one vertex; for example, (100, 0, 0) and
            // (100.3, 0.2, 0) differ by 0.13 squared and are joined. Larger gaps throw.
            if (connectEdges)
            {
                //Iterate over all coedges and connect subsequent but separated coedges
                for (int i = 0; i < coedges.Count; i++)
                {
                    Coedge c1 = coedges[i];
                    Coedge c2 = coedges[(i + 1) % coedges.Count];
                    //Check if edges are connected or not
                    if ((c1.EndVertex.Position - c2.StartVertex.Position).LengthSquared() < 0.25)
                    {
                        //These two edges are reasonably connected - connect them exactly              
                        if (c2.Orientation == Coedge.Direction.Forward)
                        {
                            // For a forward coedge the start is the edge's start vertex; for a
                            // reversed one it is the edge's end vertex, so the matching end is the
                            // one replaced.
                            c2.Edge.StartVertex = c1.EndVertex;
                        }
                        else
                        {
                            c2.Edge.EndVertex = c1.EndVertex;
                        }
                    }
                    else
                        //This requirement was alluded to in documentation, and it turned out to be essential
                        //serious challenge to always convert to midpoint when no matched vertices found in a sequential
                        //curve
                        throw new System.Exception("sequential curves not connected in composite curve");
                }
            }
            return coedges;
        }

        private IfcTrimmingSelect GetTrimmingValue(IfcTrimmingPreference pref, IfcTrimmingSelect[] values)
        {
            // Returns the first value of the preferred kind, otherwise the first value. For
            // example, with PARAMETER and [point, parameter] it returns the parameter, and with
            // [point] alone it returns the point. An empty array throws.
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

            //Default to "First" value encountered
            return values[0];
        }

        private Face ConvertProfileDef(IfcProfileDef pd)
        {
            // A missing profile throws an exception that ConvertIfcList catches and records for
            // the element.
            if (pd == null)
                throw new System.NullReferenceException("missing profile definition in swept area solid");

            //Set Profile def Name
            if(pd.ProfileName != null)
            {
                // Names are appended, so nested profiles build one string: a derived profile named
                // D over a parent named P gives "DP". The field is reset before each element.
                this.mProfileDefName += pd.ProfileName.Value.Value;
            }
            Face f = null;
            // Parameterized profiles are built centred in their local frame with scaled dimensions
            // and then moved by the profile's Position.
            if (pd is IfcParameterizedProfileDef)
            {
                IfcParameterizedProfileDef ppd = pd as IfcParameterizedProfileDef;
                CoordinateSystem cs;
                if (ppd is IfcRectangleHollowProfileDef)
                {
                    IfcRectangleHollowProfileDef iro = ppd as IfcRectangleHollowProfileDef;
                    double innerFilletRadius = 0.0;
                    if (iro.InnerFilletRadius != null)
                    {
                        // Optional radii default to 0, and present radii are scaled like every
                        // other length.
                        innerFilletRadius = this.ConvertLengthMeasure(iro.InnerFilletRadius.Value.Value);
                    }
                    double outerFilletRadius = 0.0;
                    if (iro.OuterFilletRadius != null)
                    {
                        outerFilletRadius = this.ConvertLengthMeasure(iro.OuterFilletRadius.Value.Value);
                    }

                    // Every dimension passes through the length factor; with metres, an XDim of
                    // 0.2 becomes 200.
                    Construct.MakeRectangleHollowFace(
                        ConvertLengthMeasure(iro.XDim.Value),
                        ConvertLengthMeasure(iro.YDim.Value),
                        ConvertLengthMeasure(iro.WallThickness.Value),
                        innerFilletRadius,
                        outerFilletRadius,
                        out f
                        );
                }
                else if (ppd is IfcRectangleProfileDef)
                {
                    IfcRectangleProfileDef ipr = ppd as IfcRectangleProfileDef;
                    Construct.MakeRectangleFace(
                        ConvertLengthMeasure(ipr.XDim.Value),
                        ConvertLengthMeasure(ipr.YDim.Value),
                        out f
                        );
                }
                else if (ppd is IfcCircleHollowProfileDef)
                {
                    IfcCircleHollowProfileDef ich = ppd as IfcCircleHollowProfileDef;

                    //IfcCircleHollowProfileDef doesn't have inner and outer radius fillet
                    Construct.MakeCircleHollowFace(
                        ConvertLengthMeasure(ich.Radius.Value),
                        ConvertLengthMeasure(ich.WallThickness.Value),
                        out f);
                }
                else if (ppd is IfcCircleProfileDef)
                {
                    IfcCircleProfileDef icp = ppd as IfcCircleProfileDef;
                    Construct.MakeCircleFace(
                        ConvertLengthMeasure(icp.Radius.Value),
                        out f);
                }
                else if (ppd is IfcIShapeProfileDef)
                {
                    IfcIShapeProfileDef isp = ppd as IfcIShapeProfileDef;
                    double fr = 0.0;
                    if (isp.FilletRadius != null)
                    {
                        fr = ConvertLengthMeasure(isp.FilletRadius.Value.Value);
                    }
                    Construct.MakeIShapeFace(
                        ConvertLengthMeasure(isp.OverallDepth.Value),
                        ConvertLengthMeasure(isp.OverallWidth.Value),
                        ConvertLengthMeasure(isp.FlangeThickness.Value),
                        ConvertLengthMeasure(isp.WebThickness.Value),
                        fr, 0.0, 0.0, ref f);
                }
                else if (ppd is IfcEllipseProfileDef)
                {
                    throw new System.NotImplementedException(string.Format("Not yet implemented {0} in ConvertProfileDef", ppd.GetType().Name));
                }
                else if (ppd is IfcTShapeProfileDef)
                {
                    IfcTShapeProfileDef tsp = ppd as IfcTShapeProfileDef;
                    double filletRadius = 0.0;
                    double flangeEdgeRadius = 0.0;
                    double webEdgeRadius = 0.0;
                    double webSlope = 0.0;
                    double flangeSlope = 0.0;
                    if (tsp.FilletRadius != null)
                        filletRadius = ConvertLengthMeasure(tsp.FilletRadius.Value.Value);
                    if (tsp.FlangeEdgeRadius != null)
                        flangeEdgeRadius = ConvertLengthMeasure(tsp.FlangeEdgeRadius.Value.Value);
                    if (tsp.WebEdgeRadius != null)
                        webEdgeRadius = ConvertLengthMeasure(tsp.WebEdgeRadius.Value.Value);
                    // Slopes are passed as given in the file; only lengths are scaled by
                    // ConvertLengthMeasure.
                    if (tsp.WebSlope != null)
                        webSlope = tsp.WebSlope.Value.Value;
                    if (tsp.FlangeSlope != null)
                        flangeSlope = tsp.FlangeSlope.Value.Value;

                    Construct.MakeTShapeFace(
                        ConvertLengthMeasure(tsp.Depth.Value),
                        ConvertLengthMeasure(tsp.FlangeWidth.Value),
                        ConvertLengthMeasure(tsp.WebThickness.Value),
                        ConvertLengthMeasure(tsp.FlangeThickness.Value),
                        filletRadius, flangeEdgeRadius, webEdgeRadius, webSlope, flangeSlope
                        , ref f);
                }
                else if (ppd is IfcLShapeProfileDef)
                {
                    IfcLShapeProfileDef lsp = ppd as IfcLShapeProfileDef;
                    double fr = 0.0;
                    double er = 0.0;
                    double legSlope = 0.0;
                    if (lsp.FilletRadius != null)
                        fr = ConvertLengthMeasure(lsp.FilletRadius.Value.Value);
                    if (lsp.EdgeRadius != null)
                        er = ConvertLengthMeasure(lsp.EdgeRadius.Value.Value);
                    if (lsp.LegSlope != null)
                        legSlope = lsp.LegSlope.Value.Value;
                    Construct.MakeLShapeFace(
                        ConvertLengthMeasure(lsp.Depth.Value),
                        ConvertLengthMeasure(lsp.Width.Value.Value),
                        ConvertLengthMeasure(lsp.Thickness.Value),
                        fr, er, legSlope, ref f);
                }
                else if (ppd is IfcUShapeProfileDef)
                {
                    IfcUShapeProfileDef usp = ppd as IfcUShapeProfileDef;
                    double fr = 0.0;
                    double er = 0.0;
                    double flangeSlope = 0.0;
                    if (usp.FilletRadius != null)
                        fr = ConvertLengthMeasure(usp.FilletRadius.Value.Value);
                    if (usp.EdgeRadius != null)
                        er = ConvertLengthMeasure(usp.EdgeRadius.Value.Value);
                    if (usp.FlangeSlope != null)
                        flangeSlope = usp.FlangeSlope.Value.Value;

                    Construct.MakeUShapeFace(
                        ConvertLengthMeasure(usp.Depth.Value),
                        ConvertLengthMeasure(usp.FlangeWidth.Value),
                        ConvertLengthMeasure(usp.WebThickness.Value),
                        ConvertLengthMeasure(usp.FlangeThickness.Value),
                        fr, er, flangeSlope, ref f);
                }
                else
                {
                    //C channel profile?
                    throw new System.NotImplementedException(string.Format("Not yet implemented {0} in ConvertProfileDef", ppd.GetType()));
                }

                // The placement is applied after the face is built, so every parameterized shape
                // above shares this step.
                cs = ConvertAxis2Placement(pd.Position);

                Transform.LocalToGlobal(f, cs);
            }
            else if (pd is IfcArbitraryClosedProfileDef)
            {
                IfcArbitraryClosedProfileDef acpd = pd as IfcArbitraryClosedProfileDef;

                // The outer curve is forced counter-clockwise and inner curves clockwise by
                // ConvertCurveToLoop. The face lies on the XY plane through the origin.
                Loop outerLoop = this.ConvertCurveToLoop(acpd.OuterCurve, true);
                
                if (acpd is IfcArbitraryProfileDefWithVoids)
                {
                    IfcArbitraryProfileDefWithVoids acpdwv = acpd as IfcArbitraryProfileDefWithVoids;

                    List<Loop> loopList = new List<Loop>();
                    loopList.Add(outerLoop);

                    foreach (IfcCurve innerCurve in acpdwv.InnerCurves)
                    {
                        Loop innerLoop = this.ConvertCurveToLoop(innerCurve, false);
                        loopList.Add(innerLoop);
                    }

                    f = new Face(new Plane(Vector3.Zero, Vector3.ZAxis), loopList.ToArray());
                }
                else
                {
                    f = new Face(new Plane(Vector3.Zero, Vector3.ZAxis), outerLoop);
                }
            }
            else if (pd is IfcDerivedProfileDef)
            {
                IfcDerivedProfileDef dpd = pd as IfcDerivedProfileDef;
                // The parent profile is converted recursively, and then its face is transformed by
                // the operator matrix, including uniform scale.
                f = ConvertProfileDef(dpd.ParentProfile);
                Matrix4 m = ConvertCartesianTransformationOperator(dpd.Operator);
                f.Transform(m);
            }
            else if (pd is IfcCompositeProfileDef)
            {
                IfcCompositeProfileDef cpd = pd as IfcCompositeProfileDef;
                List<Loop> loopList = new List<Loop>();
                // The loops of every sub-profile are gathered into one face on the XY plane; the
                // sub-profile faces themselves are discarded.
                foreach (IfcProfileDef profileDef in cpd.Profiles)
                {
                    Face profile = ConvertProfileDef(profileDef);
                    loopList.AddRange(profile.LoopList);
                }
                f = new Face(new Plane(Vector3.Zero, Vector3.ZAxis), loopList.ToArray());
            }
            else
                throw new System.NotImplementedException(string.Format("Not yet implemented {0} in ConvertProfileDef", pd.GetType().Name));
            return f;
        }

        /// <summary>
        /// Writes a given IFCCurve to a Loop.
        /// </summary>
        /// <param name="curve">The curve to write</param>
        /// <param name="isOuter">True if the curve is the outer boundary of the profile.</param>
        /// <returns>The loop in the loop list</returns>
        private Loop ConvertCurveToLoop(IfcCurve curve, bool isOuter)
        {
            //Convert to polygon before converting to Loop
            Loop outerLoop = null;
            // Polylines become 2D loops with an enforced winding: an outer square given as (0,0),
            // (0,1), (1,1), (1,0) is clockwise and is reversed, while inner loops are reversed
            // when they are counter-clockwise. Composite curves keep their own direction, with
            // endpoints snapped by ConvertCompositeCurve. isOuter affects polylines only.
            if (curve is IfcPolyline)
            {
                IfcPolyline poly = curve as IfcPolyline;
                TALLENEX.Shared.Geometry.Vector2[] convertedPolyline = new TALLENEX.Shared.Geometry.Vector2[poly.Points.Length];
                for (int i = 0; i < poly.Points.Length; ++i)
                {
                    convertedPolyline[i] = ConvertCartesianPoint2(poly.Points[i]);
                }
                if (isOuter && Functions.IsClockwise(convertedPolyline))
                {
                    convertedPolyline = convertedPolyline.Reverse().ToArray();
                }
                else if (!isOuter && !Functions.IsClockwise(convertedPolyline))
                {
                    convertedPolyline = convertedPolyline.Reverse().ToArray();
                }
                Construct.MakePolygonLoop(convertedPolyline, ref outerLoop);
            }
            else if (curve is IfcCompositeCurve)
            {
                outerLoop = new Loop(this.ConvertCompositeCurve(curve as IfcCompositeCurve, true).ToArray());
            }
            else
                throw new NotImplementedException();

            return outerLoop;
        }

        /// <summary>
        /// Converts IfcExtrudedAreaSolid into BrepSolid
        /// </summary>
        /// <param name="eas">IfcExtrudedAreaSolid</param>
        /// <returns>Brep Solid</returns>
        private BrepSolid ConvertExtrudedAreaSolid(IfcExtrudedAreaSolid eas)
        {
            // The profile is swept in its local frame along depth times direction, and the result
            // is then placed by the solid's Position. For example, a depth of 3.0 in metres along
            // (0, 0, 1) gives a sweep vector of (0, 0, 3000).
            BrepSolid bs = null;
            Face f = ConvertProfileDef(eas.SweptArea);
            if (f != null)
            {
                CoordinateSystem cs = ConvertAxis2Placement(eas.Position);
                Vector3 dir = ConvertDirection(eas.ExtrudedDirection);
                Vector3 sweepVector = ConvertLengthMeasure(eas.Depth.Value) * dir;
                Sweep.SweepFace(f, sweepVector, out bs);
                bs.TransformLocalToGlobal(cs);
            }
            return bs;
        }

        private Matrix4 ConvertCartesianTransformationOperator(IfcCartesianTransformationOperator cto)
        {
            // Rotation is applied only when both Axis1 and Axis2 are given; otherwise the identity
            // is kept. The third axis is built from the first two.
            Matrix3 rot = Matrix3.Identity;
            if (cto.Axis1 != null && cto.Axis2 != null)
            {
                Vector3 axis1 = ConvertDirection(cto.Axis1);
                Vector3 axis2 = ConvertDirection(cto.Axis2);
                Vector3 axis3 = axis1 * axis2;
                rot = Matrix3.AxesRotation(axis1, axis2, axis3);
            }

            // The scale is a plain ratio and is not unit-converted, while the translation from
            // LocalOrigin is scaled to model lengths.
            double scale = 1.0;
            if (cto.Scale.HasValue)
                scale = cto.Scale.Value;

            Vector3 trans = ConvertCartesianPoint3(cto.LocalOrigin);
            return Matrix4.ComposeMatrix(rot, new Vector3(scale, scale, scale), trans);
        }

        private BrepSolid ConvertMappedItem(IfcMappedItem mappedItem)
        {
            // The source representation is converted recursively, moved out of its mapping origin
            // frame and then transformed by the target operator. A source without a mapped
            // representation returns null.
            BrepSolid bs = null;
            if (mappedItem.MappingSource.MappedRepresentation != null)
            {
                CoordinateSystem cs = this.ConvertAxis2Placement(mappedItem.MappingSource.MappingOrigin);
                Matrix4 cto = this.ConvertCartesianTransformationOperator(mappedItem.MappingTarget);
                bs = this.ConvertRepresentation(mappedItem.MappingSource.MappedRepresentation);
                bs.TransformGlobalToLocal(cs);
                bs.Transform(cto);
            }
            return bs;
        }

        private BrepSolid ConvertRevolvedAreaSolid(IfcRevolvedAreaSolid ras)
        {
            // The angle is scaled by the plane-angle factor, so π/2 in radians becomes 90 before
            // RevolveFace. The axis is read in the profile's frame, and the solid is placed by
            // Position afterwards.
            BrepSolid bs = null;
            Face f = this.ConvertProfileDef(ras.SweptArea);
            Vector3 axisOrigin = this.ConvertCartesianPoint3(ras.Axis.Location);
            Vector3 axisDir = this.ConvertDirection(ras.Axis.Axis);
            Sweep.RevolveFace(f, axisOrigin, axisDir, this.mPlaneAngleFactor * ras.Angle.Value, out bs);

            CoordinateSystem cs = this.ConvertAxis2Placement(ras.Position);
            bs.TransformLocalToGlobal(cs);
            return bs;
        }

        /// <summary>
        /// Convert a Boolean operand to Brep model
        /// Conversion not yet supported
        /// Boolean operand types: 
        /// 1) Half space solid - not supported since Brep Model - a quick pass and return null
        /// Since Brep Half Space Solid is not created - The need for bounding box vertices computation is avoided too - Actions to this regard 
        /// later worth noting
        /// </summary>
        /// <param name="bo">Boolean Operand to convert</param>
        /// <returns>Brep Model corresponding to boolean operand</returns>
        private BrepSolid ConvertBooleanOperand(IfcBooleanOperand bo)
        {
            // The colour is looked up before the operand is converted, so even a half-space
            // operand, which converts to null, can still set the element colour.
            if (bo is IfcRepresentationItem)
            {
                IfcRepresentationItem item = bo as IfcRepresentationItem;
                if (mRepItemColorMap.TryGetValue(item, out Color col))
                {
                    mCurrentColor = col;
                }
            }
            if (bo is IfcFacetedBrep)
            {
                return ConvertFacetedBrep(bo as IfcFacetedBrep);
            }
            else if (bo is IfcExtrudedAreaSolid)
            {
                return ConvertExtrudedAreaSolid(bo as IfcExtrudedAreaSolid);
            }
            else if (bo is IfcBooleanResult)
            {
                return ConvertBooleanResult(bo as IfcBooleanResult);
            }
            else if (bo is IfcSurfaceCurveSweptAreaSolid)
            {
                return ConvertSurfaceCurveSweptAreaSolid(bo as IfcSurfaceCurveSweptAreaSolid);
            }
            else if (bo is IfcPolygonalBoundedHalfSpace)
            {
                return null;
            }
            else if (bo is IfcHalfSpaceSolid)
            {
                return null;
            }
            else
                throw new System.NotImplementedException(string.Format("Not yet implemented {0} in ConvertBooleanOperand", bo.GetType().Name));
        }

        private BrepSolid ConvertBooleanResult(IfcBooleanResult br)
        {
            // Both operands are converted in order, so colour lookups and profile names from both
            // reach the per-element state.
            BrepSolid bs = ConvertBooleanOperand(br.FirstOperand);
            BrepSolid bsSecond = ConvertBooleanOperand(br.SecondOperand);

            return bs;
        }

        /// <summary>
        /// Converts any curve into coedge list
        /// </summary>
        private List<Coedge> ConvertCurveToCoedgeList(IfcCurve c)
        {
            // Composite curves are converted without joining their ends, because a directrix is an
            // open path. Polylines give one forward coedge per point pair with separate vertices:
            // four points give three coedges. Other curve types throw.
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
                IfcPolyline poly = c as IfcPolyline;
                for (int i = 0; i < poly.Points.Length - 1; ++i)
                {
                    Vertex v1 = new Vertex(ConvertCartesianPoint3(poly.Points[i]));
                    Vertex v2 = new Vertex(ConvertCartesianPoint3(poly.Points[i + 1]));
                    Edge edge = new Edge(v1, v2);
                    Coedge ce = new Coedge(null, edge, Coedge.Direction.Forward);
                    coedgeList.Add(ce);
                }
            }
            else
                throw new System.NotImplementedException(string.Format("Not yet implemented {0} in ConvertCurveToCoedgeList", c.GetType().Name));

            return coedgeList;
        }

        private TALLENEX.Shared.Geometry.Vector2[] ConvertPolyline(IfcPolyline p)
        {
            // Returns scaled 2D points in the polyline's order.
            TALLENEX.Shared.Geometry.Vector2[] polyline = new TALLENEX.Shared.Geometry.Vector2[p.Points.Length];
            for (int i = 0; i < p.Points.Length; ++i)
                polyline[i] = ConvertCartesianPoint2(p.Points[i]);
            return polyline;
        }

        /// <summary>
        /// Converts Ifc Swept Disk Solid into B-Rep model
        /// </summary>
        /// <param name="sds">Ifc Swept Disk Solid</param>
        /// <returns>B-Rep Model</returns>
        private BrepSolid ConvertSweptDiskSolid(IfcSweptDiskSolid sds)
        {
            // A circle of the scaled radius is swept along the directrix coedges; only Radius and
            // Directrix are read.
            BrepSolid bs = null;
            List<Coedge> directrixCoedgeList = ConvertCurveToCoedgeList(sds.Directrix);
            Face profile = null;
            Construct.MakeCircleFace(ConvertLengthMeasure(sds.Radius.Value), out profile);
            Sweep.SweepAlongPaths(profile, directrixCoedgeList, ref bs);
            return bs;
        }

        private CoordinateSystem ConvertPlaneToCoordinateSystem(IfcPlane p)
        {
            return ConvertAxis2Placement(p.Position);
        }

        private BrepSolid ConvertSurfaceCurveSweptAreaSolid(IfcSurfaceCurveSweptAreaSolid scsas)
        {
            // Only planar reference surfaces are handled. A polyline directrix is rebuilt in 2D
            // with z = 0, and consecutive edges share their common vertex: three points give two
            // edges that meet at one Vertex. A trimmed-curve directrix becomes a single forward
            // coedge.
            BrepSolid bs = null;
            Face f = ConvertProfileDef(scsas.SweptArea);
            List<Coedge> directrixCoedgeList = null;
            if (scsas.ReferenceSurface is IfcPlane)
            {
                CoordinateSystem cs = ConvertPlaneToCoordinateSystem(scsas.ReferenceSurface as IfcPlane);
                if (scsas.Directrix is IfcPolyline)
                {
                    //Convert polyline to Coedge List - ignore outer curve
                    TALLENEX.Shared.Geometry.Vector2[] polyline = ConvertPolyline(scsas.Directrix as IfcPolyline);
                    directrixCoedgeList = new List<Coedge>();
                    Vertex lastV = null;
                    for (int i = 0; i < polyline.Length; ++i)
                    {
                        Vertex v = new Vertex(new Vector3(polyline[i], 0.0));
                        if (lastV != null)
                        {
                            Edge e = new Edge(lastV, v);
                            directrixCoedgeList.Add(new Coedge(null, e, Coedge.Direction.Forward));
                        }
                        lastV = v;
                    }
                    Sweep.SweepAlongPaths(f, directrixCoedgeList, ref bs);
                }
                else if (scsas.Directrix is IfcTrimmedCurve)
                {
                    Edge e = ConvertTrimmedCurve(scsas.Directrix as IfcTrimmedCurve);
                    Coedge c = new Coedge(null, e, Coedge.Direction.Forward);
                    directrixCoedgeList = new List<Coedge>();
                    directrixCoedgeList.Add(c);
                    Sweep.SweepAlongPaths(f, directrixCoedgeList, ref bs);
                }
                else
                    throw new System.NotImplementedException(string.Format("Not yet implemented {0} in ConvertSurfaceCurveSweptAreaSolid", scsas.Directrix.GetType().Name));
            }
            else
                throw new System.NotImplementedException(string.Format("Not yet implemented {0} in ConvertSurfaceCurveSweptAreaSolid", scsas.ReferenceSurface.GetType().Name));

            return bs;
        }

        private BrepSolid ConvertRepresentationItem(IfcRepresentationItem ri)
        {
            // Each handled type appends its name and a dot to mRepresentationType, and nested
            // conversions append first. A mapped item whose source holds an extrusion therefore
            // yields "IfcExtrudedAreaSolid.IfcMappedItem.". Unhandled types throw.
            BrepSolid bs = null;
            if (ri is IfcFacetedBrep)
            {
                bs = ConvertFacetedBrep(ri as IfcFacetedBrep);
                mRepresentationType += "IfcFacetedBrep.";
            }
            else if (ri is IfcFaceBasedSurfaceModel)
            {
                bs = ConvertFaceBasedSurfaceModel(ri as IfcFaceBasedSurfaceModel);
                mRepresentationType += "IfcFaceBasedSurfaceModel.";
            }
            else if (ri is IfcShellBasedSurfaceModel)
            {
                bs = ConvertShellBasedSurfaceModel(ri as IfcShellBasedSurfaceModel);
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
                bs = ConvertBooleanResult(ri as IfcBooleanResult);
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
                throw new System.NotImplementedException(string.Format("Not yet implemented {0} in ConvertRepresentationItem", ri.GetType().Name));

            // The colour is checked after conversion, so an item's own colour overrides colours
            // found in its nested items, and the last coloured item of the element wins.
            if (mRepItemColorMap.TryGetValue(ri, out Color col))
            {
                mCurrentColor = col;
            }
            return bs;
        }

        private BrepSolid ConvertRepresentation(IfcRepresentation r)
        {
            // Items that convert to null are dropped. With several solids, the lumps of the rest
            // are moved into the first, so three items where one is null give the first solid plus
            // the lumps of the other. With none, the result is null.
            List<BrepSolid> bsl = new List<BrepSolid>();

            foreach (IfcRepresentationItem item in r.Items)
            {
                BrepSolid solid = this.ConvertRepresentationItem(item);
                if (solid != null)
                    bsl.Add(solid);
            }
            BrepSolid bs = null;
            if (bsl.Count == 1)
                bs = bsl[0];
            else if (bsl.Count > 1)
            {
                bs = bsl[0];
                for (int i = 1; i < bsl.Count; ++i)
                {
                    bs.MoveLumps(bsl[i]);
                }
            }

            return bs;
        }

        private IfcRepresentation ChooseRepresentation(IfcProductRepresentation pr)
        {
            IfcRepresentation representationToConvert = null;
            int maxScore = -1;
            // A representation's score is the value of its last item that matches one of the
            // listed types; unmatched items leave the score unchanged. For example, [brep, mapped
            // item] scores 5, and a sibling representation holding one extrusion scoring 12 is
            // chosen over it. Ties keep the earlier representation, and an empty list returns
            // null.
            for (int i = 0; i < pr.Representations.Length; ++i)
            {
                int score = 0;
                for (int j = 0; j < pr.Representations[i].Items.Length; ++j)
                {
                    IfcRepresentationItem ri = pr.Representations[i].Items[j];
                    if (ri is IfcExtrudedAreaSolid)
                    {
                        score = 12;
                    }
                    else if (ri is IfcFacetedBrep)
                    {
                        score = 10;
                    }
                    else if (ri is IfcShellBasedSurfaceModel)
                    {
                        score = 9;
                    }
                    else if (ri is IfcFaceBasedSurfaceModel)
                    {
                        score = 9;
                    }
                    else if (ri is IfcRevolvedAreaSolid)
                    {
                        score = 7;
                    }
                    else if (ri is IfcSweptDiskSolid)
                    {
                        score = 7;
                    }
                    else if (ri is IfcBooleanClippingResult)
                    {
                        score = 6;
                    }
                    else if (ri is IfcMappedItem)
                    {
                        score = 5;
                    }
                    else if (ri is IfcSurfaceCurveSweptAreaSolid)
                    {
                        score = 4;
                    }
                    else if (ri is IfcGeometricSet)
                    {
                        score = 3;
                    }
                    else if (ri is IfcPolyline)
                    {
                        score = 2;
                    }
                }
                if (score > maxScore)
                {
                    maxScore = score;
                    representationToConvert = pr.Representations[i];
                }

            }
            return representationToConvert;
        }

        private Entity ConvertElement(IfcElement element, bool elementIsAssembly)
        {
            // Non-mechanical fasteners are dropped when welds are excluded, and mechanical
            // fasteners when bolts are excluded; no other element type is ever dropped here.
            if ((element is IfcFastener && !(element is IfcMechanicalFastener) && mExcludeWelds) ||
                (element is IfcFastener && element is IfcMechanicalFastener && mExcludeBolts))
            {
                return null;
            }

            Entity ent = null;

            // An aggregating element without geometry becomes an assembly so the aggregation pass
            // can attach its children; it returns null and gets no entity. Its RepresentationType
            // is empty because the field was just reset.
            if ((element.Representation == null) & elementIsAssembly)
            {
                Assembly assem = new Assembly(mModel);
                assem.SetAttribute<int>("EntityNumber", element.Number);
                assem.SetAttribute<string>("RepresentationType", this.mRepresentationType);
                assem.SetAttribute<string>("ElementType", element.GetType().Name);
                assem.SetAttribute<string>("GlobalId", element.GlobalId.Value);
                assem.InstanceID = ToGuid(element.GlobalId.Value).ToString();

                if (element.ObjectType != null)
                    assem.SetAttribute<string>("ObjectType", element.ObjectType.Value.Value);
                if (element.Name != null)
                    assem.SetAttribute<string>("Name", element.Name.Value.Value);
                if (element.Description != null)
                    assem.SetAttribute<string>("Description", element.Description.Value.Value);
                if (element.Tag != null)
                    assem.SetAttribute<string>("Tag", element.Tag.Value.Value);

                mModel.AddAssembly(assem);
                mAssemblyMap.Add(element, assem);

                return null;
            }

            // An element without geometry that is not an aggregate cannot form an entity; the
            // exception becomes a message.
            if (element.Representation == null)
                throw new System.Exception("element has no product representation");

            //Transformation
            CoordinateSystem cs = ConvertObjectPlacement(element.ObjectPlacement);

            //Geometry
            BrepSolid bs = null;
            // Converting the geometry fills mRepresentationType, mProfileDefName and
            // mCurrentColor, so this must happen before the attributes below read them.
            IfcRepresentation representationToConvert = ChooseRepresentation(element.Representation);
            if (representationToConvert != null)
            {
                bs = ConvertRepresentation(representationToConvert);
            }

            if (bs == null)
                throw new System.Exception("failed to convert the product representation");

            //Create and Initialize Struwin Entity
            Body body = new Body(mModel, bs, true, 0);
            // The solid stays in the element's representation coordinates, and the placement goes
            // into the entity's transform matrix with unit scale.
            Matrix4 tMatrix = Matrix4.ComposeMatrix(cs.Axes, Vector3.One, cs.Origin);
            ent = new Entity(mModel, body, tMatrix);
            ent.SetAttribute<int>("EntityNumber", element.Number);
            ent.SetAttribute<string>("RepresentationType", this.mRepresentationType);
            ent.SetAttribute<string>("ElementType", element.GetType().Name);
            ent.SetAttribute<string>("GlobalId", element.GlobalId.Value);
            ent.SetInstanceID((ToGuid(element.GlobalId.Value).ToString()));
            ent.SetAttribute<string>("ProfileDefName", this.mProfileDefName);
            if (element.ObjectType != null)
                ent.SetAttribute<string>("ObjectType", element.ObjectType.Value.Value);
            if (element.Name != null)
                ent.SetAttribute<string>("Name", element.Name.Value.Value);
            if (element.Description != null)
                ent.SetAttribute<string>("Description", element.Description.Value.Value);
            if(element.Tag != null)
                ent.SetAttribute<string>("Tag", element.Tag.Value.Value);
            // A colour from a styled item takes precedence; otherwise the colour is chosen from
            // the IFC type name.
            if (this.mCurrentColor != null)
                ent.SetInitialColor((Color)this.mCurrentColor); //Override COLOR
            else
                ent.SetInitialColor(ColorByType(element.GetType().Name));
            ent.SetDisplayDefaults();

            return ent;
        }
    }
}
