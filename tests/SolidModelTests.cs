/*
 * Builds small solids three ways (a faceted mesh stitched into a BrepSolid, a box lump, and faces
 * assembled by hand from loops and edges), then checks the topology, transforms and tessellation
 * they give. CubeQuads and CubeCorners supply a cube mesh, PolygonLoop turns a point list into a
 * closed loop, and Area sums the triangles that a Tessellate call writes. The assertions treat *
 * between two vectors as a cross product and % as a dot product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using Xunit;

namespace StruWalker.Tests
{
    public class SolidModelTests
    {
        /// <summary>
        /// Six quads as indices into CubeCorners, one per cube side. The z = 0 quad runs 0, 2, 3,
        /// 1, that is (0,0,0), (0,1,0), (1,1,0), (1,0,0), so its right-hand normal is -z and points
        /// out of the cube. The z = 1 quad 4, 5, 7, 6 points +z in the same way.
        /// </summary>
        static readonly List<List<int>> CubeQuads = new List<List<int>>
        {
            new List<int> { 0, 2, 3, 1 }, new List<int> { 4, 5, 7, 6 }, new List<int> { 0, 1, 5, 4 },
            new List<int> { 2, 6, 7, 3 }, new List<int> { 0, 4, 6, 2 }, new List<int> { 1, 3, 7, 5 },
        };

        /// <summary>
        /// Corner i takes x from bit 0, y from bit 1 and z from bit 2 of i, so with size 2, corner
        /// 6 (binary 110) is (0, 2, 2).
        /// </summary>
        static List<Vector3> CubeCorners(double size) =>
            Enumerable.Range(0, 8).Select(i => new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1) * size).ToList();

        /// <summary>
        /// Reads the list as consecutive triangles and adds half the length of each triangle's
        /// two-side cross product. A count that is not a multiple of three runs past the end and
        /// throws.
        /// </summary>
        static double Area(List<Vector3> corners)
        {
            double area = 0;
            for (int i = 0; i < corners.Count; i += 3)
                area += ((corners[i + 1] - corners[i]) * (corners[i + 2] - corners[i])).Length() / 2;
            return area;
        }

        /// <summary>
        /// Gives every point its own Vertex and links each to the next, the last back to the first.
        /// A repeated point therefore yields a distinct vertex and a zero-length edge, which the
        /// repeated-corner case below relies on.
        /// </summary>
        static Loop PolygonLoop(params Vector3[] points)
        {
            Vertex[] vertices = points.Select(p => new Vertex(p)).ToArray();
            return new Loop(vertices.Select((v, i) => new Coedge(null, new Edge(v, vertices[(i + 1) % vertices.Length]))).ToArray());
        }

        [Fact]
        public void HasMissingCoedges_FalseOnAStitchedClosedCube_TrueOnAnOpenBox()
        {
            // The full mesh stitches into a solid whose every edge has a coedge on both sides.
            Assert.False(new FacetedSolid(CubeCorners(1), CubeQuads).ConvertToBrepSolid(FacetedSolid.StitchAction.Merge).HasMissingCoedges());
            // Skipping the first quad removes the z = 0 side, leaving four rim edges used by one
            // face only, which HasMissingCoedges reports.
            Assert.True(new FacetedSolid(CubeCorners(1), CubeQuads.Skip(1).ToList()).ConvertToBrepSolid(FacetedSolid.StitchAction.Merge).HasMissingCoedges());
        }

        [Fact]
        public void Stitching_SharesVerticesAndEdges_AndPairsEveryEdgeAcrossTwoFaces()
        {
            // Each quad with its own corners, a little off: only MergeCloseVertices joins them.
            List<Vector3> loose = CubeQuads.SelectMany(q => q.Select(i => CubeCorners(1)[i] + new Vector3(1e-5 * q[0], 0, 0))).ToList();
            // Face f uses its own points 4f to 4f+3, so no index is shared between faces. The
            // shift per quad is 1e-5 times its first cube index: 0, 4e-5, 0, 2e-5, 0 and 1e-5.
            List<List<int>> quads = Enumerable.Range(0, 6).Select(f => Enumerable.Range(4 * f, 4).ToList()).ToList();
            BrepSolid solid = new FacetedSolid(loose, quads).ConvertToBrepSolid(FacetedSolid.StitchAction.MergeCloseVertices);

            // The twenty-four points collapse to the eight cube corners and the twelve cube edges.
            Assert.Equal(8, solid.VertexList.Count());
            Assert.Equal(12, solid.EdgeList.Count());
            Assert.True(solid.IsClosed);
            // Every edge ends up between the loops of two different faces, and its two coedges
            // meet end to start, so the reversed coedge runs the forward one backwards.
            Assert.All(solid.EdgeList, e => Assert.NotSame(e.ForwardCoedge.Loop, e.ReversedCoedge.Loop));
            Assert.All(solid.EdgeList, e => Assert.Same(e.ForwardCoedge.EndVertex, e.ReversedCoedge.StartVertex));
            // The same loose points under plain Merge do not give a closed solid.
            Assert.False(new FacetedSolid(loose, quads).ConvertToBrepSolid(FacetedSolid.StitchAction.Merge).IsClosed);
        }

        [Fact]
        public void Transform_MovesVerticesAndPlanes_AndLeavesTheCloneAlone()
        {
            BrepSolid cube = new BrepSolid(Lump.CreateFromBox(new Box(Vector3.Zero, new Vector3(2, 2, 2))));
            BrepSolid copy = cube.Clone();
            // The matrices act right to left on the box 0..2. Scaling by (1, 2, 3) gives 0..2,
            // 0..4, 0..6. A quarter turn about z maps (x, y) to (-y, x), giving x -4..0 and y
            // 0..2. The shift then adds 10 to x, giving x 6..10, y 0..2, z 0..6.
            cube.Transform(Matrix4.TranslationMatrix(new Vector3(10, 0, 0)) * Matrix4.RotationMatrix(Matrix3.ZRotation(Math.PI / 2)) * Matrix4.ScaleMatrix(new Vector3(1, 2, 3)));

            Box box = cube.GetBoundingBox(Matrix4.Identity);
            // Hence the minimum (6, 0, 0) and the size (4, 2, 6). The clone, taken before the
            // transform, keeps its maximum at (2, 2, 2).
            Assert.True(new Vector3(6, 0, 0) == box.MinPoint);
            Assert.True(new Vector3(4, 2, 6) == box.Size);
            Assert.True(new Vector3(2, 2, 2) == copy.GetBoundingBox(Matrix4.Identity).MaxPoint);
            foreach (Face face in cube.FaceList)
            {
                Plane plane = (Plane)face.Surface;
                // Each face's plane moves with it: normal dot position plus distance stays zero,
                // to nine places, at all of the face's vertices.
                Assert.All(face.VertexList, v => Assert.Equal(0, plane.Normal % v.Position + plane.Distance, 9));
                // (8, 1, 3) is the centre of the moved box, so a positive dot product means each
                // normal still points out of the solid.
                Assert.True(plane.Normal % (face.VertexList.First().Position - new Vector3(8, 1, 3)) > 0);
            }
        }

        [Fact]
        public void PlanarFaceWithAHole_TessellatesToTheAreaBetween_FacingTheNormal_AndRepeatedCornersAreDropped()
        {
            Loop outer = PolygonLoop(new Vector3(0, 0, 5), new Vector3(10, 0, 5), new Vector3(10, 10, 5), new Vector3(0, 10, 5));
            Loop hole = PolygonLoop(new Vector3(2, 2, 5), new Vector3(6, 2, 5), new Vector3(6, 6, 5), new Vector3(2, 6, 5));
            List<Vector3> corners = new List<Vector3>(), normals = new List<Vector3>();
            // The plane with normal +z and distance -5 is z = 5, where both loops lie; the second
            // loop is the hole.
            new Face(new Plane(Vector3.ZAxis, -5), outer, hole).Tessellate(corners, normals);

            // 100 for the outer square less 16 for the hole.
            Assert.Equal(84, Area(corners), 9);
            // Each triangle's cross product must agree with the normal stored for its first
            // corner, so the triangles wind counter-clockwise seen from the normal side.
            for (int i = 0; i < corners.Count; i += 3)
                Assert.True(((corners[i + 1] - corners[i]) * (corners[i + 2] - corners[i])) % normals[i] > 0);

            // A triangle whose corners repeat, as a Graitec weld face has them.
            corners.Clear();
            // The loop repeats (-1, 1) and (-1, -1). Its distinct corners form a triangle with
            // base 2 along x = -1 and height 2 to (1, 0), so its area is 2.
            Loop triangle = PolygonLoop(new Vector3(1, 0, 0), new Vector3(-1, 1, 0), new Vector3(-1, 1, 0), new Vector3(-1, -1, 0), new Vector3(-1, -1, 0));
            new Face(new Plane(Vector3.ZAxis, 0), triangle).Tessellate(corners, normals);
            // The repeated corners still yield exactly the triangle's area.
            Assert.Equal(2, Area(corners), 9);
        }

        [Fact]
        public void CylinderFaceAsBswBuildsIt_TessellatesToItsSideArea_FacingOutwards()
        {
            // As BswImport reads it: two full-circle arc edges (start vertex = end vertex) on a cone
            // of angle 0, one loop used forwards and one backwards.
            Vertex bottom = new Vertex(new Vector3(2, 0, 0)), top = new Vertex(new Vector3(2, 0, 3));
            // Start and end vertex are the same, so each edge is a whole circle of radius 2 around
            // the z axis, at z = 0 and z = 3.
            Edge e1 = new Edge(bottom, bottom, new Arc(Vector3.Zero, Vector3.ZAxis, 2));
            Edge e2 = new Edge(top, top, new Arc(new Vector3(0, 0, 3), Vector3.ZAxis, 2));
            Face face = new Face(new Cone(Vector3.Zero, Vector3.ZAxis, 2, 0));
            face.AddLoop().AddCoedge(e1, Coedge.Direction.Forward);
            face.AddLoop().AddCoedge(e2, Coedge.Direction.Reversed);
            List<Vector3> corners = new List<Vector3>(), normals = new List<Vector3>();
            face.Tessellate(corners, normals);

            // The side area is 2π·2·3 = 12π ≈ 37.70. Flat triangles across the curve cover a
            // little less, so the range allows up to half a percent below that and nothing above.
            Assert.InRange(Area(corners), 0.995 * 2 * Math.PI * 2 * 3, 2 * Math.PI * 2 * 3);
            // The cross product of two sides of each triangle must point the same way as the
            // radial direction from the axis to its first corner, that is, outwards.
            for (int i = 0; i < corners.Count; i += 3)
                Assert.True(((corners[i + 1] - corners[i]) * (corners[i + 2] - corners[i])) % (corners[i] - new Vector3(0, 0, corners[i].Z)) > 0);
        }
    }
}
