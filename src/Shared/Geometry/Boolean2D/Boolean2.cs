using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace TALLENEX.Shared.Geometry.Boolean2D
{
    /// <summary>
    /// Boolean operations on closed 2D loops, done by Clipper2. The result loops are the
    /// outlines and holes of the resulting region, holes wound opposite to outlines.
    /// </summary>
    public static class Boolean2
    {
        public enum Result { Success, Empty }

        // Decimal places kept by Clipper2's integer arithmetic.
        private const int Precision = 6;

        public static Result Subtract(Loop2 a, Loop2 b, ref Loop2[] result)
        {
            return Run(Clipper.Difference(Paths(a.Vertices), Paths(b.Vertices), FillRule.NonZero, Precision), ref result);
        }

        public static Result Intersect(Loop2 a, Loop2 b, ref Loop2[] result)
        {
            return Run(Clipper.Intersect(Paths(a.Vertices), Paths(b.Vertices), FillRule.NonZero, Precision), ref result);
        }

        /// <summary>
        /// The regions of a boolean of loops (counter-clockwise ones count positive), each as its
        /// outline followed by its holes.
        /// </summary>
        internal static List<List<Vector2[]>> Regions(ClipType operation, IEnumerable<Vector2[]> a, IEnumerable<Vector2[]> b)
        {
            PolyTreeD tree = new PolyTreeD();
            Clipper.BooleanOp(operation, new PathsD(a.Select(Path)), new PathsD(b.Select(Path)), tree, FillRule.NonZero, Precision);
            List<List<Vector2[]>> regions = new List<List<Vector2[]>>();
            Collect(tree, regions);
            return regions;
        }

        private static void Collect(PolyPathD node, List<List<Vector2[]>> regions)
        {
            foreach (PolyPathD outline in node)
            {
                regions.Add(new[] { outline }.Concat(outline.Cast<PolyPathD>()).Select(p => Points(p.Polygon)).ToList());
                foreach (PolyPathD hole in outline)
                    Collect(hole, regions);
            }
        }

        private static PathsD Paths(IEnumerable<Vertex2> vertices) => new PathsD { Path(vertices.Select(v => v.Position).ToArray()) };

        private static PathD Path(Vector2[] points) => new PathD(points.Select(p => new PointD(p.X, p.Y)));

        private static Vector2[] Points(PathD path) => path.Select(p => new Vector2(p.x, p.y)).ToArray();

        private static Result Run(PathsD paths, ref Loop2[] result)
        {
            result = paths.Select(p => Loop2.From2DPositions(true, Points(p))).ToArray();
            return result.Length > 0 ? Result.Success : Result.Empty;
        }
    }
}
