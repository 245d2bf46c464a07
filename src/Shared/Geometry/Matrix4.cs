/*
 * Stores an affine 4x4 matrix as a 3x3 block, a translation column and a bottom row, and builds it
 * from rotation, scale and translation or splits it back into them. Column1 to Column3 read and
 * write each column together with its bottom-row entry. ToArray and FromArray flatten the matrix
 * to a column-major array, and Transpose and multiplication work on that array before rebuilding.
 * Applying the matrix to a Vector3 uses only the 3x3 block and the translation and ignores the
 * bottom row.
 */
using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// A 4x4 affine matrix acting on column vectors: A * B applies B first, and M * p transforms the
    /// point p (translation included).
    /// </summary>
    [Serializable]
    public struct Matrix4
    {
        Matrix3 mMatrix3;
        Vector3 mTranslation;
        /// <summary>
        /// The bottom row. ComposeMatrix sets m44 to 1 and leaves m41 to m43 at zero, which keeps
        /// the matrix affine, but Transpose can move other values here.
        /// </summary>
        double m41, m42, m43, m44;

        public static Matrix4 Identity => RotationMatrix(Matrix3.Identity);

        /// <summary>
        /// The upper-left 3x3 part.
        /// </summary>
        public Matrix3 Matrix3
        {
            get { return mMatrix3; }
            set { mMatrix3 = value; }
        }

        public Vector3 Translation
        {
            get { return mTranslation; }
            set { mTranslation = value; }
        }

        public Vector4 Column1
        {
            get { return Column(mMatrix3.Column1, m41); }
            // A struct property cannot be passed by ref, so the column is copied into a local,
            // filled by SetColumn and then written back.
            set { Vector3 c = mMatrix3.Column1; SetColumn(ref c, ref m41, value); mMatrix3.Column1 = c; }
        }

        public Vector4 Column2
        {
            get { return Column(mMatrix3.Column2, m42); }
            set { Vector3 c = mMatrix3.Column2; SetColumn(ref c, ref m42, value); mMatrix3.Column2 = c; }
        }

        public Vector4 Column3
        {
            get { return Column(mMatrix3.Column3, m43); }
            set { Vector3 c = mMatrix3.Column3; SetColumn(ref c, ref m43, value); mMatrix3.Column3 = c; }
        }

        public double M44
        {
            get { return m44; }
            set { m44 = value; }
        }

        static Vector4 Column(Vector3 c, double w) => new Vector4(c.X, c.Y, c.Z, w);

        static void SetColumn(ref Vector3 c, ref double w, Vector4 value)
        {
            c = new Vector3(value.X, value.Y, value.Z);
            w = value.W;
        }

        public static Matrix4 TranslationMatrix(Vector3 t) => ComposeMatrix(Matrix3.Identity, Vector3.One, t);

        public static Matrix4 ScaleMatrix(double s) => ScaleMatrix(new Vector3(s, s, s));

        public static Matrix4 ScaleMatrix(Vector3 s) => ComposeMatrix(Matrix3.Identity, s, Vector3.Zero);

        public static Matrix4 RotationMatrix(Matrix3 r) => ComposeMatrix(r, Vector3.One, Vector3.Zero);

        /// <summary>
        /// Right-handed rotation about the line through point along the unit axis.
        /// </summary>
        public static Matrix4 RotationAboutAxis(Vector3 point, Vector3 axis, double radians) =>
            TranslationMatrix(point) * RotationMatrix(Matrix3.AxisAngleRotation(axis, radians)) * TranslationMatrix(-point);

        /// <summary>
        /// Translation * rotation * scale: scales first, then rotates, then moves.
        /// </summary>
        public static Matrix4 ComposeMatrix(Matrix3 rotation, Vector3 scale, Vector3 translation) =>
            new Matrix4
            {
                mMatrix3 = Matrix3.AxesRotation(rotation.Column1 * scale.X, rotation.Column2 * scale.Y, rotation.Column3 * scale.Z),
                mTranslation = translation,
                m44 = 1
            };

        /// <summary>
        /// The inverse of ComposeMatrix. A left-handed (mirroring) matrix gives a negative Z scale, so
        /// that the rotation stays a proper one.
        /// </summary>
        public void DecomposeMatrix(out Matrix3 rotation, out Vector3 translation, out Vector3 scale)
        {
            translation = mTranslation;
            Vector3 c1 = mMatrix3.Column1, c2 = mMatrix3.Column2, c3 = mMatrix3.Column3;
            scale = new Vector3(c1.Length(), c2.Length(), c3.Length());
            // A negative determinant flips the Z scale. For a 3x3 block of diag(2,3,-4), the
            // column lengths are (2,3,4) and the determinant is -24, so the scale becomes (2,3,-4)
            // and the third rotation column becomes (0,0,-4)/-4 = (0,0,1), giving the identity
            // rotation.
            if (mMatrix3.Determinant() < 0)
                scale.Z = -scale.Z;
            rotation = Matrix3.AxesRotation(c1 / scale.X, c2 / scale.Y, c3 / scale.Z);
        }

        /// <summary>
        /// False, with a zero inverse, when the 3x3 part is singular.
        /// </summary>
        public bool GetInverseAffine(out Matrix4 inverse)
        {
            inverse = new Matrix4();
            if (!mMatrix3.GetInverse(out Matrix3 r))
                return false;
            // The matrix maps p to R p + t, so its inverse maps p to R⁻¹ p - R⁻¹ t. With an
            // identity block and translation (1,2,3), the inverse translation is (-1,-2,-3).
            inverse = ComposeMatrix(r, Vector3.One, -(r * mTranslation));
            return true;
        }

        public void Transpose()
        {
            double[] a = ToArray();
            // Swaps each entry below the diagonal with its mirror above, so the bottom row and the
            // translation column trade places.
            for (int row = 0; row < 4; ++row)
                for (int column = 0; column < row; ++column)
                {
                    double t = a[column * 4 + row];
                    a[column * 4 + row] = a[row * 4 + column];
                    a[row * 4 + column] = t;
                }
            this = FromArray(a);
        }

        /// <summary>
        /// The 16 entries column by column.
        /// </summary>
        public double[] ToArray()
        {
            Vector4 c1 = Column1, c2 = Column2, c3 = Column3;
            // Entry (row, column) sits at column*4+row, and the last four entries are the
            // translation followed by m44.
            return new double[] { c1.X, c1.Y, c1.Z, c1.W, c2.X, c2.Y, c2.Z, c2.W, c3.X, c3.Y, c3.Z, c3.W,
                                  mTranslation.X, mTranslation.Y, mTranslation.Z, m44 };
        }

        static Matrix4 FromArray(double[] a) =>
            new Matrix4
            {
                Column1 = new Vector4(a[0], a[1], a[2], a[3]),
                Column2 = new Vector4(a[4], a[5], a[6], a[7]),
                Column3 = new Vector4(a[8], a[9], a[10], a[11]),
                mTranslation = new Vector3(a[12], a[13], a[14]),
                m44 = a[15]
            };

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            double[] x = a.ToArray(), y = b.ToArray(), r = new double[16];
            // The column-major product sums row of a times column of b over all 16 entries, bottom
            // row included, so a * b applies b first.
            for (int column = 0; column < 4; ++column)
                for (int row = 0; row < 4; ++row)
                    for (int k = 0; k < 4; ++k)
                        r[column * 4 + row] += x[k * 4 + row] * y[column * 4 + k];
            return FromArray(r);
        }

        /// <summary>
        /// Treats p as a point with w = 1 and drops the bottom row, so the result is never divided
        /// by any w.
        /// </summary>
        public static Vector3 operator *(Matrix4 m, Vector3 p) => m.mMatrix3 * p + m.mTranslation;
    }
}
