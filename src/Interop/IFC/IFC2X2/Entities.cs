using StruMIS.BIMReview.Interop.IFC;

namespace StruMIS.BIMReview.Interop.IFC.IFC2X2
{
    /// <summary>
    /// The IFC2X2 entity IfcRoot.
    /// </summary>
    public class IfcRoot : StepEntity
    {
        [StepAttribute(0)]
        public IfcGloballyUniqueId GlobalId { get; set; }

        [StepAttribute(2)]
        public IfcLabel? Name { get; set; }

        [StepAttribute(3)]
        public IfcText? Description { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcObject.
    /// </summary>
    public class IfcObject : IfcRoot
    {
        [StepAttribute(4)]
        public IfcLabel? ObjectType { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcProduct.
    /// </summary>
    public class IfcProduct : IfcObject
    {
        [StepAttribute(5)]
        public IfcObjectPlacement ObjectPlacement { get; set; }

        [StepAttribute(6)]
        public IfcProductRepresentation Representation { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcElement.
    /// </summary>
    public class IfcElement : IfcProduct
    {
        [StepAttribute(7)]
        public IfcIdentifier? Tag { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcElementComponent.
    /// </summary>
    public class IfcElementComponent : IfcElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcFastener.
    /// </summary>
    public class IfcFastener : IfcElementComponent
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcMechanicalFastener.
    /// </summary>
    public class IfcMechanicalFastener : IfcFastener
    {
        [StepAttribute(8)]
        public IfcPositiveLengthMeasure? NominalDiameter { get; set; }

        [StepAttribute(9)]
        public IfcPositiveLengthMeasure? NominalLength { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcElementAssembly.
    /// </summary>
    public class IfcElementAssembly : IfcElement
    {
        [StepAttribute(8)]
        public IfcAssemblyPlaceEnum? AssemblyPlace { get; set; }

        [StepAttribute(9)]
        public IfcElementAssemblyTypeEnum PredefinedType { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcFeatureElement.
    /// </summary>
    public class IfcFeatureElement : IfcElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcFeatureElementSubtraction.
    /// </summary>
    public class IfcFeatureElementSubtraction : IfcFeatureElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcOpeningElement.
    /// </summary>
    public class IfcOpeningElement : IfcFeatureElementSubtraction
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcSpatialStructureElement.
    /// </summary>
    public class IfcSpatialStructureElement : IfcProduct
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcProject.
    /// </summary>
    public class IfcProject : IfcObject
    {
        [StepAttribute(8)]
        public IfcUnitAssignment UnitsInContext { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelationship.
    /// </summary>
    public class IfcRelationship : IfcRoot
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelDecomposes.
    /// </summary>
    public class IfcRelDecomposes : IfcRelationship
    {
        [StepAttribute(4)]
        public IfcObject RelatingObject { get; set; }

        [StepAttribute(5)]
        public IfcObject[] RelatedObjects { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelAggregates.
    /// </summary>
    public class IfcRelAggregates : IfcRelDecomposes
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelDefines.
    /// </summary>
    public class IfcRelDefines : IfcRelationship
    {
        [StepAttribute(4)]
        public IfcObject[] RelatedObjects { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelDefinesByProperties.
    /// </summary>
    public class IfcRelDefinesByProperties : IfcRelDefines
    {
        [StepAttribute(5)]
        public IfcPropertySetDefinition RelatingPropertyDefinition { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelDefinesByType.
    /// </summary>
    public class IfcRelDefinesByType : IfcRelDefines
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelAssociates.
    /// </summary>
    public class IfcRelAssociates : IfcRelationship
    {
        [StepAttribute(4)]
        public IfcRoot[] RelatedObjects { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelAssociatesMaterial.
    /// </summary>
    public class IfcRelAssociatesMaterial : IfcRelAssociates
    {
        [StepAttribute(5)]
        public IfcMaterialSelect RelatingMaterial { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelConnects.
    /// </summary>
    public class IfcRelConnects : IfcRelationship
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelVoidsElement.
    /// </summary>
    public class IfcRelVoidsElement : IfcRelConnects
    {
        [StepAttribute(4)]
        public IfcElement RelatingBuildingElement { get; set; }

        [StepAttribute(5)]
        public IfcFeatureElementSubtraction RelatedOpeningElement { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRelFillsElement.
    /// </summary>
    public class IfcRelFillsElement : IfcRelConnects
    {
        [StepAttribute(4)]
        public IfcOpeningElement RelatingOpeningElement { get; set; }

        [StepAttribute(5)]
        public IfcElement RelatedBuildingElement { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcPropertyDefinition.
    /// </summary>
    public class IfcPropertyDefinition : IfcRoot
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPropertySetDefinition.
    /// </summary>
    public class IfcPropertySetDefinition : IfcPropertyDefinition
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPropertySet.
    /// </summary>
    public class IfcPropertySet : IfcPropertySetDefinition
    {
        [StepAttribute(4)]
        public IfcProperty[] HasProperties { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcElementQuantity.
    /// </summary>
    public class IfcElementQuantity : IfcPropertySetDefinition
    {
        [StepAttribute(5)]
        public IfcPhysicalQuantity[] Quantities { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcProperty.
    /// </summary>
    public class IfcProperty : StepEntity
    {
        [StepAttribute(0)]
        public IfcIdentifier Name { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcSimpleProperty.
    /// </summary>
    public class IfcSimpleProperty : IfcProperty
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPropertySingleValue.
    /// </summary>
    public class IfcPropertySingleValue : IfcSimpleProperty
    {
        [StepAttribute(2)]
        public IfcValue NominalValue { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcPropertyEnumeratedValue.
    /// </summary>
    public class IfcPropertyEnumeratedValue : IfcSimpleProperty
    {
        [StepAttribute(2)]
        public IfcValue[] EnumerationValues { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcPropertyReferenceValue.
    /// </summary>
    public class IfcPropertyReferenceValue : IfcSimpleProperty
    {
        [StepAttribute(3)]
        public IfcObjectReferenceSelect PropertyReference { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcComplexProperty.
    /// </summary>
    public class IfcComplexProperty : IfcProperty
    {
        [StepAttribute(3)]
        public IfcProperty[] HasProperties { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcPhysicalQuantity.
    /// </summary>
    public class IfcPhysicalQuantity : StepEntity
    {
        [StepAttribute(0)]
        public IfcLabel Name { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcPhysicalSimpleQuantity.
    /// </summary>
    public class IfcPhysicalSimpleQuantity : IfcPhysicalQuantity
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcQuantityLength.
    /// </summary>
    public class IfcQuantityLength : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)]
        public IfcLengthMeasure LengthValue { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcQuantityArea.
    /// </summary>
    public class IfcQuantityArea : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)]
        public IfcAreaMeasure AreaValue { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcQuantityVolume.
    /// </summary>
    public class IfcQuantityVolume : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)]
        public IfcVolumeMeasure VolumeValue { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcQuantityCount.
    /// </summary>
    public class IfcQuantityCount : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)]
        public IfcCountMeasure CountValue { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcQuantityWeight.
    /// </summary>
    public class IfcQuantityWeight : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)]
        public IfcMassMeasure WeightValue { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcQuantityTime.
    /// </summary>
    public class IfcQuantityTime : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)]
        public IfcTimeMeasure TimeValue { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcPhysicalComplexQuantity.
    /// </summary>
    public class IfcPhysicalComplexQuantity : IfcPhysicalQuantity
    {
        [StepAttribute(2)]
        public IfcPhysicalQuantity[] HasQuantities { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcMaterial.
    /// </summary>
    public class IfcMaterial : StepEntity, IfcMaterialSelect, IfcObjectReferenceSelect
    {
        [StepAttribute(0)]
        public IfcLabel Name { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcMaterialList.
    /// </summary>
    public class IfcMaterialList : StepEntity, IfcMaterialSelect, IfcObjectReferenceSelect
    {
        [StepAttribute(0)]
        public IfcMaterial[] Materials { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcMaterialLayer.
    /// </summary>
    public class IfcMaterialLayer : StepEntity, IfcMaterialSelect, IfcObjectReferenceSelect
    {
        [StepAttribute(0)]
        public IfcMaterial Material { get; set; }

        [StepAttribute(1)]
        public IfcPositiveLengthMeasure LayerThickness { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcMaterialLayerSet.
    /// </summary>
    public class IfcMaterialLayerSet : StepEntity, IfcMaterialSelect
    {
        [StepAttribute(0)]
        public IfcMaterialLayer[] MaterialLayers { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcMaterialLayerSetUsage.
    /// </summary>
    public class IfcMaterialLayerSetUsage : StepEntity, IfcMaterialSelect
    {
        [StepAttribute(0)]
        public IfcMaterialLayerSet ForLayerSet { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcUnitAssignment.
    /// </summary>
    public class IfcUnitAssignment : StepEntity
    {
        [StepAttribute(0)]
        public IfcUnit[] Units { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcNamedUnit.
    /// </summary>
    public class IfcNamedUnit : StepEntity, IfcUnit
    {
        [StepAttribute(0)]
        public IfcDimensionalExponents Dimensions { get; set; }

        [StepAttribute(1)]
        public IfcUnitEnum UnitType { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcSIUnit.
    /// </summary>
    public class IfcSIUnit : IfcNamedUnit
    {
        [StepAttribute(2)]
        public IfcSIPrefix? Prefix { get; set; }

        [StepAttribute(3)]
        public IfcSIUnitName Name { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcConversionBasedUnit.
    /// </summary>
    public class IfcConversionBasedUnit : IfcNamedUnit
    {
        [StepAttribute(3)]
        public IfcMeasureWithUnit ConversionFactor { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcDerivedUnit.
    /// </summary>
    public class IfcDerivedUnit : StepEntity, IfcUnit
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcMeasureWithUnit.
    /// </summary>
    public class IfcMeasureWithUnit : StepEntity
    {
        [StepAttribute(0)]
        public IfcValue ValueComponent { get; set; }

        [StepAttribute(1)]
        public IfcUnit UnitComponent { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcDimensionalExponents.
    /// </summary>
    public class IfcDimensionalExponents : StepEntity
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcStyledItem.
    /// </summary>
    public class IfcStyledItem : IfcRepresentationItem
    {
        [StepAttribute(0)]
        public IfcRepresentationItem Item { get; set; }

        [StepAttribute(1)]
        public IfcPresentationStyleAssignment[] Styles { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcPresentationStyleAssignment.
    /// </summary>
    public class IfcPresentationStyleAssignment : StepEntity
    {
        [StepAttribute(0)]
        public IfcPresentationStyleSelect[] Styles { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcPresentationStyle.
    /// </summary>
    public class IfcPresentationStyle : StepEntity
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcSurfaceStyle.
    /// </summary>
    public class IfcSurfaceStyle : IfcPresentationStyle, IfcPresentationStyleSelect
    {
        [StepAttribute(2)]
        public IfcSurfaceStyleElementSelect[] Styles { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcSurfaceStyleShading.
    /// </summary>
    public class IfcSurfaceStyleShading : StepEntity, IfcSurfaceStyleElementSelect
    {
        [StepAttribute(0)]
        public IfcColourRgb SurfaceColour { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcColourSpecification.
    /// </summary>
    public class IfcColourSpecification : StepEntity
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcColourRgb.
    /// </summary>
    public class IfcColourRgb : IfcColourSpecification
    {
        [StepAttribute(1)]
        public IfcNormalisedRatioMeasure Red { get; set; }

        [StepAttribute(2)]
        public IfcNormalisedRatioMeasure Green { get; set; }

        [StepAttribute(3)]
        public IfcNormalisedRatioMeasure Blue { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRepresentationItem.
    /// </summary>
    public class IfcRepresentationItem : StepEntity
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcGeometricRepresentationItem.
    /// </summary>
    public class IfcGeometricRepresentationItem : IfcRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPoint.
    /// </summary>
    public class IfcPoint : IfcGeometricRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcCartesianPoint.
    /// </summary>
    public class IfcCartesianPoint : IfcPoint, IfcTrimmingSelect
    {
        [StepAttribute(0)]
        public IfcLengthMeasure[] Coordinates { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcDirection.
    /// </summary>
    public class IfcDirection : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)]
        public double[] DirectionRatios { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcVector.
    /// </summary>
    public class IfcVector : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)]
        public IfcDirection Orientation { get; set; }

        [StepAttribute(1)]
        public IfcLengthMeasure Magnitude { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcPlacement.
    /// </summary>
    public class IfcPlacement : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)]
        public IfcCartesianPoint Location { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcAxis1Placement.
    /// </summary>
    public class IfcAxis1Placement : IfcPlacement
    {
        [StepAttribute(1)]
        public IfcDirection Axis { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcAxis2Placement2D.
    /// </summary>
    public class IfcAxis2Placement2D : IfcPlacement, IfcAxis2Placement
    {
        [StepAttribute(1)]
        public IfcDirection RefDirection { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcAxis2Placement3D.
    /// </summary>
    public class IfcAxis2Placement3D : IfcPlacement, IfcAxis2Placement
    {
        [StepAttribute(1)]
        public IfcDirection Axis { get; set; }

        [StepAttribute(2)]
        public IfcDirection RefDirection { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcObjectPlacement.
    /// </summary>
    public class IfcObjectPlacement : StepEntity
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcLocalPlacement.
    /// </summary>
    public class IfcLocalPlacement : IfcObjectPlacement
    {
        [StepAttribute(0)]
        public IfcObjectPlacement PlacementRelTo { get; set; }

        [StepAttribute(1)]
        public IfcAxis2Placement RelativePlacement { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcProductRepresentation.
    /// </summary>
    public class IfcProductRepresentation : StepEntity
    {
        [StepAttribute(2)]
        public IfcRepresentation[] Representations { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcProductDefinitionShape.
    /// </summary>
    public class IfcProductDefinitionShape : IfcProductRepresentation
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRepresentation.
    /// </summary>
    public class IfcRepresentation : StepEntity
    {
        [StepAttribute(3)]
        public IfcRepresentationItem[] Items { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcShapeRepresentation.
    /// </summary>
    public class IfcShapeRepresentation : IfcRepresentation
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRepresentationMap.
    /// </summary>
    public class IfcRepresentationMap : StepEntity
    {
        [StepAttribute(0)]
        public IfcAxis2Placement MappingOrigin { get; set; }

        [StepAttribute(1)]
        public IfcRepresentation MappedRepresentation { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcMappedItem.
    /// </summary>
    public class IfcMappedItem : IfcRepresentationItem
    {
        [StepAttribute(0)]
        public IfcRepresentationMap MappingSource { get; set; }

        [StepAttribute(1)]
        public IfcCartesianTransformationOperator MappingTarget { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcCartesianTransformationOperator.
    /// </summary>
    public class IfcCartesianTransformationOperator : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)]
        public IfcDirection Axis1 { get; set; }

        [StepAttribute(1)]
        public IfcDirection Axis2 { get; set; }

        [StepAttribute(2)]
        public IfcCartesianPoint LocalOrigin { get; set; }

        [StepAttribute(3)]
        public double? Scale { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcCartesianTransformationOperator2D.
    /// </summary>
    public class IfcCartesianTransformationOperator2D : IfcCartesianTransformationOperator
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcCartesianTransformationOperator3D.
    /// </summary>
    public class IfcCartesianTransformationOperator3D : IfcCartesianTransformationOperator
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcTopologicalRepresentationItem.
    /// </summary>
    public class IfcTopologicalRepresentationItem : IfcRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcFace.
    /// </summary>
    public class IfcFace : IfcTopologicalRepresentationItem
    {
        [StepAttribute(0)]
        public IfcFaceBound[] Bounds { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcFaceBound.
    /// </summary>
    public class IfcFaceBound : IfcTopologicalRepresentationItem
    {
        [StepAttribute(0)]
        public IfcLoop Bound { get; set; }

        [StepAttribute(1)]
        public bool Orientation { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcFaceOuterBound.
    /// </summary>
    public class IfcFaceOuterBound : IfcFaceBound
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcLoop.
    /// </summary>
    public class IfcLoop : IfcTopologicalRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPolyLoop.
    /// </summary>
    public class IfcPolyLoop : IfcLoop
    {
        [StepAttribute(0)]
        public IfcCartesianPoint[] Polygon { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcConnectedFaceSet.
    /// </summary>
    public class IfcConnectedFaceSet : IfcTopologicalRepresentationItem
    {
        [StepAttribute(0)]
        public IfcFace[] CfsFaces { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcClosedShell.
    /// </summary>
    public class IfcClosedShell : IfcConnectedFaceSet, IfcShell
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcOpenShell.
    /// </summary>
    public class IfcOpenShell : IfcConnectedFaceSet, IfcShell
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcSolidModel.
    /// </summary>
    public class IfcSolidModel : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcManifoldSolidBrep.
    /// </summary>
    public class IfcManifoldSolidBrep : IfcSolidModel
    {
        [StepAttribute(0)]
        public IfcClosedShell Outer { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcFacetedBrep.
    /// </summary>
    public class IfcFacetedBrep : IfcManifoldSolidBrep
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcFaceBasedSurfaceModel.
    /// </summary>
    public class IfcFaceBasedSurfaceModel : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)]
        public IfcConnectedFaceSet[] FbsmFaces { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcShellBasedSurfaceModel.
    /// </summary>
    public class IfcShellBasedSurfaceModel : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)]
        public IfcShell[] SbsmBoundary { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcGeometricSet.
    /// </summary>
    public class IfcGeometricSet : IfcGeometricRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcCurve.
    /// </summary>
    public class IfcCurve : IfcGeometricRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcBoundedCurve.
    /// </summary>
    public class IfcBoundedCurve : IfcCurve
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPolyline.
    /// </summary>
    public class IfcPolyline : IfcBoundedCurve
    {
        [StepAttribute(0)]
        public IfcCartesianPoint[] Points { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcCompositeCurve.
    /// </summary>
    public class IfcCompositeCurve : IfcBoundedCurve
    {
        [StepAttribute(0)]
        public IfcCompositeCurveSegment[] Segments { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcCompositeCurveSegment.
    /// </summary>
    public class IfcCompositeCurveSegment : IfcGeometricRepresentationItem
    {
        [StepAttribute(1)]
        public bool SameSense { get; set; }

        [StepAttribute(2)]
        public IfcCurve ParentCurve { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcTrimmedCurve.
    /// </summary>
    public class IfcTrimmedCurve : IfcBoundedCurve
    {
        [StepAttribute(0)]
        public IfcCurve BasisCurve { get; set; }

        [StepAttribute(1)]
        public IfcTrimmingSelect[] Trim1 { get; set; }

        [StepAttribute(2)]
        public IfcTrimmingSelect[] Trim2 { get; set; }

        [StepAttribute(3)]
        public bool SenseAgreement { get; set; }

        [StepAttribute(4)]
        public IfcTrimmingPreference MasterRepresentation { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcConic.
    /// </summary>
    public class IfcConic : IfcCurve
    {
        [StepAttribute(0)]
        public IfcAxis2Placement Position { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcCircle.
    /// </summary>
    public class IfcCircle : IfcConic
    {
        [StepAttribute(1)]
        public IfcPositiveLengthMeasure Radius { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcEllipse.
    /// </summary>
    public class IfcEllipse : IfcConic
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcLine.
    /// </summary>
    public class IfcLine : IfcCurve
    {
        [StepAttribute(0)]
        public IfcCartesianPoint Pnt { get; set; }

        [StepAttribute(1)]
        public IfcVector Dir { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcSurface.
    /// </summary>
    public class IfcSurface : IfcGeometricRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcElementarySurface.
    /// </summary>
    public class IfcElementarySurface : IfcSurface
    {
        [StepAttribute(0)]
        public IfcAxis2Placement3D Position { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcPlane.
    /// </summary>
    public class IfcPlane : IfcElementarySurface
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcProfileDef.
    /// </summary>
    public class IfcProfileDef : StepEntity
    {
        [StepAttribute(1)]
        public IfcLabel? ProfileName { get; set; }

        /// <summary>
        /// The profile's placement; a STEP attribute only of IfcParameterizedProfileDef.
        /// </summary>
        public virtual IfcAxis2Placement2D Position { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcParameterizedProfileDef.
    /// </summary>
    public class IfcParameterizedProfileDef : IfcProfileDef
    {
        [StepAttribute(2)]
        public override IfcAxis2Placement2D Position { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRectangleProfileDef.
    /// </summary>
    public class IfcRectangleProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)]
        public IfcPositiveLengthMeasure XDim { get; set; }

        [StepAttribute(4)]
        public IfcPositiveLengthMeasure YDim { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRectangleHollowProfileDef.
    /// </summary>
    public class IfcRectangleHollowProfileDef : IfcRectangleProfileDef
    {
        [StepAttribute(5)]
        public IfcPositiveLengthMeasure WallThickness { get; set; }

        [StepAttribute(6)]
        public IfcPositiveLengthMeasure? InnerFilletRadius { get; set; }

        [StepAttribute(7)]
        public IfcPositiveLengthMeasure? OuterFilletRadius { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcCircleProfileDef.
    /// </summary>
    public class IfcCircleProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)]
        public IfcPositiveLengthMeasure Radius { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcCircleHollowProfileDef.
    /// </summary>
    public class IfcCircleHollowProfileDef : IfcCircleProfileDef
    {
        [StepAttribute(4)]
        public IfcPositiveLengthMeasure WallThickness { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcIShapeProfileDef.
    /// </summary>
    public class IfcIShapeProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)]
        public IfcPositiveLengthMeasure OverallWidth { get; set; }

        [StepAttribute(4)]
        public IfcPositiveLengthMeasure OverallDepth { get; set; }

        [StepAttribute(5)]
        public IfcPositiveLengthMeasure WebThickness { get; set; }

        [StepAttribute(6)]
        public IfcPositiveLengthMeasure FlangeThickness { get; set; }

        [StepAttribute(7)]
        public IfcPositiveLengthMeasure? FilletRadius { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcLShapeProfileDef.
    /// </summary>
    public class IfcLShapeProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)]
        public IfcPositiveLengthMeasure Depth { get; set; }

        [StepAttribute(4)]
        public IfcPositiveLengthMeasure? Width { get; set; }

        [StepAttribute(5)]
        public IfcPositiveLengthMeasure Thickness { get; set; }

        [StepAttribute(6)]
        public IfcPositiveLengthMeasure? FilletRadius { get; set; }

        [StepAttribute(7)]
        public IfcPositiveLengthMeasure? EdgeRadius { get; set; }

        [StepAttribute(8)]
        public IfcPlaneAngleMeasure? LegSlope { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcTShapeProfileDef.
    /// </summary>
    public class IfcTShapeProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)]
        public IfcPositiveLengthMeasure Depth { get; set; }

        [StepAttribute(4)]
        public IfcPositiveLengthMeasure FlangeWidth { get; set; }

        [StepAttribute(5)]
        public IfcPositiveLengthMeasure WebThickness { get; set; }

        [StepAttribute(6)]
        public IfcPositiveLengthMeasure FlangeThickness { get; set; }

        [StepAttribute(7)]
        public IfcPositiveLengthMeasure? FilletRadius { get; set; }

        [StepAttribute(8)]
        public IfcPositiveLengthMeasure? FlangeEdgeRadius { get; set; }

        [StepAttribute(9)]
        public IfcPositiveLengthMeasure? WebEdgeRadius { get; set; }

        [StepAttribute(10)]
        public IfcPlaneAngleMeasure? WebSlope { get; set; }

        [StepAttribute(11)]
        public IfcPlaneAngleMeasure? FlangeSlope { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcUShapeProfileDef.
    /// </summary>
    public class IfcUShapeProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)]
        public IfcPositiveLengthMeasure Depth { get; set; }

        [StepAttribute(4)]
        public IfcPositiveLengthMeasure FlangeWidth { get; set; }

        [StepAttribute(5)]
        public IfcPositiveLengthMeasure WebThickness { get; set; }

        [StepAttribute(6)]
        public IfcPositiveLengthMeasure FlangeThickness { get; set; }

        [StepAttribute(7)]
        public IfcPositiveLengthMeasure? FilletRadius { get; set; }

        [StepAttribute(8)]
        public IfcPositiveLengthMeasure? EdgeRadius { get; set; }

        [StepAttribute(9)]
        public IfcPlaneAngleMeasure? FlangeSlope { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcCShapeProfileDef.
    /// </summary>
    public class IfcCShapeProfileDef : IfcParameterizedProfileDef
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcEllipseProfileDef.
    /// </summary>
    public class IfcEllipseProfileDef : IfcParameterizedProfileDef
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcArbitraryClosedProfileDef.
    /// </summary>
    public class IfcArbitraryClosedProfileDef : IfcProfileDef
    {
        [StepAttribute(2)]
        public IfcCurve OuterCurve { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcArbitraryProfileDefWithVoids.
    /// </summary>
    public class IfcArbitraryProfileDefWithVoids : IfcArbitraryClosedProfileDef
    {
        [StepAttribute(3)]
        public IfcCurve[] InnerCurves { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcArbitraryOpenProfileDef.
    /// </summary>
    public class IfcArbitraryOpenProfileDef : IfcProfileDef
    {
        [StepAttribute(2)]
        public IfcBoundedCurve Curve { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcCenterLineProfileDef.
    /// </summary>
    public class IfcCenterLineProfileDef : IfcArbitraryOpenProfileDef
    {
        [StepAttribute(3)]
        public IfcPositiveLengthMeasure Thickness { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcDerivedProfileDef.
    /// </summary>
    public class IfcDerivedProfileDef : IfcProfileDef
    {
        [StepAttribute(2)]
        public IfcProfileDef ParentProfile { get; set; }

        [StepAttribute(3)]
        public IfcCartesianTransformationOperator2D Operator { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcCompositeProfileDef.
    /// </summary>
    public class IfcCompositeProfileDef : IfcProfileDef
    {
        [StepAttribute(2)]
        public IfcProfileDef[] Profiles { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcSweptAreaSolid.
    /// </summary>
    public class IfcSweptAreaSolid : IfcSolidModel
    {
        [StepAttribute(0)]
        public IfcProfileDef SweptArea { get; set; }

        [StepAttribute(1)]
        public IfcAxis2Placement3D Position { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcExtrudedAreaSolid.
    /// </summary>
    public class IfcExtrudedAreaSolid : IfcSweptAreaSolid
    {
        [StepAttribute(2)]
        public IfcDirection ExtrudedDirection { get; set; }

        [StepAttribute(3)]
        public IfcPositiveLengthMeasure Depth { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcRevolvedAreaSolid.
    /// </summary>
    public class IfcRevolvedAreaSolid : IfcSweptAreaSolid
    {
        [StepAttribute(2)]
        public IfcAxis1Placement Axis { get; set; }

        [StepAttribute(3)]
        public IfcPlaneAngleMeasure Angle { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcSurfaceCurveSweptAreaSolid.
    /// </summary>
    public class IfcSurfaceCurveSweptAreaSolid : IfcSweptAreaSolid
    {
        [StepAttribute(2)]
        public IfcCurve Directrix { get; set; }

        [StepAttribute(5)]
        public IfcSurface ReferenceSurface { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcSweptDiskSolid.
    /// </summary>
    public class IfcSweptDiskSolid : IfcSolidModel
    {
        [StepAttribute(0)]
        public IfcCurve Directrix { get; set; }

        [StepAttribute(1)]
        public IfcPositiveLengthMeasure Radius { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcBooleanResult.
    /// </summary>
    public class IfcBooleanResult : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        [StepAttribute(1)]
        public IfcBooleanOperand FirstOperand { get; set; }

        [StepAttribute(2)]
        public IfcBooleanOperand SecondOperand { get; set; }
    }

    /// <summary>
    /// The IFC2X2 entity IfcBooleanClippingResult.
    /// </summary>
    public class IfcBooleanClippingResult : IfcBooleanResult
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcHalfSpaceSolid.
    /// </summary>
    public class IfcHalfSpaceSolid : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPolygonalBoundedHalfSpace.
    /// </summary>
    public class IfcPolygonalBoundedHalfSpace : IfcHalfSpaceSolid
    {
    }
}
