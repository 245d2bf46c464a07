using System;
using TALLENEX.Shared.Geometry.Boolean2D;

namespace TALLENEX.Applications.StruWalker.Controls.AWS
{
    /// <summary>
    /// Tidies loops made from DSTV contours.
    /// </summary>
    public static class DstvPlateOrientation
    {
        private const double Tolerance = 0.01;

        /// <summary>
        /// Joins arcs that follow one another (the last edge also follows the first) with the same centre, radius and
        /// direction into one arc, so a circle written as two half circles becomes one full arc.
        /// </summary>
        public static void RemoveRedundantArcs(Loop2D loop)
        {
            for (int i = 0; loop.Edges.Count > 1 && i < loop.Edges.Count; )
            {
                int next = (i + 1) % loop.Edges.Count;
                ArcEdge2D first = loop.Edges[i] as ArcEdge2D;
                ArcEdge2D second = loop.Edges[next] as ArcEdge2D;
                if (first == null || second == null || (first.Centre - second.Centre).Length() > Tolerance
                    || Math.Abs(first.Radius - second.Radius) > Tolerance || first.Clockwise != second.Clockwise)
                {
                    ++i;
                    continue;
                }
                // When the last edge joins the first, the joined arc takes the first's place.
                loop.Edges[Math.Min(i, next)] = new ArcEdge2D(first.Start, second.End, first.Centre, first.Radius, first.Clockwise);
                loop.Edges.RemoveAt(Math.Max(i, next));
            }
        }
    }
}
