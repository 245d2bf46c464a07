using System;
using System.Collections.Generic;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using TALLENEX.Shared.Utility;
using StruMIS.BIMReview.Interop.IFC.IFC2X3;
using CoordinateSystem = TALLENEX.Shared.Geometry.CoordinateSystem;
using Vertex = TALLENEX.Shared.Geometry.SolidModel.Vertex;

namespace TALLENEX.Applications.StruWalker.Controls.IFC
{
    public partial class Ifc2X3Converter
    {
        /// <summary>
        /// Converts an IfcTrimmedCurve on a line or circle to an edge from its first to its second trim; a circle's
        /// edge carries the arc, run against the circle's sense when SenseAgreement is false.
        /// </summary>
        private Edge ConvertTrimmedCurve(IfcTrimmedCurve tc)
        {
            Vector3 start = TrimPoint(tc, GetTrimmingValue(tc.MasterRepresentation, tc.Trim1));
            Vector3 end = TrimPoint(tc, GetTrimmingValue(tc.MasterRepresentation, tc.Trim2));
            Curve curve = null;
            if (tc.BasisCurve is IfcCircle)
            {
                IfcCircle circle = tc.BasisCurve as IfcCircle;
                CoordinateSystem cs = ConvertAxis2Placement(circle.Position);
                curve = new Arc(cs.Origin, tc.SenseAgreement ? cs.AxisZ : -1.0 * cs.AxisZ, ConvertLengthMeasure(circle.Radius.Value));
            }
            return new Edge(new Vertex(start), new Vertex(end), curve);
        }

        /// <summary>
        /// The point a trimming value gives on the trimmed curve's basis: a cartesian point as it is, a parameter as
        /// the distance along a line (in units of its vector) or the angle round a circle.
        /// </summary>
        private Vector3 TrimPoint(IfcTrimmedCurve tc, IfcTrimmingSelect trim)
        {
            if (trim is IfcCartesianPoint)
            {
                return ConvertCartesianPoint3(trim as IfcCartesianPoint);
            }
            double parameter = ((IfcParameterValue)trim).Value;
            if (tc.BasisCurve is IfcLine)
            {
                IfcLine line = tc.BasisCurve as IfcLine;
                Vector3 direction = ConvertDirection(line.Dir.Orientation).GetNormalizedCopy();
                return ConvertCartesianPoint3(line.Pnt) + (parameter * ConvertLengthMeasure(line.Dir.Magnitude)) * direction;
            }
            if (tc.BasisCurve is IfcCircle)
            {
                IfcCircle circle = tc.BasisCurve as IfcCircle;
                CoordinateSystem cs = ConvertAxis2Placement(circle.Position);
                double angle = parameter * mPlaneAngleFactor * Math.PI / 180.0;
                double radius = ConvertLengthMeasure(circle.Radius.Value);
                return cs.Origin + (radius * Math.Cos(angle)) * cs.AxisX + (radius * Math.Sin(angle)) * cs.AxisY;
            }
            throw new NotSupportedException(string.Format("trimmed {0} by parameter", tc.BasisCurve.GetType().Name));
        }

        /// <summary>
        /// Converts an IfcShellBasedSurfaceModel to a solid of one lump holding a shell per open or closed shell,
        /// its faces first turned to one consistent orientation.
        /// </summary>
        private Tuple<BrepSolid, Matrix4?> ConvertShellBasedSurfaceModel(IfcShellBasedSurfaceModel m)
        {
            List<Shell> shellList = new List<Shell>();
            foreach (IfcShell ifcShell in m.SbsmBoundary)
            {
                IfcConnectedFaceSet faceSet = ifcShell as IfcConnectedFaceSet;
                if (faceSet != null && faceSet.CfsFaces.Length > 0)
                {
                    FixShell(faceSet.CfsFaces);
                    shellList.Add(ConvertConnectedFaceSet(faceSet));
                }
            }
            if (shellList.Count == 0)
            {
                return null;
            }
            return new Tuple<BrepSolid, Matrix4?>(new BrepSolid(new Lump(shellList.ToArray())), null);
        }

        /// <summary>
        /// A measure in the model's units: lengths, areas, volumes and masses as Length, Area, Volume and Mass, plane
        /// angles in degrees, the other measures as their numbers.
        /// </summary>
        private object ConvertMeasureValue(IfcMeasureValue v)
        {
            switch (v)
            {
                case IfcLengthMeasure length:
                    return (Length)ConvertLengthMeasure(length);
                case IfcPositiveLengthMeasure positiveLength:
                    return (Length)ConvertLengthMeasure(positiveLength.Value);
                case IfcAreaMeasure area:
                    return (Area)(mAreaFactor * area.Value);
                case IfcVolumeMeasure volume:
                    return (Volume)(mVolumeFactor * volume.Value);
                case IfcMassMeasure mass:
                    return (Mass)(mMassFactor * mass.Value);
                case IfcPlaneAngleMeasure angle:
                    return mPlaneAngleFactor * angle.Value;
                case IfcRatioMeasure ratio:
                    return ratio.Value;
                case IfcNormalisedRatioMeasure normalisedRatio:
                    return normalisedRatio.Value.Value;
                case IfcCountMeasure count:
                    return count.Value;
                case IfcTimeMeasure time:
                    return time.Value;
                case IfcParameterValue parameter:
                    return parameter.Value;
            }
            return null;
        }

        /// <summary>
        /// Labels, texts and identifiers as strings, booleans and logicals as bools (an unknown logical as null),
        /// integers and reals as their numbers.
        /// </summary>
        private object ConvertSimpleValue(IfcSimpleValue v)
        {
            switch (v)
            {
                case IfcLabel label:
                    return label.Value;
                case IfcText text:
                    return text.Value;
                case IfcIdentifier identifier:
                    return identifier.Value;
                case IfcBoolean boolean:
                    return boolean.Value;
                case IfcLogical logical:
                    return logical.Value;
                case IfcInteger integer:
                    return integer.Value;
                case IfcReal real:
                    return real.Value;
            }
            return null;
        }

        /// <summary>
        /// Forces and pressures as the numbers the file gives.
        /// </summary>
        private object ConvertDerivedMeasureValue(IfcDerivedMeasureValue v)
        {
            switch (v)
            {
                case IfcForceMeasure force:
                    return force.Value;
                case IfcPressureMeasure pressure:
                    return pressure.Value;
            }
            return null;
        }
    }
}
