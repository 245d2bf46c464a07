using System;
using System.Collections.Generic;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// Polygon helpers.
    /// </summary>
    public static class Functions
    {
        /// <summary>
        /// The unit normal of a polygon by the right-hand rule over its point order (Newell's method,
        /// so collinear runs do no harm).
        /// </summary>
        public static Vector3 CalculateNormal(IList<Vector3> points)
        {
            Vector3 sum = Vector3.Zero;
            for (int i = 0; i < points.Count; i++)
                sum += points[i] * points[(i + 1) % points.Count];
            return sum.GetNormalizedCopy();
        }

        /// <summary>
        /// True when the polygon's signed area is negative.
        /// </summary>
        public static bool IsClockwise(Vector2[] polygon) => SignedArea(polygon) < 0;

        internal static double SignedArea(IList<Vector2> polygon)
        {
            double area = 0;
            for (int i = 0; i < polygon.Count; i++)
            {
                Vector2 a = polygon[i], b = polygon[(i + 1) % polygon.Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            return area / 2;
        }
    }
}
