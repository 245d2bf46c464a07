using System.Linq;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.Boolean2D;
using Xunit;

namespace StruWalker.Tests
{
    public class Boolean2DTests
    {
        private static Loop2 Square(double x0, double y0, double x1, double y1)
        {
            return Loop2.From2DPositions(true, new[] { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) });
        }

        // Signed area summed over the loops: holes wind the other way and count negative.
        private static double Area(Loop2[] loops)
        {
            double area = 0;
            foreach (Loop2 loop in loops)
            {
                Vector2[] p = loop.Vertices.Select(v => v.Position).ToArray();
                for (int i = 0; i < p.Length; ++i)
                    area += 0.5 * (p[i].X * p[(i + 1) % p.Length].Y - p[(i + 1) % p.Length].X * p[i].Y);
            }
            return area;
        }

        [Fact]
        public void Subtract_LeavesTheDifference_AndIntersectFailsWhenDisjoint()
        {
            Loop2[] result = null;
            Assert.Equal(Boolean2.Result.Success, Boolean2.Subtract(Square(0, 0, 10, 10), Square(-1, 6, 11, 11), ref result));
            Assert.Equal(60, System.Math.Abs(Area(result)), 6);

            Assert.Equal(Boolean2.Result.Success, Boolean2.Subtract(Square(0, 0, 10, 10), Square(4, 4, 6, 6), ref result));
            Assert.Equal(2, result.Length);
            Assert.Equal(96, System.Math.Abs(Area(result)), 6);

            Assert.NotEqual(Boolean2.Result.Success, Boolean2.Intersect(Square(0, 0, 1, 1), Square(5, 5, 6, 6), ref result));
            Assert.Empty(result);
        }
    }
}
