using StruMIS.BIMReview.Interop.IFC;

namespace StruMIS.BIMReview.Interop.IFC.IFC2X3
{
    /// <summary>
    /// The IFC2X3 entity IfcStyledItem.
    /// </summary>
    public class IfcStyledItem : IfcRepresentationItem
    {
        [StepAttribute(0)] public IfcRepresentationItem Item { get; set; }
        [StepAttribute(1)] public IfcPresentationStyleAssignment[] Styles { get; set; }
        [StepAttribute(2)] public IfcLabel? Name { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRepresentationItem.
    /// </summary>
    public class IfcRepresentationItem : StepEntity
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcGeometricRepresentationItem.
    /// </summary>
    public class IfcGeometricRepresentationItem : IfcRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPoint.
    /// </summary>
    public class IfcPoint : IfcGeometricRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcCartesianPoint.
    /// </summary>
    public class IfcCartesianPoint : IfcPoint, IfcTrimmingSelect
    {
        [StepAttribute(0)] public IfcLengthMeasure[] Coordinates { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcDirection.
    /// </summary>
    public class IfcDirection : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)] public double[] DirectionRatios { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcVector.
    /// </summary>
    public class IfcVector : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)] public IfcDirection Orientation { get; set; }
        [StepAttribute(1)] public IfcLengthMeasure Magnitude { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPlacement.
    /// </summary>
    public class IfcPlacement : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)] public IfcCartesianPoint Location { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcAxis1Placement.
    /// </summary>
    public class IfcAxis1Placement : IfcPlacement
    {
        [StepAttribute(1)] public IfcDirection Axis { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcAxis2Placement2D.
    /// </summary>
    public class IfcAxis2Placement2D : IfcPlacement, IfcAxis2Placement
    {
        [StepAttribute(1)] public IfcDirection RefDirection { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcAxis2Placement3D.
    /// </summary>
    public class IfcAxis2Placement3D : IfcPlacement, IfcAxis2Placement
    {
        [StepAttribute(1)] public IfcDirection Axis { get; set; }
        [StepAttribute(2)] public IfcDirection RefDirection { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcObjectPlacement.
    /// </summary>
    public class IfcObjectPlacement : StepEntity
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcLocalPlacement.
    /// </summary>
    public class IfcLocalPlacement : IfcObjectPlacement
    {
        [StepAttribute(0)] public IfcObjectPlacement PlacementRelTo { get; set; }
        [StepAttribute(1)] public IfcAxis2Placement RelativePlacement { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcProductRepresentation.
    /// </summary>
    public class IfcProductRepresentation : StepEntity
    {
        [StepAttribute(0)] public IfcLabel? Name { get; set; }
        [StepAttribute(1)] public IfcText? Description { get; set; }
        [StepAttribute(2)] public IfcRepresentation[] Representations { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcProductDefinitionShape.
    /// </summary>
    public class IfcProductDefinitionShape : IfcProductRepresentation
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcRepresentationContext.
    /// </summary>
    public class IfcRepresentationContext : StepEntity
    {
        [StepAttribute(0)] public IfcLabel? ContextIdentifier { get; set; }
        [StepAttribute(1)] public IfcLabel? ContextType { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRepresentation.
    /// </summary>
    public class IfcRepresentation : StepEntity
    {
        [StepAttribute(0)] public IfcRepresentationContext ContextOfItems { get; set; }
        [StepAttribute(1)] public IfcLabel? RepresentationIdentifier { get; set; }
        [StepAttribute(2)] public IfcLabel? RepresentationType { get; set; }
        [StepAttribute(3)] public IfcRepresentationItem[] Items { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcShapeModel.
    /// </summary>
    public class IfcShapeModel : IfcRepresentation
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcShapeRepresentation.
    /// </summary>
    public class IfcShapeRepresentation : IfcShapeModel
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcRepresentationMap.
    /// </summary>
    public class IfcRepresentationMap : StepEntity
    {
        [StepAttribute(0)] public IfcAxis2Placement MappingOrigin { get; set; }
        [StepAttribute(1)] public IfcRepresentation MappedRepresentation { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcMappedItem.
    /// </summary>
    public class IfcMappedItem : IfcRepresentationItem
    {
        [StepAttribute(0)] public IfcRepresentationMap MappingSource { get; set; }
        [StepAttribute(1)] public IfcCartesianTransformationOperator MappingTarget { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCartesianTransformationOperator.
    /// </summary>
    public class IfcCartesianTransformationOperator : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)] public IfcDirection Axis1 { get; set; }
        [StepAttribute(1)] public IfcDirection Axis2 { get; set; }
        [StepAttribute(2)] public IfcCartesianPoint LocalOrigin { get; set; }
        [StepAttribute(3)] public double? Scale { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCartesianTransformationOperator2D.
    /// </summary>
    public class IfcCartesianTransformationOperator2D : IfcCartesianTransformationOperator
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcCartesianTransformationOperator3D.
    /// </summary>
    public class IfcCartesianTransformationOperator3D : IfcCartesianTransformationOperator
    {
        [StepAttribute(4)] public IfcDirection Axis3 { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcTopologicalRepresentationItem.
    /// </summary>
    public class IfcTopologicalRepresentationItem : IfcRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcFace.
    /// </summary>
    public class IfcFace : IfcTopologicalRepresentationItem
    {
        [StepAttribute(0)] public IfcFaceBound[] Bounds { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcFaceBound.
    /// </summary>
    public class IfcFaceBound : IfcTopologicalRepresentationItem
    {
        [StepAttribute(0)] public IfcLoop Bound { get; set; }
        [StepAttribute(1)] public bool Orientation { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcFaceOuterBound.
    /// </summary>
    public class IfcFaceOuterBound : IfcFaceBound
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcLoop.
    /// </summary>
    public class IfcLoop : IfcTopologicalRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPolyLoop.
    /// </summary>
    public class IfcPolyLoop : IfcLoop
    {
        [StepAttribute(0)] public IfcCartesianPoint[] Polygon { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcConnectedFaceSet.
    /// </summary>
    public class IfcConnectedFaceSet : IfcTopologicalRepresentationItem
    {
        [StepAttribute(0)] public IfcFace[] CfsFaces { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcClosedShell.
    /// </summary>
    public class IfcClosedShell : IfcConnectedFaceSet, IfcShell
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcOpenShell.
    /// </summary>
    public class IfcOpenShell : IfcConnectedFaceSet, IfcShell
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcSolidModel.
    /// </summary>
    public class IfcSolidModel : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcManifoldSolidBrep.
    /// </summary>
    public class IfcManifoldSolidBrep : IfcSolidModel
    {
        [StepAttribute(0)] public IfcClosedShell Outer { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcFacetedBrep.
    /// </summary>
    public class IfcFacetedBrep : IfcManifoldSolidBrep
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcFaceBasedSurfaceModel.
    /// </summary>
    public class IfcFaceBasedSurfaceModel : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)] public IfcConnectedFaceSet[] FbsmFaces { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcShellBasedSurfaceModel.
    /// </summary>
    public class IfcShellBasedSurfaceModel : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)] public IfcShell[] SbsmBoundary { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcGeometricSet.
    /// </summary>
    public class IfcGeometricSet : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)] public IfcGeometricSetSelect[] Elements { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCurve.
    /// </summary>
    public class IfcCurve : IfcGeometricRepresentationItem, IfcGeometricSetSelect
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcBoundedCurve.
    /// </summary>
    public class IfcBoundedCurve : IfcCurve
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcPolyline.
    /// </summary>
    public class IfcPolyline : IfcBoundedCurve
    {
        [StepAttribute(0)] public IfcCartesianPoint[] Points { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCompositeCurve.
    /// </summary>
    public class IfcCompositeCurve : IfcBoundedCurve
    {
        [StepAttribute(0)] public IfcCompositeCurveSegment[] Segments { get; set; }
        [StepAttribute(1)] public bool? SelfIntersect { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCompositeCurveSegment.
    /// </summary>
    public class IfcCompositeCurveSegment : IfcGeometricRepresentationItem
    {
        [StepAttribute(0)] public IfcTransitionCode Transition { get; set; }
        [StepAttribute(1)] public bool SameSense { get; set; }
        [StepAttribute(2)] public IfcCurve ParentCurve { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcTrimmedCurve.
    /// </summary>
    public class IfcTrimmedCurve : IfcBoundedCurve
    {
        [StepAttribute(0)] public IfcCurve BasisCurve { get; set; }
        [StepAttribute(1)] public IfcTrimmingSelect[] Trim1 { get; set; }
        [StepAttribute(2)] public IfcTrimmingSelect[] Trim2 { get; set; }
        [StepAttribute(3)] public bool SenseAgreement { get; set; }
        [StepAttribute(4)] public IfcTrimmingPreference MasterRepresentation { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcConic.
    /// </summary>
    public class IfcConic : IfcCurve
    {
        [StepAttribute(0)] public IfcAxis2Placement Position { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCircle.
    /// </summary>
    public class IfcCircle : IfcConic
    {
        [StepAttribute(1)] public IfcPositiveLengthMeasure Radius { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcEllipse.
    /// </summary>
    public class IfcEllipse : IfcConic
    {
        [StepAttribute(1)] public IfcPositiveLengthMeasure SemiAxis1 { get; set; }
        [StepAttribute(2)] public IfcPositiveLengthMeasure SemiAxis2 { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcLine.
    /// </summary>
    public class IfcLine : IfcCurve
    {
        [StepAttribute(0)] public IfcCartesianPoint Pnt { get; set; }
        [StepAttribute(1)] public IfcVector Dir { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcSurface.
    /// </summary>
    public class IfcSurface : IfcGeometricRepresentationItem
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcElementarySurface.
    /// </summary>
    public class IfcElementarySurface : IfcSurface
    {
        [StepAttribute(0)] public IfcAxis2Placement3D Position { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPlane.
    /// </summary>
    public class IfcPlane : IfcElementarySurface
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcProfileDef.
    /// </summary>
    public class IfcProfileDef : StepEntity
    {
        [StepAttribute(0)] public IfcProfileTypeEnum ProfileType { get; set; }
        [StepAttribute(1)] public IfcLabel? ProfileName { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcParameterizedProfileDef.
    /// </summary>
    public class IfcParameterizedProfileDef : IfcProfileDef
    {
        [StepAttribute(2)] public IfcAxis2Placement2D Position { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRectangleProfileDef.
    /// </summary>
    public class IfcRectangleProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)] public IfcPositiveLengthMeasure XDim { get; set; }
        [StepAttribute(4)] public IfcPositiveLengthMeasure YDim { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRectangleHollowProfileDef.
    /// </summary>
    public class IfcRectangleHollowProfileDef : IfcRectangleProfileDef
    {
        [StepAttribute(5)] public IfcPositiveLengthMeasure WallThickness { get; set; }
        [StepAttribute(6)] public IfcPositiveLengthMeasure? InnerFilletRadius { get; set; }
        [StepAttribute(7)] public IfcPositiveLengthMeasure? OuterFilletRadius { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCircleProfileDef.
    /// </summary>
    public class IfcCircleProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)] public IfcPositiveLengthMeasure Radius { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCircleHollowProfileDef.
    /// </summary>
    public class IfcCircleHollowProfileDef : IfcCircleProfileDef
    {
        [StepAttribute(4)] public IfcPositiveLengthMeasure WallThickness { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcIShapeProfileDef.
    /// </summary>
    public class IfcIShapeProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)] public IfcPositiveLengthMeasure OverallWidth { get; set; }
        [StepAttribute(4)] public IfcPositiveLengthMeasure OverallDepth { get; set; }
        [StepAttribute(5)] public IfcPositiveLengthMeasure WebThickness { get; set; }
        [StepAttribute(6)] public IfcPositiveLengthMeasure FlangeThickness { get; set; }
        [StepAttribute(7)] public IfcPositiveLengthMeasure? FilletRadius { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcLShapeProfileDef.
    /// </summary>
    public class IfcLShapeProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)] public IfcPositiveLengthMeasure Depth { get; set; }
        [StepAttribute(4)] public IfcPositiveLengthMeasure? Width { get; set; }
        [StepAttribute(5)] public IfcPositiveLengthMeasure Thickness { get; set; }
        [StepAttribute(6)] public IfcPositiveLengthMeasure? FilletRadius { get; set; }
        [StepAttribute(7)] public IfcPositiveLengthMeasure? EdgeRadius { get; set; }
        [StepAttribute(8)] public IfcPlaneAngleMeasure? LegSlope { get; set; }
        [StepAttribute(9)] public IfcPositiveLengthMeasure? CentreOfGravityInX { get; set; }
        [StepAttribute(10)] public IfcPositiveLengthMeasure? CentreOfGravityInY { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcTShapeProfileDef.
    /// </summary>
    public class IfcTShapeProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)] public IfcPositiveLengthMeasure Depth { get; set; }
        [StepAttribute(4)] public IfcPositiveLengthMeasure FlangeWidth { get; set; }
        [StepAttribute(5)] public IfcPositiveLengthMeasure WebThickness { get; set; }
        [StepAttribute(6)] public IfcPositiveLengthMeasure FlangeThickness { get; set; }
        [StepAttribute(7)] public IfcPositiveLengthMeasure? FilletRadius { get; set; }
        [StepAttribute(8)] public IfcPositiveLengthMeasure? FlangeEdgeRadius { get; set; }
        [StepAttribute(9)] public IfcPositiveLengthMeasure? WebEdgeRadius { get; set; }
        [StepAttribute(10)] public IfcPlaneAngleMeasure? WebSlope { get; set; }
        [StepAttribute(11)] public IfcPlaneAngleMeasure? FlangeSlope { get; set; }
        [StepAttribute(12)] public IfcPositiveLengthMeasure? CentreOfGravityInY { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcUShapeProfileDef.
    /// </summary>
    public class IfcUShapeProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)] public IfcPositiveLengthMeasure Depth { get; set; }
        [StepAttribute(4)] public IfcPositiveLengthMeasure FlangeWidth { get; set; }
        [StepAttribute(5)] public IfcPositiveLengthMeasure WebThickness { get; set; }
        [StepAttribute(6)] public IfcPositiveLengthMeasure FlangeThickness { get; set; }
        [StepAttribute(7)] public IfcPositiveLengthMeasure? FilletRadius { get; set; }
        [StepAttribute(8)] public IfcPositiveLengthMeasure? EdgeRadius { get; set; }
        [StepAttribute(9)] public IfcPlaneAngleMeasure? FlangeSlope { get; set; }
        [StepAttribute(10)] public IfcPositiveLengthMeasure? CentreOfGravityInX { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCShapeProfileDef.
    /// </summary>
    public class IfcCShapeProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)] public IfcPositiveLengthMeasure Depth { get; set; }
        [StepAttribute(4)] public IfcPositiveLengthMeasure Width { get; set; }
        [StepAttribute(5)] public IfcPositiveLengthMeasure WallThickness { get; set; }
        [StepAttribute(6)] public IfcPositiveLengthMeasure Girth { get; set; }
        [StepAttribute(7)] public IfcPositiveLengthMeasure? InternalFilletRadius { get; set; }
        [StepAttribute(8)] public IfcPositiveLengthMeasure? CentreOfGravityInX { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcEllipseProfileDef.
    /// </summary>
    public class IfcEllipseProfileDef : IfcParameterizedProfileDef
    {
        [StepAttribute(3)] public IfcPositiveLengthMeasure SemiAxis1 { get; set; }
        [StepAttribute(4)] public IfcPositiveLengthMeasure SemiAxis2 { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcArbitraryClosedProfileDef.
    /// </summary>
    public class IfcArbitraryClosedProfileDef : IfcProfileDef
    {
        [StepAttribute(2)] public IfcCurve OuterCurve { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcArbitraryProfileDefWithVoids.
    /// </summary>
    public class IfcArbitraryProfileDefWithVoids : IfcArbitraryClosedProfileDef
    {
        [StepAttribute(3)] public IfcCurve[] InnerCurves { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcArbitraryOpenProfileDef.
    /// </summary>
    public class IfcArbitraryOpenProfileDef : IfcProfileDef
    {
        [StepAttribute(2)] public IfcBoundedCurve Curve { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCenterLineProfileDef.
    /// </summary>
    public class IfcCenterLineProfileDef : IfcArbitraryOpenProfileDef
    {
        [StepAttribute(3)] public IfcPositiveLengthMeasure Thickness { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcDerivedProfileDef.
    /// </summary>
    public class IfcDerivedProfileDef : IfcProfileDef
    {
        [StepAttribute(2)] public IfcProfileDef ParentProfile { get; set; }
        [StepAttribute(3)] public IfcCartesianTransformationOperator2D Operator { get; set; }
        [StepAttribute(4)] public IfcLabel? Label { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcCompositeProfileDef.
    /// </summary>
    public class IfcCompositeProfileDef : IfcProfileDef
    {
        [StepAttribute(2)] public IfcProfileDef[] Profiles { get; set; }
        [StepAttribute(3)] public IfcLabel? Label { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcSweptAreaSolid.
    /// </summary>
    public class IfcSweptAreaSolid : IfcSolidModel
    {
        [StepAttribute(0)] public IfcProfileDef SweptArea { get; set; }
        [StepAttribute(1)] public IfcAxis2Placement3D Position { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcExtrudedAreaSolid.
    /// </summary>
    public class IfcExtrudedAreaSolid : IfcSweptAreaSolid
    {
        [StepAttribute(2)] public IfcDirection ExtrudedDirection { get; set; }
        [StepAttribute(3)] public IfcPositiveLengthMeasure Depth { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcRevolvedAreaSolid.
    /// </summary>
    public class IfcRevolvedAreaSolid : IfcSweptAreaSolid
    {
        [StepAttribute(2)] public IfcAxis1Placement Axis { get; set; }
        [StepAttribute(3)] public IfcPlaneAngleMeasure Angle { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcSurfaceCurveSweptAreaSolid.
    /// </summary>
    public class IfcSurfaceCurveSweptAreaSolid : IfcSweptAreaSolid
    {
        [StepAttribute(2)] public IfcCurve Directrix { get; set; }
        [StepAttribute(3)] public IfcParameterValue StartParam { get; set; }
        [StepAttribute(4)] public IfcParameterValue EndParam { get; set; }
        [StepAttribute(5)] public IfcSurface ReferenceSurface { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcSweptDiskSolid.
    /// </summary>
    public class IfcSweptDiskSolid : IfcSolidModel
    {
        [StepAttribute(0)] public IfcCurve Directrix { get; set; }
        [StepAttribute(1)] public IfcPositiveLengthMeasure Radius { get; set; }
        [StepAttribute(2)] public IfcPositiveLengthMeasure? InnerRadius { get; set; }
        [StepAttribute(3)] public IfcParameterValue StartParam { get; set; }
        [StepAttribute(4)] public IfcParameterValue EndParam { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcBooleanResult.
    /// </summary>
    public class IfcBooleanResult : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        [StepAttribute(0)] public IfcBooleanOperator Operator { get; set; }
        [StepAttribute(1)] public IfcBooleanOperand FirstOperand { get; set; }
        [StepAttribute(2)] public IfcBooleanOperand SecondOperand { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcBooleanClippingResult.
    /// </summary>
    public class IfcBooleanClippingResult : IfcBooleanResult
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcHalfSpaceSolid.
    /// </summary>
    public class IfcHalfSpaceSolid : IfcGeometricRepresentationItem, IfcBooleanOperand
    {
        [StepAttribute(0)] public IfcSurface BaseSurface { get; set; }
        [StepAttribute(1)] public bool AgreementFlag { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcPolygonalBoundedHalfSpace.
    /// </summary>
    public class IfcPolygonalBoundedHalfSpace : IfcHalfSpaceSolid
    {
        [StepAttribute(2)] public IfcAxis2Placement3D Position { get; set; }
        [StepAttribute(3)] public IfcBoundedCurve PolygonalBoundary { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcGeometricRepresentationContext.
    /// </summary>
    public class IfcGeometricRepresentationContext : IfcRepresentationContext
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcCartesianTransformationOperator2DnonUniform.
    /// </summary>
    public class IfcCartesianTransformationOperator2DnonUniform : IfcCartesianTransformationOperator2D
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcCartesianTransformationOperator3DnonUniform.
    /// </summary>
    public class IfcCartesianTransformationOperator3DnonUniform : IfcCartesianTransformationOperator3D
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcRoundedRectangleProfileDef.
    /// </summary>
    public class IfcRoundedRectangleProfileDef : IfcRectangleProfileDef
    {
        [StepAttribute(5)] public IfcPositiveLengthMeasure RoundingRadius { get; set; }
    }

    /// <summary>
    /// The IFC2X3 entity IfcAsymmetricIShapeProfileDef.
    /// </summary>
    public class IfcAsymmetricIShapeProfileDef : IfcIShapeProfileDef
    {
    }

    /// <summary>
    /// The IFC2X3 entity IfcFacetedBrepWithVoids.
    /// </summary>
    public class IfcFacetedBrepWithVoids : IfcManifoldSolidBrep
    {
        [StepAttribute(1)] public IfcClosedShell[] Voids { get; set; }
    }
}
