using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// Four components: a matrix column, or an axis and angle as VRML writes rotations.
    /// </summary>
    [Serializable]
    public struct Vector4
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double W { get; set; }

        public Vector4(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Vector4(double[] xyzw) : this(xyzw[0], xyzw[1], xyzw[2], xyzw[3]) { }
    }
}
