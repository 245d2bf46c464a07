using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// Builds planar faces from loops of vertices. An edge used by two faces is made once: the
    /// first face runs it forward, the second reversed, so the coedges of a closed solid pair up.
    /// </summary>
    internal class FaceMaker
    {
        // Segments of a full circle; arcs and fillets get their share of it.
        internal const int CircleSegments = 32;

        private Dictionary<Tuple<Vertex, Vertex>, Edge> mEdges = new Dictionary<Tuple<Vertex, Vertex>, Edge>();

        public List<Face> Faces { get; } = new List<Face>();

        internal static Vertex[] Vertices(IEnumerable<Vector3> points) => points.Select(p => new Vertex(p)).ToArray();

        /// <summary>
        /// The coedges of a closed loop through the vertices, skipping repeats; null when fewer
        /// than three corners are left. A third use of an edge gets an edge of its own.
        /// </summary>
        public Coedge[] Coedges(IList<Vertex> vertices)
        {
            List<Vertex> vs = vertices.Where((v, i) => v != vertices[(i + 1) % vertices.Count]).ToList();
            if (vs.Count < 3)
                return null;
            Coedge[] coedges = new Coedge[vs.Count];
            for (int i = 0; i < vs.Count; i++)
            {
                Vertex a = vs[i], b = vs[(i + 1) % vs.Count];
                Edge edge;
                if (mEdges.TryGetValue(Tuple.Create(b, a), out edge) && edge.ReversedCoedge == null)
                    coedges[i] = new Coedge(null, edge, Coedge.Direction.Reversed);
                else
                {
                    edge = new Edge(a, b);
                    mEdges[Tuple.Create(a, b)] = edge;
                    coedges[i] = new Coedge(null, edge);
                }
            }
            return coedges;
        }

        /// <summary>
        /// Adds a planar face with the given normal; the first loop is the outer one. A face whose
        /// outer loop collapses (a side on a revolve axis) is left out.
        /// </summary>
        public Face AddFace(Vector3 normal, params IList<Vertex>[] loops)
        {
            Coedge[] outer = Coedges(loops[0]);
            if (outer == null)
                return null;
            Face face = new Face(new Plane(loops[0][0].Position, normal), new Loop(outer));
            face.LoopList.AddRange(loops.Skip(1).Select(Coedges).Where(c => c != null).Select(c => new Loop(c)));
            Faces.Add(face);
            return face;
        }
    }

    /// <summary>
    /// Builds profile faces and loops. Profiles lie in XY with normal +Z, outer loops counter-
    /// clockwise and holes clockwise; circles and fillets are sampled into straight segments.
    /// </summary>
    public static class Construct
    {
        private const int FilletSegments = FaceMaker.CircleSegments / 4;

        public static void MakeCircleFace(double radius, out Face face)
        {
            face = Profile(Circle(radius));
        }

        public static void MakeCircleFace(double radius, Vector3 centre, Vector3 normal, out Face face)
        {
            face = Profile(Circle(radius));
            face.Transform(Matrix4.TranslationMatrix(centre) * Matrix4.RotationMatrix(Vector3.ZAxis.GetRotationTo(normal).GetRotationMatrix()));
        }

        public static void MakeCircleHollowFace(double radius, double thickness, out Face face)
        {
            face = Profile(Circle(radius), Circle(radius - thickness));
        }

        public static void MakeRectangleFace(double xDim, double yDim, out Face face)
        {
            face = Profile(Rectangle(xDim, yDim, 0));
        }

        public static void MakeRectangleFace(Vector3 centre, double xDim, double yDim, out Face face)
        {
            MakeRectangleFace(xDim, yDim, out face);
            face.Transform(Matrix4.TranslationMatrix(centre));
        }

        public static void MakeRectangleHollowFace(double xDim, double yDim, double wall, double innerFillet, double outerFillet, out Face face)
        {
            face = Profile(Rectangle(xDim, yDim, outerFillet), Rectangle(xDim - 2 * wall, yDim - 2 * wall, innerFillet));
        }

        public static void MakeRectangleHollowFace(Vector3 centre, double xDim, double yDim, double wall, out Face face)
        {
            MakeRectangleHollowFace(xDim, yDim, wall, 0, 0, out face);
            face.Transform(Matrix4.TranslationMatrix(centre));
        }

        // In the shapes below a sloped flange, web or leg has its given thickness halfway along
        // it and grows by the slope (a tangent) towards its root.

        public static void MakeIShapeFace(double depth, double width, double flangeT, double webT, double fillet, double flangeEdgeRadius, double flangeSlope, ref Face face)
        {
            double w = width / 2, h = depth / 2, s = webT / 2, dt = flangeSlope * (w - s) / 2;
            face = Profile(Rounded(Mirrored(
                w, -h, 0, w, -h + flangeT - dt, flangeEdgeRadius, s, -h + flangeT + dt, fillet,
                s, h - flangeT - dt, fillet, w, h - flangeT + dt, flangeEdgeRadius, w, h, 0)));
        }

        public static void MakeTShapeFace(double depth, double flangeWidth, double webT, double flangeT, double fillet, double flangeEdgeRadius, double webEdgeRadius, double webSlope, double flangeSlope, ref Face face)
        {
            double w = flangeWidth / 2, h = depth / 2, dt = flangeSlope * (w - webT / 2) / 2, ds = webSlope * (depth - flangeT) / 2;
            face = Profile(Rounded(Mirrored(
                webT / 2 - ds, -h, webEdgeRadius, webT / 2 + ds, h - flangeT - dt, fillet,
                w, h - flangeT + dt, flangeEdgeRadius, w, h, 0)));
        }

        public static void MakeLShapeFace(double depth, double width, double thickness, double fillet, double edgeRadius, double legSlope, ref Face face)
        {
            double w = width / 2, h = depth / 2, dx = legSlope * (width - thickness) / 2, dy = legSlope * (depth - thickness) / 2;
            face = Profile(Rounded(-w, -h, 0, w, -h, 0, w, -h + thickness - dx, edgeRadius,
                -w + thickness + dy, -h + thickness + dx, fillet, -w + thickness - dy, h, edgeRadius, -w, h, 0));
        }

        public static void MakeUShapeFace(double depth, double flangeWidth, double webT, double flangeT, double fillet, double edgeRadius, double flangeSlope, ref Face face)
        {
            double w = flangeWidth / 2, h = depth / 2, dt = flangeSlope * (flangeWidth - webT) / 2;
            face = Profile(Rounded(-w, -h, 0, w, -h, 0, w, -h + flangeT - dt, edgeRadius, -w + webT, -h + flangeT + dt, fillet,
                -w + webT, h - flangeT - dt, fillet, w, h - flangeT + dt, edgeRadius, w, h, 0, -w, h, 0));
        }

        public static void MakeCShapeFace(double depth, double width, double wall, double girth, double internalFillet, out Face face)
        {
            double w = width / 2, h = depth / 2, r = internalFillet, R = r > 0 ? r + wall : 0;
            face = Profile(Rounded(-w, -h, R, w, -h, R, w, -h + girth, 0, w - wall, -h + girth, 0, w - wall, -h + wall, r,
                -w + wall, -h + wall, r, -w + wall, h - wall, r, w - wall, h - wall, r, w - wall, h - girth, 0,
                w, h - girth, 0, w, h, R, -w, h, R));
        }

        public static void MakePolygonFace(Vector3[] points, out Face face)
        {
            face = new FaceMaker().AddFace(Functions.CalculateNormal(points), FaceMaker.Vertices(points));
        }

        public static void MakePolygonLoop(Vector2[] points, ref Loop loop)
        {
            loop = FlatLoop(points);
        }

        /// <summary>
        /// The closed outline of a polyline widened by half the thickness to each side, mitred at
        /// the bends.
        /// </summary>
        public static void MakeThickPolylineLoop(Vector2[] points, double thickness, out Loop loop)
        {
            List<Vector2> right = new List<Vector2>(), left = new List<Vector2>();
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 before = LeftNormal(points[Math.Max(i - 1, 0)], points[Math.Max(i, 1)]);
                Vector2 after = LeftNormal(points[Math.Min(i, points.Length - 2)], points[Math.Min(i + 1, points.Length - 1)]);
                Vector2 mitre = before + after;
                Vector2 offset = mitre * (thickness / 2 / (mitre.X * before.X + mitre.Y * before.Y));
                right.Add(points[i] - offset);
                left.Insert(0, points[i] + offset);
            }
            loop = FlatLoop(right.Concat(left));
        }

        /// <summary>
        /// A loop through the points in order (a repeated point is skipped), its coedges in the
        /// given direction: a reversed loop runs its edges backward.
        /// </summary>
        public static void MakeLineLoop(List<Vector3> points, Coedge.Direction direction, out Loop loop)
        {
            Vertex[] vs = FaceMaker.Vertices(points.Where((p, i) => p != points[(i + 1) % points.Count]));
            List<Coedge> coedges = vs.Select((v, i) => new Coedge(null, new Edge(v, vs[(i + 1) % vs.Length]), direction)).ToList();
            if (direction == Coedge.Direction.Reversed)
                coedges.Reverse();
            loop = new Loop(coedges.ToArray());
        }

        /// <summary>
        /// A closed loop at z = 0 through the points in order.
        /// </summary>
        private static Loop FlatLoop(IEnumerable<Vector2> points)
        {
            return new Loop(new FaceMaker().Coedges(FaceMaker.Vertices(points.Select(p => new Vector3(p, 0)))));
        }

        private static Vector2 LeftNormal(Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            return new Vector2(-d.Y, d.X) * (1 / d.Length());
        }

        /// <summary>
        /// A face in XY from counter-clockwise outlines: the first is the outer loop, the others
        /// are holes and are reversed.
        /// </summary>
        private static Face Profile(params List<Vector2>[] loops)
        {
            return new FaceMaker().AddFace(Vector3.ZAxis, loops.Select((l, i) =>
                FaceMaker.Vertices((i == 0 ? l : l.AsEnumerable().Reverse()).Select(p => new Vector3(p, 0)))).ToArray());
        }

        internal static List<Vector2> Circle(double radius)
        {
            return Enumerable.Range(0, FaceMaker.CircleSegments).Select(i => 2 * Math.PI * i / FaceMaker.CircleSegments)
                .Select(a => new Vector2(radius * Math.Cos(a), radius * Math.Sin(a))).ToList();
        }

        private static List<Vector2> Rectangle(double xDim, double yDim, double fillet)
        {
            double x = xDim / 2, y = yDim / 2;
            return Rounded(-x, -y, fillet, x, -y, fillet, x, y, fillet, -x, y, fillet);
        }

        /// <summary>
        /// Corners given as x, y, radius triples for the right half, running upward, followed by
        /// their mirror image in the Y axis.
        /// </summary>
        private static double[] Mirrored(params double[] right)
        {
            List<double> all = new List<double>(right);
            for (int i = right.Length - 3; i >= 0; i -= 3)
                all.AddRange(new[] { -right[i], right[i + 1], right[i + 2] });
            return all.ToArray();
        }

        /// <summary>
        /// The outline through corners given as x, y, radius triples, each corner with a radius
        /// replaced by a sampled fillet tangent to its two sides.
        /// </summary>
        private static List<Vector2> Rounded(params double[] corners)
        {
            int n = corners.Length / 3;
            Func<int, Vector2> corner = i => new Vector2(corners[(i + n) % n * 3], corners[(i + n) % n * 3 + 1]);
            List<Vector2> points = new List<Vector2>();
            for (int i = 0; i < n; i++)
            {
                Vector2 p = corner(i), a = corner(i - 1) - p, b = corner(i + 1) - p;
                double r = corners[i * 3 + 2];
                if (r <= 0)
                {
                    points.Add(p);
                    continue;
                }
                a = a * (1 / a.Length());
                b = b * (1 / b.Length());
                double half = Math.Acos(a.X * b.X + a.Y * b.Y) / 2;
                Vector2 centre = p + (a + b) * (r / Math.Sin(half) / (a + b).Length());
                Vector2 from = p + a * (r / Math.Tan(half)) - centre, to = p + b * (r / Math.Tan(half)) - centre;
                double start = Math.Atan2(from.Y, from.X), sweep = Math.Atan2(to.Y, to.X) - start;
                sweep -= 2 * Math.PI * Math.Round(sweep / (2 * Math.PI));
                for (int k = 0; k <= FilletSegments; k++)
                {
                    double angle = start + sweep * k / FilletSegments;
                    points.Add(centre + new Vector2(r * Math.Cos(angle), r * Math.Sin(angle)));
                }
            }
            return points;
        }
    }
}
