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
            return Run(Clipper.Difference(Paths(a), Paths(b), FillRule.NonZero, Precision), ref result);
        }

        public static Result Intersect(Loop2 a, Loop2 b, ref Loop2[] result)
        {
            return Run(Clipper.Intersect(Paths(a), Paths(b), FillRule.NonZero, Precision), ref result);
        }

        private static PathsD Paths(Loop2 loop)
        {
            return new PathsD { new PathD(loop.Vertices.Select(v => new PointD(v.Position.X, v.Position.Y))) };
        }

        private static Result Run(PathsD paths, ref Loop2[] result)
        {
            result = paths.Select(p => Loop2.From2DPositions(true, p.Select(pt => new Vector2(pt.x, pt.y)).ToArray())).ToArray();
            return result.Length > 0 ? Result.Success : Result.Empty;
        }
    }
}
