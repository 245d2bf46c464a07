using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// A 3x3 matrix acting on column vectors: A * B applies B first.
    /// </summary>
    [Serializable]
    public struct Matrix3
    {
        double m11, m12, m13, m21, m22, m23, m31, m32, m33;

        public static Matrix3 Identity => AxesRotation(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis);

        public Vector3 Column1
        {
            get { return new Vector3(m11, m21, m31); }
            set { m11 = value.X; m21 = value.Y; m31 = value.Z; }
        }

        public Vector3 Column2
        {
            get { return new Vector3(m12, m22, m32); }
            set { m12 = value.X; m22 = value.Y; m32 = value.Z; }
        }

        public Vector3 Column3
        {
            get { return new Vector3(m13, m23, m33); }
            set { m13 = value.X; m23 = value.Y; m33 = value.Z; }
        }

        /// <summary>
        /// The matrix whose columns are the given axes: it takes local coordinates to global ones.
        /// </summary>
        public static Matrix3 AxesRotation(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis) =>
            new Matrix3 { Column1 = xAxis, Column2 = yAxis, Column3 = zAxis };

        /// <summary>
        /// Right-handed rotation about a unit axis.
        /// </summary>
        public static Matrix3 AxisAngleRotation(Vector3 axis, double radians)
        {
            double c = Math.Cos(radians), s = Math.Sin(radians), t = 1 - c;
            double x = axis.X, y = axis.Y, z = axis.Z;
            return AxesRotation(
                new Vector3(t * x * x + c, t * x * y + s * z, t * x * z - s * y),
                new Vector3(t * x * y - s * z, t * y * y + c, t * y * z + s * x),
                new Vector3(t * x * z + s * y, t * y * z - s * x, t * z * z + c));
        }

        public static Matrix3 XRotation(double radians) => AxisAngleRotation(Vector3.XAxis, radians);

        public static Matrix3 ZRotation(double radians) => AxisAngleRotation(Vector3.ZAxis, radians);

        public double Determinant() =>
            m11 * (m22 * m33 - m23 * m32) - m12 * (m21 * m33 - m23 * m31) + m13 * (m21 * m32 - m22 * m31);

        /// <summary>
        /// False, with a zero inverse, when the matrix is singular.
        /// </summary>
        public bool GetInverse(out Matrix3 inverse)
        {
            inverse = new Matrix3();
            double det = Determinant();
            if (Math.Abs(det) < 1e-15)
                return false;
            // The rows of the inverse are the cross products of the columns, over the determinant.
            Vector3 r1 = Column2 * Column3, r2 = Column3 * Column1, r3 = Column1 * Column2;
            inverse = AxesRotation(r1, r2, r3).Transposed() * (1 / det);
            return true;
        }

        public Matrix3 Transposed() =>
            new Matrix3 { Column1 = new Vector3(m11, m12, m13), Column2 = new Vector3(m21, m22, m23), Column3 = new Vector3(m31, m32, m33) };

        public static Matrix3 operator *(Matrix3 m, double s) =>
            AxesRotation(m.Column1 * s, m.Column2 * s, m.Column3 * s);

        public static Vector3 operator *(Matrix3 m, Vector3 v) =>
            new Vector3(m.m11 * v.X + m.m12 * v.Y + m.m13 * v.Z,
                        m.m21 * v.X + m.m22 * v.Y + m.m23 * v.Z,
                        m.m31 * v.X + m.m32 * v.Y + m.m33 * v.Z);

        public static Matrix3 operator *(Matrix3 a, Matrix3 b) =>
            AxesRotation(a * b.Column1, a * b.Column2, a * b.Column3);
    }
}
