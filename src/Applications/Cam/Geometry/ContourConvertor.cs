using System;
using TALLENEX.DSTV;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.Boolean2D;

namespace TALLENEX.Applications.Cam.Geometry
{
    /// <summary>
    /// Turns DSTV contours into 2D loops.
    /// </summary>
    public static class ContourConvertor
    {
        /// <summary>
        /// One edge from each point to the next: a line where the point's radius is 0, else the arc of that radius
        /// (positive clockwise, negative counter-clockwise) no longer than a half circle. The closing point, which
        /// repeats the first, starts no edge.
        /// </summary>
        public static Loop2D CreateDstvLoop(DstvContour contour)
        {
            Loop2D loop = new Loop2D();
            for (int i = 0; i + 1 < contour.ContourPoints.Count; ++i)
            {
                DstvContourPoint from = contour.ContourPoints[i];
                Vector2 start = new Vector2(from.X, from.Y);
                Vector2 end = new Vector2(contour.ContourPoints[i + 1].X, contour.ContourPoints[i + 1].Y);
                if (start == end)
                {
                    continue;
                }
                if (from.Radius == 0)
                {
                    loop.Edges.Add(new LineEdge2D(start, end));
                    continue;
                }
                // The centre lies on the chord's perpendicular bisector: to the left of the chord for a
                // counter-clockwise arc, to the right for a clockwise one.
                double radius = Math.Abs(from.Radius);
                Vector2 chord = end - start;
                double halfChord = chord.Length() / 2;
                double offset = Math.Sqrt(Math.Max(0, radius * radius - halfChord * halfChord));
                Vector2 left = new Vector2(-chord.Y, chord.X) * (1 / chord.Length());
                Vector2 centre = start + chord * 0.5 + left * (from.Radius > 0 ? -offset : offset);
                loop.Edges.Add(new ArcEdge2D(start, end, centre, radius, from.Radius > 0));
            }
            return loop;
        }
    }
}
