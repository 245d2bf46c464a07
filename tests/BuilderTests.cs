/*
 * Checks the 2D boolean operations and the B-rep builders (sweep, revolve, drill, subtract) on
 * small shapes whose area or volume can be worked out by hand. Square and Plate make the inputs,
 * and Area and Volume measure the outputs. Polygon gives the area of the 32-segment polygon the
 * builders use in place of a circle, so the expected values allow for that faceting instead of
 * using πr².
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TALLENEX.Applications.Cam._3DTools;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.Boolean2D;
using TALLENEX.Shared.Geometry.SolidModel;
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
            // The tests take Math.Abs of this sum to remove the sign that the overall winding
            // gives.
            return loops.Sum(loop => Functions.SignedArea(loop.Vertices.Select(v => v.Position).ToList()));
        }

        [Fact]
        public void Subtract_LeavesTheDifference_AndIntersectFailsWhenDisjoint()
        {
            Loop2[] result = null;
            // The second square overhangs three sides and removes the band from y 6 to 10, leaving
            // 10 by 6 = 60.
            Assert.Equal(Boolean2.Result.Success, Boolean2.Subtract(Square(0, 0, 10, 10), Square(-1, 6, 11, 11), ref result));
            Assert.Equal(60, Math.Abs(Area(result)), 6);

            Assert.Equal(Boolean2.Result.Success, Boolean2.Subtract(Square(0, 0, 10, 10), Square(4, 4, 6, 6), ref result));
            // A hole inside gives two loops, the outer square and the hole; the area is 100 - 4 =
            // 96 because the hole counts negative.
            Assert.Equal(2, result.Length);
            Assert.Equal(96, Math.Abs(Area(result)), 6);

            Assert.NotEqual(Boolean2.Result.Success, Boolean2.Intersect(Square(0, 0, 1, 1), Square(5, 5, 6, 6), ref result));
            Assert.Empty(result);
        }
    }

    public class SolidBuilderTests
    {
        // Divergence theorem over the planar faces: each loop adds the cone from the origin.
        private static double Volume(BrepSolid solid)
        {
            double volume = 0;
            foreach (Loop loop in solid.FaceList.SelectMany(f => f.LoopList))
            {
                // Each fan triangle p[0], p[i], p[i+1] adds a sixth of its corners' triple
                // product, the signed volume of its tetrahedron with the origin. Over a closed
                // surface with outward loops these sum to the enclosed volume, and the fan works
                // for non-convex planar loops too.
                var p = loop.Sample();
                for (int i = 1; i + 1 < p.Count; ++i)
                    volume += p[0] % (p[i] * p[i + 1]) / 6;
            }
            return volume;
        }

        // Area of a regular polygon with the builders' 32 segments on radius r.
        private static double Polygon(double r) => 16 * r * r * Math.Sin(Math.PI / 16);

        private static BrepSolid Plate()
        {
            // A 10 by 10 face centred on (5, 5, 0) spans 0 to 10; swept 1 along z, it gives a
            // volume of 100.
            Construct.MakeRectangleFace(new Vector3(5, 5, 0), 10, 10, out Face face);
            Sweep.SweepFace(face, Vector3.ZAxis, out BrepSolid plate);
            return plate;
        }

        [Fact]
        public void SweepFace_MakesAClosedPrismWithCapsAlongThePath_WhicheverWayTheFaceLooks()
        {
            Construct.MakeRectangleFace(4, 2, out Face face);
            foreach (Vector3 path in new[] { new Vector3(0, 0, 3), new Vector3(0, 0, -3) })
            {
                Sweep.SweepFace(face, path, out BrepSolid solid);
                Assert.Equal(6, solid.FaceList.Count());
                Assert.True(solid.IsClosed);
                Assert.Equal(24, Volume(solid), 9);
                // Exactly one face, the far cap, has its normal along the path.
                Assert.Single(solid.FaceList, f => ((Plane)f.Surface).Normal == path.GetNormalizedCopy());
            }
            // The same face serves both sweeps and is left untouched: it stays at z 0 with no edge
            // paired to a reversed coedge.
            Assert.All(face.VertexList, v => Assert.Equal(0, v.Position.Z));
            Assert.All(face.LoopList[0].CoedgeList, c => Assert.Null(c.Edge.ReversedCoedge));
        }

        [Fact]
        public void RevolveFace_ClosesAFullTurn_AndRevolvesEachSideOfACrossedAxis()
        {
            Construct.MakeRectangleFace(new Vector3(1.5, 0.5, 0), 1, 1, out Face ring);
            // The 1 by 1 square spans x 1 to 2. Turned about y in 32 segments, it gives 32 × 4 =
            // 128 faces and a volume of 16 sin(π/16)(2² - 1²) × 1, about 9.36, against 3π for a
            // true ring.
            Sweep.RevolveFace(ring, Vector3.Zero, Vector3.YAxis, 360, out BrepSolid solid);
            Assert.True(solid.IsClosed);
            Assert.Equal(32 * 4, solid.FaceList.Count());
            Assert.Equal(1.5 * 32 * Math.Sin(Math.PI / 16), Volume(solid), 9);

            // An annulus turned half round a diameter crosses the axis: a sphere shell.
            Construct.MakeCircleHollowFace(1, 0.1, out Face annulus);
            // 0.729 is 0.9 cubed, so the expected value is a shell between radii 0.9 and 1; a
            // precision of one decimal allows for the faceting.
            Sweep.RevolveFace(annulus, Vector3.Zero, Vector3.YAxis, 180, out solid);
            Assert.True(solid.IsClosed);
            Assert.Equal(4 * Math.PI / 3 * (1 - 0.729), Volume(solid), 1);
        }

        [Fact]
        public void DrillHole_CutsRoundHolesAndSlotsThroughThePlate_AndFailsWhenItMisses()
        {
            BrepSolid plate = Plate();
            var entry = new Drill.Hole(Drill.Hole.HoleShape.Round, new Vector3(3, 3, -1), Vector3.ZAxis, 1);
            // The entry lies below the plate and the exit above it, pointing back down; the hole
            // adds 32 wall faces to the 6, and the top and bottom each gain a hole loop.
            Assert.True(Drill.DrillHole(plate, entry, new Drill.Hole(Drill.Hole.HoleShape.Round, new Vector3(3, 3, 2), -Vector3.ZAxis, 1), false));
            Assert.True(plate.IsClosed);
            Assert.Equal(6 + 32, plate.FaceList.Count());
            Assert.Equal(2, plate.FaceList.Count(f => f.LoopList.Count == 2));
            // Polygon(1) is 16 sin(π/16), about 3.121, the area of the 32-segment circle.
            Assert.Equal(100 - Polygon(1), Volume(plate), 9);

            foreach (var shape in new[] { Drill.Hole.HoleShape.Round, Drill.Hole.HoleShape.Slotted })
            {
                plate = Plate();
                // Only a has a slot vector. The expected removal is 8, the 4 by 2 rectangle the
                // slot vector sweeps, plus a full 32-segment circle for the round shape.
                var a = new Drill.Hole(shape, new Vector3(5, 7, 0), Vector3.ZAxis, 1) { SlotVector = new Vector3(4, 0, 0) };
                var b = new Drill.Hole(shape, new Vector3(5, 7, 1), Vector3.ZAxis, 1);
                Assert.True(Drill.DrillHole(plate, a, b, false));
                Assert.True(plate.IsClosed);
                Assert.Equal(100 - 8 - (shape == Drill.Hole.HoleShape.Round ? Polygon(1) : 0), Volume(plate), 9);
            }

            // The plate from the last loop is reused here; a hole at x 20 lies outside its 0 to 10
            // span.
            Assert.False(Drill.DrillHole(plate, new Drill.Hole(Drill.Hole.HoleShape.Round, new Vector3(20, 5, 0), Vector3.ZAxis, 1),
                new Drill.Hole(Drill.Hole.HoleShape.Round, new Vector3(20, 5, 1), Vector3.ZAxis, 1), false));
        }

        [Fact]
        public void PerformBREPSubtraction_CutsThroughPrismsOutOfThePlate()
        {
            var cuts = new List<BrepSolid>();
            foreach (Vector3 centre in new[] { new Vector3(5, 5, -5), new Vector3(0, 0, -5) })
            {
                Construct.MakeRectangleFace(centre, 2, 2, out Face face);
                Sweep.SweepFace(face, new Vector3(0, 0, 10), out BrepSolid cut);
                cuts.Add(cut);
            }
            BrepSolid plate = BREP_Boolean_Subtract.PerformBREPSubtraction(Plate(), cuts);
            Assert.True(plate.IsClosed);
            // The centred 2 by 2 prism removes 4, and the one at the origin overlaps only a 1 by 1
            // by 1 quarter, so the volume is 100 - 4 - 1 = 95.
            Assert.Equal(100 - 4 - 1, Volume(plate), 6);
            // Only the centred prism leaves inner loops, one on the top and one on the bottom; the
            // corner cut only notches the outline.
            Assert.Equal(2, plate.FaceList.Count(f => f.LoopList.Count == 2));
        }
    }
}
