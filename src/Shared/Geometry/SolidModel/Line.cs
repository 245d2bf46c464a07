using System;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// An infinite straight line through a point along a unit direction.
    /// </summary>
    [Serializable]
    public class Line : Curve
    {
        Vector3 mPoint;

        public Vector3 Direction { get; private set; }

        public Line(Vector3 point, Vector3 direction)
        {
            mPoint = point;
            Direction = direction.GetNormalizedCopy();
        }

        /// <summary>
        /// The parameter of the point's projection onto the line (distance from the line's point).
        /// </summary>
        public double NearParameter(Vector3 p) => (p - mPoint) % Direction;

        internal override Curve Clone() => (Curve)MemberwiseClone();

        internal override void Transform(Matrix4 m)
        {
            mPoint = m * mPoint;
            Direction = (m.Matrix3 * Direction).GetNormalizedCopy();
        }

        internal override double DistanceTo(Vector3 p) => (mPoint + Direction * NearParameter(p)).DistanceToPoint(p);
    }
}
