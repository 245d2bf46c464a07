using StruMIS.BIMReview.Interop.IFC;

namespace StruMIS.BIMReview.Interop.IFC.IFC2X2
{
    /// <summary>
    /// The IFC2X2 entity IfcBuildingElement.
    /// </summary>
    public class IfcBuildingElement : IfcElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcBeam.
    /// </summary>
    public class IfcBeam : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcColumn.
    /// </summary>
    public class IfcColumn : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcMember.
    /// </summary>
    public class IfcMember : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPlate.
    /// </summary>
    public class IfcPlate : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcWall.
    /// </summary>
    public class IfcWall : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcCurtainWall.
    /// </summary>
    public class IfcCurtainWall : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRampFlight.
    /// </summary>
    public class IfcRampFlight : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcSlab.
    /// </summary>
    public class IfcSlab : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcCovering.
    /// </summary>
    public class IfcCovering : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRailing.
    /// </summary>
    public class IfcRailing : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcBuildingElementProxy.
    /// </summary>
    public class IfcBuildingElementProxy : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcFooting.
    /// </summary>
    public class IfcFooting : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRamp.
    /// </summary>
    public class IfcRamp : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRoof.
    /// </summary>
    public class IfcRoof : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcStair.
    /// </summary>
    public class IfcStair : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcStairFlight.
    /// </summary>
    public class IfcStairFlight : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcDoor.
    /// </summary>
    public class IfcDoor : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcWindow.
    /// </summary>
    public class IfcWindow : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPile.
    /// </summary>
    public class IfcPile : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcWallStandardCase.
    /// </summary>
    public class IfcWallStandardCase : IfcWall
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcDiscreteAccessory.
    /// </summary>
    public class IfcDiscreteAccessory : IfcElementComponent
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcFeatureElementAddition.
    /// </summary>
    public class IfcFeatureElementAddition : IfcFeatureElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcProjectionElement.
    /// </summary>
    public class IfcProjectionElement : IfcFeatureElementAddition
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcSite.
    /// </summary>
    public class IfcSite : IfcSpatialStructureElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcBuilding.
    /// </summary>
    public class IfcBuilding : IfcSpatialStructureElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcBuildingStorey.
    /// </summary>
    public class IfcBuildingStorey : IfcSpatialStructureElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcSpace.
    /// </summary>
    public class IfcSpace : IfcSpatialStructureElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcSurfaceStyleRendering.
    /// </summary>
    public class IfcSurfaceStyleRendering : IfcSurfaceStyleShading
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcCartesianTransformationOperator2DnonUniform.
    /// </summary>
    public class IfcCartesianTransformationOperator2DnonUniform : IfcCartesianTransformationOperator2D
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcCartesianTransformationOperator3DnonUniform.
    /// </summary>
    public class IfcCartesianTransformationOperator3DnonUniform : IfcCartesianTransformationOperator3D
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcRoundedRectangleProfileDef.
    /// </summary>
    public class IfcRoundedRectangleProfileDef : IfcRectangleProfileDef
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPropertyBoundedValue.
    /// </summary>
    public class IfcPropertyBoundedValue : IfcSimpleProperty
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPropertyListValue.
    /// </summary>
    public class IfcPropertyListValue : IfcSimpleProperty
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcPropertyTableValue.
    /// </summary>
    public class IfcPropertyTableValue : IfcSimpleProperty
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcBuildingElementComponent.
    /// </summary>
    public class IfcBuildingElementComponent : IfcBuildingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcBuildingElementPart.
    /// </summary>
    public class IfcBuildingElementPart : IfcBuildingElementComponent
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcReinforcingElement.
    /// </summary>
    public class IfcReinforcingElement : IfcBuildingElementComponent
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcReinforcingBar.
    /// </summary>
    public class IfcReinforcingBar : IfcReinforcingElement
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcAsymmetricIShapeProfileDef.
    /// </summary>
    public class IfcAsymmetricIShapeProfileDef : IfcIShapeProfileDef
    {
    }

    /// <summary>
    /// The IFC2X2 entity IfcFacetedBrepWithVoids.
    /// </summary>
    public class IfcFacetedBrepWithVoids : IfcManifoldSolidBrep
    {
    }
}
