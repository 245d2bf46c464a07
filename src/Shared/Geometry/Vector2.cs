/*
 * Stores a planar point as two doubles with componentwise add, subtract and scale, and a Euclidean
 * length. Equality compares the length of the difference with a tolerance, and hashing is kept
 * constant to match it.
 */
using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// A point or direction in the plane.
    /// </summary>
    [Serializable]
    public struct Vector2
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Reads only the first two entries, so a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public Vector2(double[] xy) : this(xy[0], xy[1]) { }

        public Vector2(Vector2 v) : this(v.X, v.Y) { }

        public double Length()
        { return Math.Sqrt(X * X + Y * Y); }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator *(Vector2 a, double s) => new Vector2(a.X * s, a.Y * s);

        /// <summary>
        /// Points closer than Vector3.EqualityTolerance are equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).Length() <= Vector3.EqualityTolerance;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public override bool Equals(object o) => o is Vector2 v && this == v;
        /// <summary>
        /// A constant hash keeps any two tolerantly equal vectors in one bucket, at the cost of
        /// linear lookups in hashed collections.
        /// </summary>
        public override int GetHashCode() => 0;
        public override string ToString() => string.Format("({0}, {1})", X, Y);
    }
}
