namespace StruMIS.BIMReview.Interop.IFC.IFC2X3
{
    /// <summary>
    /// The IFC2X3 select IfcValue.
    /// </summary>
    public interface IfcValue
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcMeasureValue.
    /// </summary>
    public interface IfcMeasureValue : IfcValue
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcSimpleValue.
    /// </summary>
    public interface IfcSimpleValue : IfcValue
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcDerivedMeasureValue.
    /// </summary>
    public interface IfcDerivedMeasureValue : IfcValue
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcUnit.
    /// </summary>
    public interface IfcUnit
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcAxis2Placement.
    /// </summary>
    public interface IfcAxis2Placement
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcTrimmingSelect.
    /// </summary>
    public interface IfcTrimmingSelect
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcBooleanOperand.
    /// </summary>
    public interface IfcBooleanOperand
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcMaterialSelect.
    /// </summary>
    public interface IfcMaterialSelect
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcObjectReferenceSelect.
    /// </summary>
    public interface IfcObjectReferenceSelect
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcPresentationStyleSelect.
    /// </summary>
    public interface IfcPresentationStyleSelect
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcSurfaceStyleElementSelect.
    /// </summary>
    public interface IfcSurfaceStyleElementSelect
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcGeometricSetSelect.
    /// </summary>
    public interface IfcGeometricSetSelect
    {
    }

    /// <summary>
    /// The IFC2X3 select IfcShell.
    /// </summary>
    public interface IfcShell
    {
    }

