/*
 * An axis-aligned box that starts undefined and grows by Expand to cover other boxes or points.
 * Its corners and size mean something only once IsDefined is true.
 */
using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// An axis-aligned box; new Box() is empty (not defined).
    /// </summary>
    [Serializable]
    public struct Box
    {
        Vector3 mMin, mMax;
        bool mDefined;

        public Box(Vector3 min, Vector3 max)
        {
            mMin = min;
            mMax = max;
            mDefined = true;
        }

        public bool IsDefined => mDefined;
        public Vector3 MinPoint => mMin;
        public Vector3 MaxPoint => mMax;
        public Vector3 Size => mMax - mMin;

        /// <summary>
        /// Grows the box to hold the other one.
        /// </summary>
        public void Expand(Box other)
        {
            if (!other.mDefined)
                return;
            if (!mDefined)
            {
                // An undefined box takes the other box whole, so its default zero corners never
                // pull the result toward the origin.
                this = other;
                return;
            }
            mMin = new Vector3(Math.Min(mMin.X, other.mMin.X), Math.Min(mMin.Y, other.mMin.Y), Math.Min(mMin.Z, other.mMin.Z));
            mMax = new Vector3(Math.Max(mMax.X, other.mMax.X), Math.Max(mMax.Y, other.mMax.Y), Math.Max(mMax.Z, other.mMax.Z));
        }

        /// <summary>
        /// A point is expanded as a zero-size box: expanding an undefined box by (1,2,3) gives min
        /// = max = (1,2,3).
        /// </summary>
        internal void Expand(Vector3 p) => Expand(new Box(p, p));
    }
}
