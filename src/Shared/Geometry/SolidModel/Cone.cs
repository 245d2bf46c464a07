using System;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// A cone (a cylinder when the half angle is 0): the radius at the axis point, growing along
    /// the axis by the tangent of the half angle, which is given in degrees.
    /// </summary>
    [Serializable]
    public class Cone : Surface
    {
        Vector3 mAxisPoint, mAxis;
        double mRadius, mHalfAngle;
        bool mReversed;

        public Cone(Vector3 axisPoint, Vector3 axisDirection, double radius, double angle)
        {
            mAxisPoint = axisPoint;
            mAxis = axisDirection.GetNormalizedCopy();
            mRadius = radius;
            mHalfAngle = angle * Math.PI / 180;
        }

        public override void Reverse() => mReversed = !mReversed;

        internal override Surface Clone() => (Surface)MemberwiseClone();

        internal override void Transform(Matrix4 m)
        {
            mRadius *= (m.Matrix3 * Arc.Perpendicular(mAxis)).Length();
            mAxisPoint = m * mAxisPoint;
            mAxis = (m.Matrix3 * mAxis).GetNormalizedCopy();
        }

        internal Vector3 Axis => mAxis;

        /// <summary>
        /// The unit normal at a point of the surface: away from the axis, tilted by the half angle,
        /// and inwards when reversed.
        /// </summary>
        internal Vector3 NormalAt(Vector3 p)
        {
            Vector3 offset = p - mAxisPoint;
            Vector3 radial = (offset - mAxis * (offset % mAxis)).GetNormalizedCopy();
            Vector3 normal = radial * Math.Cos(mHalfAngle) - mAxis * Math.Sin(mHalfAngle);
            return mReversed ? -normal : normal;
        }

        /// <summary>
        /// The point of the axis that loops are wound around.
        /// </summary>
        internal Vector3 AxisPoint => mAxisPoint;
    }
}
