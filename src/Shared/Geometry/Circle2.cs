using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// A circle in the plane.
    /// </summary>
    [Serializable]
    public class Circle2
    {
        Vector2 mCentre;
        double mRadius;

        public Circle2(Vector2 centre, double radius)
        {
            mCentre = centre;
            mRadius = radius;
        }

        /// <summary>
        /// The 0, 1 or 2 points where the line crosses or touches the circle.
        /// </summary>
        public Vector2[] IntersectionWith(Line2 line)
        {
            // Solve |p + t d - c| = r for t.
            Vector2 d = line.Direction, f = line.Point - mCentre;
            double a = d.X * d.X + d.Y * d.Y, b = 2 * (f.X * d.X + f.Y * d.Y), c = f.X * f.X + f.Y * f.Y - mRadius * mRadius;
            double disc = b * b - 4 * a * c;
            if (disc < 0)
                return new Vector2[0];
            double root = Math.Sqrt(disc);
            if (root == 0)
                return new[] { line.Point + d * (-b / (2 * a)) };
            return new[] { line.Point + d * ((-b - root) / (2 * a)), line.Point + d * ((-b + root) / (2 * a)) };
        }
    }
}
