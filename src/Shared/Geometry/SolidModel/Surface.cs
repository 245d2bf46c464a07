using System;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// The surface a face lies on.
    /// </summary>
    [Serializable]
    public abstract class Surface
    {
        /// <summary>
        /// Flips the surface's orientation.
        /// </summary>
        public abstract void Reverse();

        internal abstract Surface Clone();

        internal abstract void Transform(Matrix4 m);

        /// <summary>
        /// A normal (direction of a plane's normal or an arc's axis) moved by m: the inverse
        /// transpose of its 3x3 part keeps it perpendicular under any scale.
        /// </summary>
        internal static Vector3 TransformNormal(Matrix4 m, Vector3 n)
        {
            m.Matrix3.GetInverse(out Matrix3 inverse);
            return (inverse.Transposed() * n).GetNormalizedCopy();
        }
    }
}
