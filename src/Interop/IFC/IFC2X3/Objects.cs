using StruMIS.BIMReview.Interop.IFC;

namespace StruMIS.BIMReview.Interop.IFC.IFC2X3
{
    /// <summary>
    /// The IFC2X3 entity IfcRoot.
    /// </summary>
    public class IfcRoot : StepEntity
    {
        [StepAttribute(0)] public IfcGloballyUniqueId GlobalId { get; set; }
        [StepAttribute(1)] public IfcOwnerHistory OwnerHistory { get; set; }
        [StepAttribute(2)] public IfcLabel? Name { get; set; }
        [StepAttribute(3)] public IfcText? Description { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcObjectDefinition.
    /// </summary>
    public class IfcObjectDefinition : IfcRoot
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcObject.
    /// </summary>
    public class IfcObject : IfcObjectDefinition
    {
        [StepAttribute(4)] public IfcLabel? ObjectType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcProduct.
    /// </summary>
    public class IfcProduct : IfcObject
    {
        [StepAttribute(5)] public IfcObjectPlacement ObjectPlacement { get; set; }
        [StepAttribute(6)] public IfcProductRepresentation Representation { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcElement.
    /// </summary>
    public class IfcElement : IfcProduct
    {
        [StepAttribute(7)] public IfcIdentifier? Tag { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcElementComponent.
    /// </summary>
    public class IfcElementComponent : IfcElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcFastener.
    /// </summary>
    public class IfcFastener : IfcElementComponent
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcMechanicalFastener.
    /// </summary>
    public class IfcMechanicalFastener : IfcFastener
    {
        [StepAttribute(8)] public IfcPositiveLengthMeasure? NominalDiameter { get; set; }
        [StepAttribute(9)] public IfcPositiveLengthMeasure? NominalLength { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcElementAssembly.
    /// </summary>
    public class IfcElementAssembly : IfcElement
    {
        [StepAttribute(8)] public IfcAssemblyPlaceEnum? AssemblyPlace { get; set; }
        [StepAttribute(9)] public IfcElementAssemblyTypeEnum PredefinedType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcFeatureElement.
    /// </summary>
    public class IfcFeatureElement : IfcElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcFeatureElementSubtraction.
    /// </summary>
    public class IfcFeatureElementSubtraction : IfcFeatureElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcOpeningElement.
    /// </summary>
    public class IfcOpeningElement : IfcFeatureElementSubtraction
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcSpatialStructureElement.
    /// </summary>
    public class IfcSpatialStructureElement : IfcProduct
    {
        [StepAttribute(7)] public IfcLabel? LongName { get; set; }
        [StepAttribute(8)] public IfcElementCompositionEnum CompositionType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcProject.
    /// </summary>
    public class IfcProject : IfcObject
    {
        [StepAttribute(5)] public IfcLabel? LongName { get; set; }
        [StepAttribute(6)] public IfcLabel? Phase { get; set; }
        [StepAttribute(7)] public IfcRepresentationContext[] RepresentationContexts { get; set; }
        [StepAttribute(8)] public IfcUnitAssignment UnitsInContext { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcTypeObject.
    /// </summary>
    public class IfcTypeObject : IfcObjectDefinition
    {
        [StepAttribute(4)] public IfcLabel? ApplicableOccurrence { get; set; }
        [StepAttribute(5)] public IfcPropertySetDefinition[] HasPropertySets { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelationship.
    /// </summary>
    public class IfcRelationship : IfcRoot
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelDecomposes.
    /// </summary>
    public class IfcRelDecomposes : IfcRelationship
    {
        [StepAttribute(4)] public IfcObjectDefinition RelatingObject { get; set; }
        [StepAttribute(5)] public IfcObjectDefinition[] RelatedObjects { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelAggregates.
    /// </summary>
    public class IfcRelAggregates : IfcRelDecomposes
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelDefines.
    /// </summary>
    public class IfcRelDefines : IfcRelationship
    {
        [StepAttribute(4)] public IfcObject[] RelatedObjects { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelDefinesByProperties.
    /// </summary>
    public class IfcRelDefinesByProperties : IfcRelDefines
    {
        [StepAttribute(5)] public IfcPropertySetDefinition RelatingPropertyDefinition { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelDefinesByType.
    /// </summary>
    public class IfcRelDefinesByType : IfcRelDefines
    {
        [StepAttribute(5)] public IfcTypeObject RelatingType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelAssociates.
    /// </summary>
    public class IfcRelAssociates : IfcRelationship
    {
        [StepAttribute(4)] public IfcRoot[] RelatedObjects { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelAssociatesMaterial.
    /// </summary>
    public class IfcRelAssociatesMaterial : IfcRelAssociates
    {
        [StepAttribute(5)] public IfcMaterialSelect RelatingMaterial { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelConnects.
    /// </summary>
    public class IfcRelConnects : IfcRelationship
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelVoidsElement.
    /// </summary>
    public class IfcRelVoidsElement : IfcRelConnects
    {
        [StepAttribute(4)] public IfcElement RelatingBuildingElement { get; set; }
        [StepAttribute(5)] public IfcFeatureElementSubtraction RelatedOpeningElement { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRelFillsElement.
    /// </summary>
    public class IfcRelFillsElement : IfcRelConnects
    {
        [StepAttribute(4)] public IfcOpeningElement RelatingOpeningElement { get; set; }
        [StepAttribute(5)] public IfcElement RelatedBuildingElement { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPropertyDefinition.
    /// </summary>
    public class IfcPropertyDefinition : IfcRoot
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPropertySetDefinition.
    /// </summary>
    public class IfcPropertySetDefinition : IfcPropertyDefinition
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPropertySet.
    /// </summary>
    public class IfcPropertySet : IfcPropertySetDefinition
    {
        [StepAttribute(4)] public IfcProperty[] HasProperties { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcElementQuantity.
    /// </summary>
    public class IfcElementQuantity : IfcPropertySetDefinition
    {
        [StepAttribute(4)] public IfcLabel? MethodOfMeasurement { get; set; }
        [StepAttribute(5)] public IfcPhysicalQuantity[] Quantities { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcBuildingElement.
    /// </summary>
    public class IfcBuildingElement : IfcElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcBeam.
    /// </summary>
    public class IfcBeam : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcColumn.
    /// </summary>
    public class IfcColumn : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcMember.
    /// </summary>
    public class IfcMember : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPlate.
    /// </summary>
    public class IfcPlate : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcWall.
    /// </summary>
    public class IfcWall : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcWallStandardCase.
    /// </summary>
    public class IfcWallStandardCase : IfcWall
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcCurtainWall.
    /// </summary>
    public class IfcCurtainWall : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcRampFlight.
    /// </summary>
    public class IfcRampFlight : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcSlab.
    /// </summary>
    public class IfcSlab : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcSlabTypeEnum? PredefinedType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCovering.
    /// </summary>
    public class IfcCovering : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcCoveringTypeEnum? PredefinedType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRailing.
    /// </summary>
    public class IfcRailing : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcRailingTypeEnum? PredefinedType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcBuildingElementProxy.
    /// </summary>
    public class IfcBuildingElementProxy : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcElementCompositionEnum? CompositionType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcFooting.
    /// </summary>
    public class IfcFooting : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcFootingTypeEnum PredefinedType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRamp.
    /// </summary>
    public class IfcRamp : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcRampTypeEnum ShapeType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRoof.
    /// </summary>
    public class IfcRoof : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcRoofTypeEnum ShapeType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcStair.
    /// </summary>
    public class IfcStair : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcStairTypeEnum ShapeType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcStairFlight.
    /// </summary>
    public class IfcStairFlight : IfcBuildingElement
    {
        [StepAttribute(8)] public int? NumberOfRiser { get; set; }
        [StepAttribute(9)] public int? NumberOfTreads { get; set; }
        [StepAttribute(10)] public IfcPositiveLengthMeasure? RiserHeight { get; set; }
        [StepAttribute(11)] public IfcPositiveLengthMeasure? TreadLength { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcDoor.
    /// </summary>
    public class IfcDoor : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcPositiveLengthMeasure? OverallHeight { get; set; }
        [StepAttribute(9)] public IfcPositiveLengthMeasure? OverallWidth { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcWindow.
    /// </summary>
    public class IfcWindow : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcPositiveLengthMeasure? OverallHeight { get; set; }
        [StepAttribute(9)] public IfcPositiveLengthMeasure? OverallWidth { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPile.
    /// </summary>
    public class IfcPile : IfcBuildingElement
    {
        [StepAttribute(8)] public IfcPileTypeEnum PredefinedType { get; set; }
        [StepAttribute(9)] public IfcPileConstructionEnum? ConstructionType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcBuildingElementComponent.
    /// </summary>
    public class IfcBuildingElementComponent : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcBuildingElementPart.
    /// </summary>
    public class IfcBuildingElementPart : IfcBuildingElementComponent
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcReinforcingElement.
    /// </summary>
    public class IfcReinforcingElement : IfcBuildingElementComponent
    {
        [StepAttribute(8)] public IfcLabel? SteelGrade { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcReinforcingBar.
    /// </summary>
    public class IfcReinforcingBar : IfcReinforcingElement
    {
        [StepAttribute(9)] public IfcPositiveLengthMeasure NominalDiameter { get; set; }
        [StepAttribute(10)] public IfcAreaMeasure CrossSectionArea { get; set; }
        [StepAttribute(11)] public IfcPositiveLengthMeasure? BarLength { get; set; }
        [StepAttribute(12)] public IfcReinforcingBarRoleEnum BarRole { get; set; }
        [StepAttribute(13)] public IfcReinforcingBarSurfaceEnum? BarSurface { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcDiscreteAccessory.
    /// </summary>
    public class IfcDiscreteAccessory : IfcElementComponent
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcFeatureElementAddition.
    /// </summary>
    public class IfcFeatureElementAddition : IfcFeatureElement
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcProjectionElement.
    /// </summary>
    public class IfcProjectionElement : IfcFeatureElementAddition
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcSite.
    /// </summary>
    public class IfcSite : IfcSpatialStructureElement
    {
        [StepAttribute(11)] public IfcLengthMeasure? RefElevation { get; set; }
        [StepAttribute(12)] public IfcLabel? LandTitleNumber { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcBuilding.
    /// </summary>
    public class IfcBuilding : IfcSpatialStructureElement
    {
        [StepAttribute(9)] public IfcLengthMeasure? ElevationOfRefHeight { get; set; }
        [StepAttribute(10)] public IfcLengthMeasure? ElevationOfTerrain { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcBuildingStorey.
    /// </summary>
    public class IfcBuildingStorey : IfcSpatialStructureElement
    {
        [StepAttribute(9)] public IfcLengthMeasure? Elevation { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcSpace.
    /// </summary>
    public class IfcSpace : IfcSpatialStructureElement
    {
        [StepAttribute(9)] public IfcInternalOrExternalEnum InteriorOrExteriorSpace { get; set; }
        [StepAttribute(10)] public IfcLengthMeasure? ElevationWithFlooring { get; set; }
    }
}
