using System;
using System.Collections.Generic;
using TALLENEX.Shared.Utility;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using StruMIS.BIMReview.Interop.IFC.IFC2X2;

namespace TALLENEX.Applications.StruWalker.Controls.IFC
{
    public partial class Ifc2X2Converter
    {
        /// <summary>
        /// A line or a circle between its two trims, as one edge from Trim1 to Trim2; a circle's edge carries its
        /// arc, run against the circle's sense when SenseAgreement is false.
        /// </summary>
        private Edge ConvertTrimmedCurve(IfcTrimmedCurve tc)
        {
            Vector3 start = ConvertTrim(tc.BasisCurve, GetTrimmingValue(tc.MasterRepresentation, tc.Trim1));
            Vector3 end = ConvertTrim(tc.BasisCurve, GetTrimmingValue(tc.MasterRepresentation, tc.Trim2));
            Curve curve = null;
            if (tc.BasisCurve is IfcCircle)
            {
                IfcCircle circle = tc.BasisCurve as IfcCircle;
                CoordinateSystem cs = ConvertAxis2Placement(circle.Position);
                curve = new Arc(cs.Origin, tc.SenseAgreement ? cs.AxisZ : -1.0 * cs.AxisZ, ConvertLengthMeasure(circle.Radius.Value));
            }
            else if (!(tc.BasisCurve is IfcLine))
            {
                throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertTrimmedCurve", tc.BasisCurve.GetType().Name));
            }
            return new Edge(new Vertex(start), new Vertex(end), curve);
        }

        /// <summary>
        /// The point a trim names: a point as it is, or a parameter on the basis curve (a line runs through Pnt
        /// along Dir, a circle from its placement's X axis by the parameter as a plane angle).
        /// </summary>
        private Vector3 ConvertTrim(IfcCurve basisCurve, IfcTrimmingSelect trim)
        {
            if (trim is IfcCartesianPoint)
            {
                return ConvertCartesianPoint3(trim as IfcCartesianPoint);
            }
            double t = ((IfcParameterValue)trim).Value;
            if (basisCurve is IfcLine)
            {
                IfcLine line = basisCurve as IfcLine;
                Vector3 direction = ConvertDirection(line.Dir.Orientation).GetNormalizedCopy();
                return ConvertCartesianPoint3(line.Pnt) + (t * ConvertLengthMeasure(line.Dir.Magnitude)) * direction;
            }
            IfcCircle circle = (IfcCircle)basisCurve;
            double angle = t * mPlaneAngleFactor * Math.PI / 180.0;
            double radius = ConvertLengthMeasure(circle.Radius.Value);
            return ConvertAxis2Placement(circle.Position).PositionLocalToGlobal(new Vector3(radius * Math.Cos(angle), radius * Math.Sin(angle), 0.0));
        }

        /// <summary>
        /// One lump with a shell per open or closed shell of the model, each shell's faces first turned to one
        /// orientation.
        /// </summary>
        private BrepSolid ConvertShellBasedSurfaceModel(IfcShellBasedSurfaceModel sbsm)
        {
            List<Shell> shells = new List<Shell>();
            foreach (IfcShell shell in sbsm.SbsmBoundary)
            {
                IfcConnectedFaceSet faceSet = (IfcConnectedFaceSet)shell;
                FixShell(faceSet.CfsFaces);
                shells.Add(ConvertConnectedFaceSet(faceSet));
            }
            return shells.Count > 0 ? new BrepSolid(new Lump(shells.ToArray())) : null;
        }

        /// <summary>
        /// Lengths, areas, volumes and masses in the model's units (Length, Area, Volume, Mass), plane angles in
        /// degrees, the other measures as numbers.
        /// </summary>
        private object ConvertMeasureValue(IfcMeasureValue value)
        {
            switch (value)
            {
                case IfcLengthMeasure v:
                    return (Length)ConvertLengthMeasure(v);
                case IfcPositiveLengthMeasure v:
                    return (Length)ConvertLengthMeasure(v.Value);
                case IfcAreaMeasure v:
                    return (Area)(mAreaFactor * v.Value);
                case IfcVolumeMeasure v:
                    return (Volume)(mVolumeFactor * v.Value);
                case IfcMassMeasure v:
                    return (Mass)(mMassFactor * v.Value);
                case IfcPlaneAngleMeasure v:
                    return mPlaneAngleFactor * v.Value;
                case IfcRatioMeasure v:
                    return v.Value;
                case IfcNormalisedRatioMeasure v:
                    return v.Value.Value;
                case IfcCountMeasure v:
                    return v.Value;
                case IfcTimeMeasure v:
                    return v.Value;
                case IfcParameterValue v:
                    return v.Value;
            }
            throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertMeasureValue", value.GetType().Name));
        }

        /// <summary>
        /// Labels, texts and identifiers as strings, booleans as bool, logicals as bool or null (unknown), integers
        /// as int, reals as double.
        /// </summary>
        private object ConvertSimpleValue(IfcSimpleValue value)
        {
            switch (value)
            {
                case IfcLabel v:
                    return v.Value;
                case IfcText v:
                    return v.Value;
                case IfcIdentifier v:
                    return v.Value;
                case IfcBoolean v:
                    return v.Value;
                case IfcLogical v:
                    return v.Value;
                case IfcInteger v:
                    return v.Value;
                case IfcReal v:
                    return v.Value;
            }
            throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertSimpleValue", value.GetType().Name));
        }

        /// <summary>
        /// Forces and pressures as numbers in the file's units.
        /// </summary>
        private object ConvertDerivedMeasureValue(IfcDerivedMeasureValue value)
        {
            switch (value)
            {
                case IfcForceMeasure v:
                    return v.Value;
                case IfcPressureMeasure v:
                    return v.Value;
            }
            throw new NotImplementedException(string.Format("Not yet implemented {0} in ConvertDerivedMeasureValue", value.GetType().Name));
        }
    }
}
