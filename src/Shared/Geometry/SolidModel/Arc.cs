using System;
using System.Collections.Generic;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// A circle about Centre in the plane of Normal, run anticlockwise about the normal. Parameter t
    /// is the angle in radians from the reference direction Normal * XAxis (Y for normal Z).
    /// </summary>
    [Serializable]
    public class Arc : Curve
    {
        /// <summary>
        /// Segments a full circle is sampled into.
        /// </summary>
        const int CircleSegments = 32;

        Vector3 mReference;

        public Vector3 Centre { get; private set; }
        public Vector3 Normal { get; private set; }
        public double Radius { get; private set; }

        public Arc(Vector3 centre, Vector3 normal, double radius)
        {
            Centre = centre;
            Normal = normal.GetNormalizedCopy();
            Radius = radius;
            mReference = Perpendicular(Normal);
        }

        /// <summary>
        /// A unit vector perpendicular to n: n * X, or n * Y when n runs along X.
        /// </summary>
        internal static Vector3 Perpendicular(Vector3 n) =>
            (n * (Math.Abs(n.X) > 0.9 ? Vector3.YAxis : Vector3.XAxis)).GetNormalizedCopy();

        Vector3 Side => Normal * mReference;

        public Vector3 EvaluateTangent(double t) => Side * Math.Cos(t) - mReference * Math.Sin(t);

        double AngleOf(Vector3 p) => Math.Atan2((p - Centre) % Side, (p - Centre) % mReference);

        /// <summary>
        /// Points from start to end (both included) anticlockwise about the normal; a full circle
        /// when they are one point.
        /// </summary>
        internal List<Vector3> Sample(Vector3 start, Vector3 end)
        {
            double a0 = AngleOf(start), sweep = AngleOf(end) - a0;
            while (sweep <= 1e-9)
                sweep += 2 * Math.PI;
            int n = (int)Math.Ceiling(sweep / (2 * Math.PI) * CircleSegments - 1e-9);
            List<Vector3> points = new List<Vector3> { start };
            for (int i = 1; i < n; i++)
            {
                double a = a0 + sweep * i / n;
                points.Add(Centre + (mReference * Math.Cos(a) + Side * Math.Sin(a)) * Radius);
            }
            points.Add(end);
            return points;
        }

        internal override Curve Clone() => (Curve)MemberwiseClone();

        internal override void Transform(Matrix4 m)
        {
            Vector3 reference = m.Matrix3 * mReference;
            Radius *= reference.Length();
            Centre = m * Centre;
            Normal = Surface.TransformNormal(m, Normal);
            mReference = (reference - Normal * (reference % Normal)).GetNormalizedCopy();
        }

        internal override double DistanceTo(Vector3 p)
        {
            Vector3 offset = p - Centre;
            double height = offset % Normal;
            double across = (offset - Normal * height).Length() - Radius;
            return Math.Sqrt(across * across + height * height);
        }
    }
}
