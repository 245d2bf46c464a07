using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// A placement: an origin and three axes, mapping local coordinates to global ones.
    /// </summary>
    [Serializable]
    public class CoordinateSystem
    {
        public Vector3 Origin { get; set; }
        public Vector3 AxisX { get; set; }
        public Vector3 AxisY { get; set; }
        public Vector3 AxisZ { get; set; }

        public CoordinateSystem() : this(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis, Vector3.Zero) { }

        public CoordinateSystem(Vector3 axisX, Vector3 axisY, Vector3 axisZ, Vector3 origin)
        {
            AxisX = axisX;
            AxisY = axisY;
            AxisZ = axisZ;
            Origin = origin;
        }

        /// <summary>
        /// The axes as the columns of a matrix.
        /// </summary>
        public Matrix3 Axes => Matrix3.AxesRotation(AxisX, AxisY, AxisZ);

        public Vector3 PositionLocalToGlobal(Vector3 p) => Axes * p + Origin;

        public Vector3 VectorLocalToGlobal(Vector3 v) => Axes * v;

        /// <summary>
        /// The local-to-global matrix; a null system is the identity.
        /// </summary>
        public static implicit operator Matrix4(CoordinateSystem cs) =>
            cs == null ? Matrix4.Identity : Matrix4.ComposeMatrix(cs.Axes, Vector3.One, cs.Origin);
    }
}
