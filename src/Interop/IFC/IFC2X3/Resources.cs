using StruMIS.BIMReview.Interop.IFC;

namespace StruMIS.BIMReview.Interop.IFC.IFC2X3
{
    /// <summary>
    /// The IFC2X3 entity IfcProperty.
    /// </summary>
    public class IfcProperty : StepEntity
    {
        [StepAttribute(0)] public IfcIdentifier Name { get; set; }
        [StepAttribute(1)] public IfcText? Description { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcSimpleProperty.
    /// </summary>
    public class IfcSimpleProperty : IfcProperty
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPropertySingleValue.
    /// </summary>
    public class IfcPropertySingleValue : IfcSimpleProperty
    {
        [StepAttribute(2)] public IfcValue NominalValue { get; set; }
        [StepAttribute(3)] public IfcUnit Unit { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPropertyEnumeratedValue.
    /// </summary>
    public class IfcPropertyEnumeratedValue : IfcSimpleProperty
    {
        [StepAttribute(2)] public IfcValue[] EnumerationValues { get; set; }
        [StepAttribute(3)] public IfcPropertyEnumeration EnumerationReference { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPropertyReferenceValue.
    /// </summary>
    public class IfcPropertyReferenceValue : IfcSimpleProperty
    {
        [StepAttribute(2)] public IfcLabel? UsageName { get; set; }
        [StepAttribute(3)] public IfcObjectReferenceSelect PropertyReference { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcComplexProperty.
    /// </summary>
    public class IfcComplexProperty : IfcProperty
    {
        [StepAttribute(2)] public IfcIdentifier UsageName { get; set; }
        [StepAttribute(3)] public IfcProperty[] HasProperties { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPhysicalQuantity.
    /// </summary>
    public class IfcPhysicalQuantity : StepEntity
    {
        [StepAttribute(0)] public IfcLabel Name { get; set; }
        [StepAttribute(1)] public IfcText? Description { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPhysicalSimpleQuantity.
    /// </summary>
    public class IfcPhysicalSimpleQuantity : IfcPhysicalQuantity
    {
        [StepAttribute(2)] public IfcNamedUnit Unit { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcQuantityLength.
    /// </summary>
    public class IfcQuantityLength : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)] public IfcLengthMeasure LengthValue { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcQuantityArea.
    /// </summary>
    public class IfcQuantityArea : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)] public IfcAreaMeasure AreaValue { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcQuantityVolume.
    /// </summary>
    public class IfcQuantityVolume : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)] public IfcVolumeMeasure VolumeValue { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcQuantityCount.
    /// </summary>
    public class IfcQuantityCount : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)] public IfcCountMeasure CountValue { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcQuantityWeight.
    /// </summary>
    public class IfcQuantityWeight : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)] public IfcMassMeasure WeightValue { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcQuantityTime.
    /// </summary>
    public class IfcQuantityTime : IfcPhysicalSimpleQuantity
    {
        [StepAttribute(3)] public IfcTimeMeasure TimeValue { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPhysicalComplexQuantity.
    /// </summary>
    public class IfcPhysicalComplexQuantity : IfcPhysicalQuantity
    {
        [StepAttribute(2)] public IfcPhysicalQuantity[] HasQuantities { get; set; }
        [StepAttribute(3)] public IfcLabel Discrimination { get; set; }
        [StepAttribute(4)] public IfcLabel? Quality { get; set; }
        [StepAttribute(5)] public IfcLabel? Usage { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcMaterial.
    /// </summary>
    public class IfcMaterial : StepEntity, IfcMaterialSelect, IfcObjectReferenceSelect
    {
        [StepAttribute(0)] public IfcLabel Name { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcMaterialList.
    /// </summary>
    public class IfcMaterialList : StepEntity, IfcMaterialSelect, IfcObjectReferenceSelect
    {
        [StepAttribute(0)] public IfcMaterial[] Materials { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcMaterialLayer.
    /// </summary>
    public class IfcMaterialLayer : StepEntity, IfcMaterialSelect, IfcObjectReferenceSelect
    {
        [StepAttribute(0)] public IfcMaterial Material { get; set; }
        [StepAttribute(1)] public IfcPositiveLengthMeasure LayerThickness { get; set; }
        [StepAttribute(2)] public IfcLogical? IsVentilated { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcMaterialLayerSet.
    /// </summary>
    public class IfcMaterialLayerSet : StepEntity, IfcMaterialSelect
    {
        [StepAttribute(0)] public IfcMaterialLayer[] MaterialLayers { get; set; }
        [StepAttribute(1)] public IfcLabel? LayerSetName { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcMaterialLayerSetUsage.
    /// </summary>
    public class IfcMaterialLayerSetUsage : StepEntity, IfcMaterialSelect
    {
        [StepAttribute(0)] public IfcMaterialLayerSet ForLayerSet { get; set; }
        [StepAttribute(1)] public IfcLayerSetDirectionEnum LayerSetDirection { get; set; }
        [StepAttribute(2)] public IfcDirectionSenseEnum DirectionSense { get; set; }
        [StepAttribute(3)] public IfcLengthMeasure OffsetFromReferenceLine { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcUnitAssignment.
    /// </summary>
    public class IfcUnitAssignment : StepEntity
    {
        [StepAttribute(0)] public IfcUnit[] Units { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcNamedUnit.
    /// </summary>
    public class IfcNamedUnit : StepEntity, IfcUnit
    {
        [StepAttribute(0)] public IfcDimensionalExponents Dimensions { get; set; }
        [StepAttribute(1)] public IfcUnitEnum UnitType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcSIUnit.
    /// </summary>
    public class IfcSIUnit : IfcNamedUnit
    {
        [StepAttribute(2)] public IfcSIPrefix? Prefix { get; set; }
        [StepAttribute(3)] public IfcSIUnitName Name { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcConversionBasedUnit.
    /// </summary>
    public class IfcConversionBasedUnit : IfcNamedUnit
    {
        [StepAttribute(2)] public IfcLabel Name { get; set; }
        [StepAttribute(3)] public IfcMeasureWithUnit ConversionFactor { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcDerivedUnit.
    /// </summary>
    public class IfcDerivedUnit : StepEntity, IfcUnit
    {
        [StepAttribute(0)] public IfcDerivedUnitElement[] Elements { get; set; }
        [StepAttribute(1)] public IfcDerivedUnitEnum UnitType { get; set; }
        [StepAttribute(2)] public IfcLabel? UserDefinedType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcMeasureWithUnit.
    /// </summary>
    public class IfcMeasureWithUnit : StepEntity
    {
        [StepAttribute(0)] public IfcValue ValueComponent { get; set; }
        [StepAttribute(1)] public IfcUnit UnitComponent { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcDimensionalExponents.
    /// </summary>
    public class IfcDimensionalExponents : StepEntity
    {
        [StepAttribute(0)] public int LengthExponent { get; set; }
        [StepAttribute(1)] public int MassExponent { get; set; }
        [StepAttribute(2)] public int TimeExponent { get; set; }
        [StepAttribute(3)] public int ElectricCurrentExponent { get; set; }
        [StepAttribute(4)] public int ThermodynamicTemperatureExponent { get; set; }
        [StepAttribute(5)] public int AmountOfSubstanceExponent { get; set; }
        [StepAttribute(6)] public int LuminousIntensityExponent { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPresentationStyleAssignment.
    /// </summary>
    public class IfcPresentationStyleAssignment : StepEntity
    {
        [StepAttribute(0)] public IfcPresentationStyleSelect[] Styles { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPresentationStyle.
    /// </summary>
    public class IfcPresentationStyle : StepEntity
    {
        [StepAttribute(0)] public IfcLabel? Name { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcSurfaceStyle.
    /// </summary>
    public class IfcSurfaceStyle : IfcPresentationStyle, IfcPresentationStyleSelect
    {
        [StepAttribute(1)] public IfcSurfaceSide Side { get; set; }
        [StepAttribute(2)] public IfcSurfaceStyleElementSelect[] Styles { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcSurfaceStyleShading.
    /// </summary>
    public class IfcSurfaceStyleShading : StepEntity, IfcSurfaceStyleElementSelect
    {
        [StepAttribute(0)] public IfcColourRgb SurfaceColour { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcColourSpecification.
    /// </summary>
    public class IfcColourSpecification : StepEntity
    {
        [StepAttribute(0)] public IfcLabel? Name { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcColourRgb.
    /// </summary>
    public class IfcColourRgb : IfcColourSpecification
    {
        [StepAttribute(1)] public IfcNormalisedRatioMeasure Red { get; set; }
        [StepAttribute(2)] public IfcNormalisedRatioMeasure Green { get; set; }
        [StepAttribute(3)] public IfcNormalisedRatioMeasure Blue { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcDerivedUnitElement.
    /// </summary>
    public class IfcDerivedUnitElement : StepEntity
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcOwnerHistory.
    /// </summary>
    public class IfcOwnerHistory : StepEntity
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPropertyEnumeration.
    /// </summary>
    public class IfcPropertyEnumeration : StepEntity
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcSurfaceStyleRendering.
    /// </summary>
    public class IfcSurfaceStyleRendering : IfcSurfaceStyleShading
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPropertyBoundedValue.
    /// </summary>
    public class IfcPropertyBoundedValue : IfcSimpleProperty
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPropertyListValue.
    /// </summary>
    public class IfcPropertyListValue : IfcSimpleProperty
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPropertyTableValue.
    /// </summary>
    public class IfcPropertyTableValue : IfcSimpleProperty
    {
    }
}
