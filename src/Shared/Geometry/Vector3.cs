using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// A point or direction in space. '*' is the cross product and '%' the dot product.
    /// </summary>
    [Serializable]
    public struct Vector3
    {
        /// <summary>
        /// Distance under which two computed points or directions count as equal.
        /// </summary>
        public const double EqualityTolerance = 1e-6;

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }

        public Vector3(Vector2 xy, double z) : this(xy.X, xy.Y, z) { }

        public static Vector3 Zero => new Vector3(0, 0, 0);
        public static Vector3 One => new Vector3(1, 1, 1);
        public static Vector3 XAxis => new Vector3(1, 0, 0);
        public static Vector3 YAxis => new Vector3(0, 1, 0);
        public static Vector3 ZAxis => new Vector3(0, 0, 1);

        public double Length() => Math.Sqrt(LengthSquared());

        public double LengthSquared() => X * X + Y * Y + Z * Z;

        /// <summary>
        /// Makes this vector unit length in place; a zero vector stays zero.
        /// </summary>
        public void Normalize()
        { this = GetNormalizedCopy(); }

        public Vector3 GetNormalizedCopy()
        {
            double length = Length();
            return length == 0 ? Zero : this / length;
        }

        public double DistanceToPoint(Vector3 p) => (p - this).Length();

        /// <summary>
        /// The rotation that turns this direction onto the target direction.
        /// </summary>
        public Quaternion GetRotationTo(Vector3 target)
        {
            Vector3 from = GetNormalizedCopy();
            Vector3 to = target.GetNormalizedCopy();
            double cos = from % to;
            if (cos < -1 + 1e-12)
            {
                // Opposite directions: a half turn about any axis normal to 'from'.
                Vector3 axis = from * XAxis;
                if (axis.LengthSquared() < 1e-12)
                    axis = from * YAxis;
                return Quaternion.FromAxisAngle(axis.GetNormalizedCopy(), Math.PI);
            }
            Vector3 cross = from * to;
            return Quaternion.Normalized(1 + cos, cross);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);
        public static Vector3 operator *(Vector3 a, double s) => new Vector3(a.X * s, a.Y * s, a.Z * s);
        public static Vector3 operator *(double s, Vector3 a) => a * s;
        public static Vector3 operator /(Vector3 a, double s) => new Vector3(a.X / s, a.Y / s, a.Z / s);

        /// <summary>
        /// Cross product.
        /// </summary>
        public static Vector3 operator *(Vector3 a, Vector3 b) =>
            new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        /// <summary>
        /// Dot product.
        /// </summary>
        public static double operator %(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        /// <summary>
        /// Points closer than EqualityTolerance are equal, so computed normals compare as expected.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).LengthSquared() <= EqualityTolerance * EqualityTolerance;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => 0;
        public override string ToString() => string.Format("({0}, {1}, {2})", X, Y, Z);
    }
}