    /// <summary>
    /// The IFC2X3 defined type IfcGloballyUniqueId.
    /// </summary>
    public struct IfcGloballyUniqueId
    {
        public string Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcLabel.
    /// </summary>
    public struct IfcLabel : IfcSimpleValue
    {
        public string Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcText.
    /// </summary>
    public struct IfcText : IfcSimpleValue
    {
        public string Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcIdentifier.
    /// </summary>
    public struct IfcIdentifier : IfcSimpleValue
    {
        public string Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcInteger.
    /// </summary>
    public struct IfcInteger : IfcSimpleValue
    {
        public int Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcReal.
    /// </summary>
    public struct IfcReal : IfcSimpleValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcBoolean.
    /// </summary>
    public struct IfcBoolean : IfcSimpleValue
    {
        public bool Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcLogical.
    /// </summary>
    public struct IfcLogical : IfcSimpleValue
    {
        public bool? Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcLengthMeasure.
    /// </summary>
    public struct IfcLengthMeasure : IfcMeasureValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcPositiveLengthMeasure.
    /// </summary>
    public struct IfcPositiveLengthMeasure : IfcMeasureValue
    {
        public IfcLengthMeasure Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcPlaneAngleMeasure.
    /// </summary>
    public struct IfcPlaneAngleMeasure : IfcMeasureValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcRatioMeasure.
    /// </summary>
    public struct IfcRatioMeasure : IfcMeasureValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcNormalisedRatioMeasure.
    /// </summary>
    public struct IfcNormalisedRatioMeasure : IfcMeasureValue
    {
        public IfcRatioMeasure Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcAreaMeasure.
    /// </summary>
    public struct IfcAreaMeasure : IfcMeasureValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcVolumeMeasure.
    /// </summary>
    public struct IfcVolumeMeasure : IfcMeasureValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcCountMeasure.
    /// </summary>
    public struct IfcCountMeasure : IfcMeasureValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcMassMeasure.
    /// </summary>
    public struct IfcMassMeasure : IfcMeasureValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcTimeMeasure.
    /// </summary>
    public struct IfcTimeMeasure : IfcMeasureValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcParameterValue.
    /// </summary>
    public struct IfcParameterValue : IfcMeasureValue, IfcTrimmingSelect
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcForceMeasure.
    /// </summary>
    public struct IfcForceMeasure : IfcDerivedMeasureValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 defined type IfcPressureMeasure.
    /// </summary>
    public struct IfcPressureMeasure : IfcDerivedMeasureValue
    {
        public double Value;
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcUnitEnum.
    /// </summary>
    public enum IfcUnitEnum
    {
        ABSORBEDDOSEUNIT, AMOUNTOFSUBSTANCEUNIT, AREAUNIT, DOSEEQUIVALENTUNIT, ELECTRICCAPACITANCEUNIT, ELECTRICCHARGEUNIT, ELECTRICCONDUCTANCEUNIT, ELECTRICCURRENTUNIT, ELECTRICRESISTANCEUNIT, ELECTRICVOLTAGEUNIT, ENERGYUNIT, FORCEUNIT, FREQUENCYUNIT, ILLUMINANCEUNIT, INDUCTANCEUNIT, LENGTHUNIT, LUMINOUSFLUXUNIT, LUMINOUSINTENSITYUNIT, MAGNETICFLUXDENSITYUNIT, MAGNETICFLUXUNIT, MASSUNIT, PLANEANGLEUNIT, POWERUNIT, PRESSUREUNIT, RADIOACTIVITYUNIT, SOLIDANGLEUNIT, THERMODYNAMICTEMPERATUREUNIT, TIMEUNIT, VOLUMEUNIT, USERDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcSIUnitName.
    /// </summary>
    public enum IfcSIUnitName
    {
        AMPERE, BECQUEREL, CANDELA, COULOMB, CUBIC_METRE, DEGREE_CELSIUS, FARAD, GRAM, GRAY, HENRY, HERTZ, JOULE, KELVIN, LUMEN, LUX, METRE, MOLE, NEWTON, OHM, PASCAL, RADIAN, SECOND, SIEMENS, SIEVERT, SQUARE_METRE, STERADIAN, TESLA, VOLT, WATT, WEBER
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcSIPrefix.
    /// </summary>
    public enum IfcSIPrefix
    {
        EXA, PETA, TERA, GIGA, MEGA, KILO, HECTO, DECA, DECI, CENTI, MILLI, MICRO, NANO, PICO, FEMTO, ATTO
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcTrimmingPreference.
    /// </summary>
    public enum IfcTrimmingPreference
    {
        CARTESIAN, PARAMETER, UNSPECIFIED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcProfileTypeEnum.
    /// </summary>
    public enum IfcProfileTypeEnum
    {
        CURVE, AREA
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcTransitionCode.
    /// </summary>
    public enum IfcTransitionCode
    {
        DISCONTINUOUS, CONTINUOUS, CONTSAMEGRADIENT, CONTSAMEGRADIENTSAMECURVATURE
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcBooleanOperator.
    /// </summary>
    public enum IfcBooleanOperator
    {
        UNION, INTERSECTION, DIFFERENCE
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcElementCompositionEnum.
    /// </summary>
    public enum IfcElementCompositionEnum
    {
        COMPLEX, ELEMENT, PARTIAL
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcAssemblyPlaceEnum.
    /// </summary>
    public enum IfcAssemblyPlaceEnum
    {
        SITE, FACTORY, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcElementAssemblyTypeEnum.
    /// </summary>
    public enum IfcElementAssemblyTypeEnum
    {
        ACCESSORY_ASSEMBLY, ARCH, BEAM_GRID, BRACED_FRAME, GIRDER, REINFORCEMENT_UNIT, RIGID_FRAME, SLAB_FIELD, TRUSS, USERDEFINED, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcSurfaceSide.
    /// </summary>
    public enum IfcSurfaceSide
    {
        POSITIVE, NEGATIVE, BOTH
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcLayerSetDirectionEnum.
    /// </summary>
    public enum IfcLayerSetDirectionEnum
    {
        AXIS1, AXIS2, AXIS3
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcDirectionSenseEnum.
    /// </summary>
    public enum IfcDirectionSenseEnum
    {
        POSITIVE, NEGATIVE
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcDerivedUnitEnum.
    /// </summary>
    public enum IfcDerivedUnitEnum
    {
        AREADENSITYUNIT, LINEARFORCEUNIT, MODULUSOFELASTICITYUNIT, USERDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcSlabTypeEnum.
    /// </summary>
    public enum IfcSlabTypeEnum
    {
        FLOOR, ROOF, LANDING, BASESLAB, USERDEFINED, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcCoveringTypeEnum.
    /// </summary>
    public enum IfcCoveringTypeEnum
    {
        CEILING, FLOORING, CLADDING, ROOFING, INSULATION, MEMBRANE, SLEEVING, WRAPPING, USERDEFINED, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcRailingTypeEnum.
    /// </summary>
    public enum IfcRailingTypeEnum
    {
        HANDRAIL, GUARDRAIL, BALUSTRADE, USERDEFINED, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcFootingTypeEnum.
    /// </summary>
    public enum IfcFootingTypeEnum
    {
        FOOTING_BEAM, PAD_FOOTING, PILE_CAP, STRIP_FOOTING, USERDEFINED, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcRampTypeEnum.
    /// </summary>
    public enum IfcRampTypeEnum
    {
        STRAIGHT_RUN_RAMP, TWO_STRAIGHT_RUN_RAMP, QUARTER_TURN_RAMP, TWO_QUARTER_TURN_RAMP, HALF_TURN_RAMP, SPIRAL_RAMP, USERDEFINED, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcRoofTypeEnum.
    /// </summary>
    public enum IfcRoofTypeEnum
    {
        FLAT_ROOF, SHED_ROOF, GABLE_ROOF, HIP_ROOF, HIPPED_GABLE_ROOF, GAMBREL_ROOF, MANSARD_ROOF, BARREL_ROOF, RAINBOW_ROOF, BUTTERFLY_ROOF, PAVILION_ROOF, DOME_ROOF, FREEFORM, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcStairTypeEnum.
    /// </summary>
    public enum IfcStairTypeEnum
    {
        STRAIGHT_RUN_STAIR, TWO_STRAIGHT_RUN_STAIR, QUARTER_WINDING_STAIR, QUARTER_TURN_STAIR, HALF_WINDING_STAIR, HALF_TURN_STAIR, TWO_QUARTER_WINDING_STAIR, TWO_QUARTER_TURN_STAIR, THREE_QUARTER_WINDING_STAIR, THREE_QUARTER_TURN_STAIR, SPIRAL_STAIR, DOUBLE_RETURN_STAIR, CURVED_RUN_STAIR, TWO_CURVED_RUN_STAIR, USERDEFINED, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcPileTypeEnum.
    /// </summary>
    public enum IfcPileTypeEnum
    {
        COHESION, FRICTION, SUPPORT, USERDEFINED, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcPileConstructionEnum.
    /// </summary>
    public enum IfcPileConstructionEnum
    {
        CAST_IN_PLACE, COMPOSITE, PRECAST_CONCRETE, PREFAB_STEEL, USERDEFINED, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcReinforcingBarRoleEnum.
    /// </summary>
    public enum IfcReinforcingBarRoleEnum
    {
        MAIN, SHEAR, LIGATURE, STUD, PUNCHING, EDGE, RING, USERDEFINED, NOTDEFINED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcReinforcingBarSurfaceEnum.
    /// </summary>
    public enum IfcReinforcingBarSurfaceEnum
    {
        PLAIN, TEXTURED
    }

    /// <summary>
    /// The IFC2X3 enumeration IfcInternalOrExternalEnum.
    /// </summary>
    public enum IfcInternalOrExternalEnum
    {
        INTERNAL, EXTERNAL, NOTDEFINED
    }
}
