using System;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// The curve an edge lies on.
    /// </summary>
    [Serializable]
    public abstract class Curve
    {
        internal abstract Curve Clone();

        internal abstract void Transform(Matrix4 m);

        internal abstract double DistanceTo(Vector3 p);
    }
}
