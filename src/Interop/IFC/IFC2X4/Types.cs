namespace StruMIS.BIMReview.Interop.IFC.IFC2X4
{
    /// <summary>
    /// The IFC2X4 select type IfcValue.
    /// </summary>
    public interface IfcValue
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcMeasureValue.
    /// </summary>
    public interface IfcMeasureValue : IfcValue
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcSimpleValue.
    /// </summary>
    public interface IfcSimpleValue : IfcValue
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcDerivedMeasureValue.
    /// </summary>
    public interface IfcDerivedMeasureValue : IfcValue
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcUnit.
    /// </summary>
    public interface IfcUnit
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcAxis2Placement.
    /// </summary>
    public interface IfcAxis2Placement
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcTrimmingSelect.
    /// </summary>
    public interface IfcTrimmingSelect
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcBooleanOperand.
    /// </summary>
    public interface IfcBooleanOperand
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcMaterialSelect.
    /// </summary>
    public interface IfcMaterialSelect
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcObjectReferenceSelect.
    /// </summary>
    public interface IfcObjectReferenceSelect
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcPresentationStyleSelect.
    /// </summary>
    public interface IfcPresentationStyleSelect
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcSurfaceStyleElementSelect.
    /// </summary>
    public interface IfcSurfaceStyleElementSelect
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcShell.
    /// </summary>
    public interface IfcShell
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcDefinitionSelect.
    /// </summary>
    public interface IfcDefinitionSelect
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcStyleAssignmentSelect.
    /// </summary>
    public interface IfcStyleAssignmentSelect
    {
    }

    /// <summary>
    /// The IFC2X4 select type IfcPropertySetDefinitionSelect.
    /// </summary>
    public interface IfcPropertySetDefinitionSelect
    {
    }

    /// <summary>
    /// The IFC2X4 defined type IfcGloballyUniqueId.
    /// </summary>
    public struct IfcGloballyUniqueId
    {
        public string Value;

        public IfcGloballyUniqueId(string value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcLabel.
    /// </summary>
    public struct IfcLabel : IfcSimpleValue
    {
        public string Value;

        public IfcLabel(string value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcText.
    /// </summary>
    public struct IfcText : IfcSimpleValue
    {
        public string Value;

        public IfcText(string value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcIdentifier.
    /// </summary>
    public struct IfcIdentifier : IfcSimpleValue
    {
        public string Value;

        public IfcIdentifier(string value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcInteger.
    /// </summary>
    public struct IfcInteger : IfcSimpleValue
    {
        public int Value;

        public IfcInteger(int value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcReal.
    /// </summary>
    public struct IfcReal : IfcSimpleValue
    {
        public double Value;

        public IfcReal(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcBoolean.
    /// </summary>
    public struct IfcBoolean : IfcSimpleValue
    {
        public bool Value;

        public IfcBoolean(bool value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcLogical.
    /// </summary>
    public struct IfcLogical : IfcSimpleValue
    {
        public bool? Value;

        public IfcLogical(bool? value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcLengthMeasure.
    /// </summary>
    public struct IfcLengthMeasure : IfcMeasureValue
    {
        public double Value;

        public IfcLengthMeasure(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcPositiveLengthMeasure.
    /// </summary>
    public struct IfcPositiveLengthMeasure : IfcMeasureValue
    {
        public IfcLengthMeasure Value;

        public IfcPositiveLengthMeasure(IfcLengthMeasure value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcPlaneAngleMeasure.
    /// </summary>
    public struct IfcPlaneAngleMeasure : IfcMeasureValue
    {
        public double Value;

        public IfcPlaneAngleMeasure(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcRatioMeasure.
    /// </summary>
    public struct IfcRatioMeasure : IfcMeasureValue
    {
        public double Value;

        public IfcRatioMeasure(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcNormalisedRatioMeasure.
    /// </summary>
    public struct IfcNormalisedRatioMeasure : IfcMeasureValue
    {
        public IfcRatioMeasure Value;

        public IfcNormalisedRatioMeasure(IfcRatioMeasure value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcAreaMeasure.
    /// </summary>
    public struct IfcAreaMeasure : IfcMeasureValue
    {
        public double Value;

        public IfcAreaMeasure(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcVolumeMeasure.
    /// </summary>
    public struct IfcVolumeMeasure : IfcMeasureValue
    {
        public double Value;

        public IfcVolumeMeasure(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcCountMeasure.
    /// </summary>
    public struct IfcCountMeasure : IfcMeasureValue
    {
        public double Value;

        public IfcCountMeasure(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcMassMeasure.
    /// </summary>
    public struct IfcMassMeasure : IfcMeasureValue
    {
        public double Value;

        public IfcMassMeasure(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcTimeMeasure.
    /// </summary>
    public struct IfcTimeMeasure : IfcMeasureValue
    {
        public double Value;

        public IfcTimeMeasure(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcParameterValue.
    /// </summary>
    public struct IfcParameterValue : IfcMeasureValue, IfcTrimmingSelect
    {
        public double Value;

        public IfcParameterValue(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcForceMeasure.
    /// </summary>
    public struct IfcForceMeasure : IfcDerivedMeasureValue
    {
        public double Value;

        public IfcForceMeasure(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcPressureMeasure.
    /// </summary>
    public struct IfcPressureMeasure : IfcDerivedMeasureValue
    {
        public double Value;

        public IfcPressureMeasure(double value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 defined type IfcNonNegativeLengthMeasure.
    /// </summary>
    public struct IfcNonNegativeLengthMeasure : IfcMeasureValue
    {
        public IfcLengthMeasure Value;

        public IfcNonNegativeLengthMeasure(IfcLengthMeasure value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// The IFC2X4 enumeration IfcUnitEnum.
    /// </summary>
    public enum IfcUnitEnum
    {
        ABSORBEDDOSEUNIT,
        AMOUNTOFSUBSTANCEUNIT,
        AREAUNIT,
        DOSEEQUIVALENTUNIT,
        ELECTRICCAPACITANCEUNIT,
        ELECTRICCHARGEUNIT,
        ELECTRICCONDUCTANCEUNIT,
        ELECTRICCURRENTUNIT,
        ELECTRICRESISTANCEUNIT,
        ELECTRICVOLTAGEUNIT,
        ENERGYUNIT,
        FORCEUNIT,
        FREQUENCYUNIT,
        ILLUMINANCEUNIT,
        INDUCTANCEUNIT,
        LENGTHUNIT,
        LUMINOUSFLUXUNIT,
        LUMINOUSINTENSITYUNIT,
        MAGNETICFLUXDENSITYUNIT,
        MAGNETICFLUXUNIT,
        MASSUNIT,
        PLANEANGLEUNIT,
        POWERUNIT,
        PRESSUREUNIT,
        RADIOACTIVITYUNIT,
        SOLIDANGLEUNIT,
        THERMODYNAMICTEMPERATUREUNIT,
        TIMEUNIT,
        VOLUMEUNIT,
        USERDEFINED
    }

    /// <summary>
    /// The IFC2X4 enumeration IfcSIUnitName.
    /// </summary>
    public enum IfcSIUnitName
    {
        AMPERE,
        BECQUEREL,
        CANDELA,
        COULOMB,
        CUBIC_METRE,
        DEGREE_CELSIUS,
        FARAD,
        GRAM,
        GRAY,
        HENRY,
        HERTZ,
        JOULE,
        KELVIN,
        LUMEN,
        LUX,
        METRE,
        MOLE,
        NEWTON,
        OHM,
        PASCAL,
        RADIAN,
        SECOND,
        SIEMENS,
        SIEVERT,
        SQUARE_METRE,
        STERADIAN,
        TESLA,
        VOLT,
        WATT,
        WEBER
    }

    /// <summary>
    /// The IFC2X4 enumeration IfcSIPrefix.
    /// </summary>
    public enum IfcSIPrefix
    {
        EXA,
        PETA,
        TERA,
        GIGA,
        MEGA,
        KILO,
        HECTO,
        DECA,
        DECI,
        CENTI,
        MILLI,
        MICRO,
        NANO,
        PICO,
        FEMTO,
        ATTO
    }

    /// <summary>
    /// The IFC2X4 enumeration IfcTrimmingPreference.
    /// </summary>
    public enum IfcTrimmingPreference
    {
        CARTESIAN,
        PARAMETER,
        UNSPECIFIED
    }

    /// <summary>
    /// The IFC2X4 enumeration IfcAssemblyPlaceEnum.
    /// </summary>
    public enum IfcAssemblyPlaceEnum
    {
        SITE,
        FACTORY,
        NOTDEFINED
    }

    /// <summary>
    /// The IFC2X4 enumeration IfcElementAssemblyTypeEnum.
    /// </summary>
    public enum IfcElementAssemblyTypeEnum
    {
        ACCESSORY_ASSEMBLY,
        ARCH,
        BEAM_GRID,
        BRACED_FRAME,
        GIRDER,
        REINFORCEMENT_UNIT,
        RIGID_FRAME,
        SLAB_FIELD,
        TRUSS,
        USERDEFINED,
        NOTDEFINED
    }

    /// <summary>
    /// The IFC2X4 enumeration IfcFastenerTypeEnum.
    /// </summary>
    public enum IfcFastenerTypeEnum
    {
        GLUE,
        MORTAR,
        WELD,
        USERDEFINED,
        NOTDEFINED
    }

    /// <summary>
    /// The IFC2X4 enumeration IfcMechanicalFastenerTypeEnum.
    /// </summary>
    public enum IfcMechanicalFastenerTypeEnum
    {
        ANCHORBOLT,
        BOLT,
        DOWEL,
        NAIL,
        NAILPLATE,
        RIVET,
        SCREW,
        SHEARCONNECTOR,
        STAPLE,
        STUDSHEARCONNECTOR,
        USERDEFINED,
        NOTDEFINED
    }

    /// <summary>
    /// The IFC2X4 enumeration IfcOpeningElementTypeEnum.
    /// </summary>
    public enum IfcOpeningElementTypeEnum
    {
        OPENING,
        RECESS,
        USERDEFINED,
        NOTDEFINED
    }
}
