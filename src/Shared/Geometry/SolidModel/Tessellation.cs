using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// Triangles from sampled face loops; each result lists three corners per triangle.
    /// </summary>
    internal static class Tessellation
    {
        /// <summary>
        /// The strip between two loops of a cone face, each triangle turned to face along the
        /// cone's normal.
        /// </summary>
        internal static List<Vector3> Strip(List<Vector3> a, List<Vector3> b, Cone cone)
        {
            // Run both loops the same way round the axis, b starting at the point nearest a's start.
            if (Winding(a, cone) * Winding(b, cone) < 0)
                b = Enumerable.Reverse(b).ToList();
            int start = b.IndexOf(b.OrderBy(p => p.DistanceToPoint(a[0])).First());
            b = b.Skip(start).Concat(b.Take(start)).ToList();

            List<Vector3> corners = new List<Vector3>();
            int n = a.Count, m = b.Count;
            for (int i = 0, j = 0; i < n || j < m;)
            {
                Vector3 a0 = a[i % n], a1 = a[(i + 1) % n], b0 = b[j % m], b1 = b[(j + 1) % m];
                Vector3 third = j == m || (i < n && a1.DistanceToPoint(b0) <= a0.DistanceToPoint(b1)) ? a[++i % n] : b[++j % m];
                Vector3 normal = cone.NormalAt((a0 + b0 + third) / 3);
                corners.AddRange(((third - a0) * (b0 - a0)) % normal >= 0 ? new[] { a0, third, b0 } : new[] { a0, b0, third });
            }
            return corners;
        }

        static double Winding(List<Vector3> loop, Cone cone) =>
            loop.Select((p, i) => ((p - cone.AxisPoint) * (loop[(i + 1) % loop.Count] - cone.AxisPoint)) % cone.Axis).Sum();

        /// <summary>
        /// Triangulates planar loops seen along the normal: the loop of largest area is the outline,
        /// the others are holes, bridged into it before ear clipping. Triangles run anticlockwise
        /// about the normal.
        /// </summary>
        internal static List<Vector3> Triangulate(List<List<Vector3>> loops, Vector3 normal)
        {
            Vector3 u = Arc.Perpendicular(normal), v = normal * u;
            List<Vector3> points = loops.SelectMany(l => l).ToList();
            List<Vector2> flat = points.Select(p => new Vector2(p % u, p % v)).ToList();
            List<List<int>> rings = new List<List<int>>();
            int next = 0;
            foreach (List<Vector3> loop in loops)
            {
                rings.Add(Enumerable.Range(next, loop.Count).ToList());
                next += loop.Count;
            }
            // Outline anticlockwise, holes clockwise.
            List<int> outline = rings.OrderByDescending(r => Math.Abs(Area(r, flat))).First();
            foreach (List<int> ring in rings)
                if (Area(ring, flat) > 0 != (ring == outline))
                    ring.Reverse();

            List<int> polygon = outline;
            List<List<int>> holes = rings.Where(r => r != outline).OrderByDescending(r => r.Max(i => flat[i].X)).ToList();
            while (holes.Count > 0)
            {
                List<int> hole = holes[0];
                holes.RemoveAt(0);
                int m = hole.OrderByDescending(i => flat[i].X).First();
                List<int> blockers = holes.SelectMany(h => Ring(h)).Concat(Ring(hole)).Concat(Ring(polygon)).ToList();
                int at = Enumerable.Range(0, polygon.Count).OrderBy(k => (flat[polygon[k]] - flat[m]).Length())
                    .First(k => Sees(polygon, k, m, flat, blockers));
                int h0 = hole.IndexOf(m);
                polygon.InsertRange(at + 1, hole.Skip(h0).Concat(hole.Take(h0 + 1)).Concat(new[] { polygon[at] }).ToList());
            }
            return Clip(polygon, flat).Select(i => points[i]).ToList();
        }

        /// <summary>
        /// The ring's edges as index pairs, flattened.
        /// </summary>
        static IEnumerable<int> Ring(List<int> ring) => ring.SelectMany((i, k) => new[] { i, ring[(k + 1) % ring.Count] });

        /// <summary>
        /// Whether polygon corner k can be joined to hole point m: the join runs into the corner's
        /// inside angle and crosses no edge (edges at either end do not count).
        /// </summary>
        static bool Sees(List<int> polygon, int k, int m, List<Vector2> flat, List<int> edges)
        {
            int n = polygon.Count, p = polygon[k];
            Vector2 prev = flat[polygon[(k + n - 1) % n]], at = flat[p], after = flat[polygon[(k + 1) % n]], target = flat[m];
            bool left = Cross(prev, at, target) > 0, right = Cross(at, after, target) > 0;
            if (Cross(prev, at, after) >= 0 ? !(left && right) : !(left || right))
                return false;
            for (int e = 0; e < edges.Count; e += 2)
            {
                int c = edges[e], d = edges[e + 1];
                if (c == p || d == p || c == m || d == m)
                    continue;
                if (Cross(at, target, flat[c]) * Cross(at, target, flat[d]) < 0 && Cross(flat[c], flat[d], at) * Cross(flat[c], flat[d], target) < 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Ear clipping of an anticlockwise polygon; corners in a straight line are dropped.
        /// </summary>
        static List<int> Clip(List<int> polygon, List<Vector2> flat)
        {
            List<int> triangles = new List<int>();
            polygon = new List<int>(polygon);
            while (polygon.Count >= 3)
            {
                int n = polygon.Count, ear = -1;
                for (int k = 0; k < n && ear == -1; k++)
                {
                    int a = polygon[(k + n - 1) % n], b = polygon[k], c = polygon[(k + 1) % n];
                    double cross = Cross(flat[a], flat[b], flat[c]);
                    if (Math.Abs(cross) <= 1e-9 * (flat[b] - flat[a]).Length() * (flat[c] - flat[b]).Length())
                    {
                        polygon.RemoveAt(k);
                        ear = -2;
                    }
                    else if (cross > 0 && !polygon.Any(p => p != a && p != b && p != c &&
                        Cross(flat[a], flat[b], flat[p]) >= 0 && Cross(flat[b], flat[c], flat[p]) >= 0 && Cross(flat[c], flat[a], flat[p]) >= 0))
                        ear = k;
                }
                if (ear == -1)
                    break;
                if (ear >= 0)
                {
                    triangles.AddRange(new[] { polygon[(ear + n - 1) % n], polygon[ear], polygon[(ear + 1) % n] });
                    polygon.RemoveAt(ear);
                }
            }
            return triangles;
        }

        static double Cross(Vector2 a, Vector2 b, Vector2 c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        static double Area(List<int> ring, List<Vector2> flat) => Functions.SignedArea(ring.Select(i => flat[i]).ToList());
    }
}
