using StruMIS.BIMReview.Interop.IFC;

namespace StruMIS.BIMReview.Interop.IFC.IFC2X4
{
    /// <summary>
    /// The IFC2X4 entity IfcBuildingElement.
    /// </summary>
    public class IfcBuildingElement : IfcElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcBeam.
    /// </summary>
    public class IfcBeam : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcColumn.
    /// </summary>
    public class IfcColumn : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcMember.
    /// </summary>
    public class IfcMember : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcPlate.
    /// </summary>
    public class IfcPlate : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcWall.
    /// </summary>
    public class IfcWall : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcCurtainWall.
    /// </summary>
    public class IfcCurtainWall : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcRampFlight.
    /// </summary>
    public class IfcRampFlight : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcSlab.
    /// </summary>
    public class IfcSlab : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcCovering.
    /// </summary>
    public class IfcCovering : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcRailing.
    /// </summary>
    public class IfcRailing : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcBuildingElementProxy.
    /// </summary>
    public class IfcBuildingElementProxy : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcFooting.
    /// </summary>
    public class IfcFooting : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcRamp.
    /// </summary>
    public class IfcRamp : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcRoof.
    /// </summary>
    public class IfcRoof : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcStair.
    /// </summary>
    public class IfcStair : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcStairFlight.
    /// </summary>
    public class IfcStairFlight : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcDoor.
    /// </summary>
    public class IfcDoor : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcWindow.
    /// </summary>
    public class IfcWindow : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcPile.
    /// </summary>
    public class IfcPile : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcWallStandardCase.
    /// </summary>
    public class IfcWallStandardCase : IfcWall
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcDiscreteAccessory.
    /// </summary>
    public class IfcDiscreteAccessory : IfcElementComponent
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcFeatureElementAddition.
    /// </summary>
    public class IfcFeatureElementAddition : IfcFeatureElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcProjectionElement.
    /// </summary>
    public class IfcProjectionElement : IfcFeatureElementAddition
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcSite.
    /// </summary>
    public class IfcSite : IfcSpatialStructureElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcBuilding.
    /// </summary>
    public class IfcBuilding : IfcSpatialStructureElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcBuildingStorey.
    /// </summary>
    public class IfcBuildingStorey : IfcSpatialStructureElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcSpace.
    /// </summary>
    public class IfcSpace : IfcSpatialStructureElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcSurfaceStyleRendering.
    /// </summary>
    public class IfcSurfaceStyleRendering : IfcSurfaceStyleShading
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcCartesianTransformationOperator2DnonUniform.
    /// </summary>
    public class IfcCartesianTransformationOperator2DnonUniform : IfcCartesianTransformationOperator2D
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcCartesianTransformationOperator3DnonUniform.
    /// </summary>
    public class IfcCartesianTransformationOperator3DnonUniform : IfcCartesianTransformationOperator3D
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcRoundedRectangleProfileDef.
    /// </summary>
    public class IfcRoundedRectangleProfileDef : IfcRectangleProfileDef
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcPropertyBoundedValue.
    /// </summary>
    public class IfcPropertyBoundedValue : IfcSimpleProperty
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcPropertyListValue.
    /// </summary>
    public class IfcPropertyListValue : IfcSimpleProperty
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcPropertyTableValue.
    /// </summary>
    public class IfcPropertyTableValue : IfcSimpleProperty
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcBuildingElementPart.
    /// </summary>
    public class IfcBuildingElementPart : IfcElementComponent
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcReinforcingElement.
    /// </summary>
    public class IfcReinforcingElement : IfcElementComponent
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcReinforcingBar.
    /// </summary>
    public class IfcReinforcingBar : IfcReinforcingElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcBeamStandardCase.
    /// </summary>
    public class IfcBeamStandardCase : IfcBeam
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcColumnStandardCase.
    /// </summary>
    public class IfcColumnStandardCase : IfcColumn
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcMemberStandardCase.
    /// </summary>
    public class IfcMemberStandardCase : IfcMember
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcPlateStandardCase.
    /// </summary>
    public class IfcPlateStandardCase : IfcPlate
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcSlabStandardCase.
    /// </summary>
    public class IfcSlabStandardCase : IfcSlab
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcOpeningStandardCase.
    /// </summary>
    public class IfcOpeningStandardCase : IfcOpeningElement
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcAsymmetricIShapeProfileDef.
    /// </summary>
    public class IfcAsymmetricIShapeProfileDef : IfcParameterizedProfileDef
    {
    }

    /// <summary>
    /// The IFC2X4 entity IfcFacetedBrepWithVoids.
    /// </summary>
    public class IfcFacetedBrepWithVoids : IfcFacetedBrep
    {
    }
}
