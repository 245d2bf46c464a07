using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using TALLENEX.Shared.Geometry.Boolean2D;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// Builds solids by moving a face: extrusion, extrusion to a scaled end, revolution and
    /// sweeps along path edges. The input face is left as it is; the solids have straight edges
    /// and planar faces, arcs being sampled.
    /// </summary>
    public static class Sweep
    {
        public static void SweepFace(Face face, Vector3 path, out BrepSolid solid)
        {
            SweepFaceScaledEnd(face, path, 1, out solid);
        }

        /// <summary>
        /// Extrudes the face along the path, scaling the far end about the outer loop's centre.
        /// </summary>
        public static void SweepFaceScaledEnd(Face face, Vector3 path, double endScale, out BrepSolid solid)
        {
            Vector3 normal;
            List<Vector3>[] loops = Section(face, path, out normal);
            Vector3 direction = path.GetNormalizedCopy();
            // The caps face exactly along the path when it is square to the face.
            if (normal == direction)
                normal = direction;
            Vector3 centre = Centre(loops[0]);
            Vertex[][] start = Ring(loops, p => p, null);
            Vertex[][] end = Ring(loops, p => centre + (p - centre) * endScale + path, null);
            solid = new BrepSolid(Loft(new List<Vertex[][]> { start, end }, -normal, normal, false));
        }

        /// <summary>
        /// Revolves the face about the axis by the angle in degrees; 360 closes the solid.
        /// Points on the axis stay single vertices. A face that crosses the axis is cut there
        /// and each side revolved on its own, so that both sides' faces look outward.
        /// </summary>
        public static void RevolveFace(Face face, Vector3 axisPoint, Vector3 axisDirection, double degrees, out BrepSolid solid)
        {
            Vector3 axis = axisDirection.GetNormalizedCopy();
            Vector3 across;
            List<Vector3>[] profile = Section(face, Vector3.Zero, out across);
            across = axis * across;
            double[] offsets = profile.SelectMany(l => l).Select(p => (p - axisPoint) % across).ToArray();
            double reach = profile.SelectMany(l => l).Max(p => (p - axisPoint).Length()) + 1;
            if (offsets.Min() < -Vector3.EqualityTolerance && offsets.Max() > Vector3.EqualityTolerance)
            {
                solid = new BrepSolid();
                foreach (double side in new[] { -reach, reach })
                {
                    List<Vector3> half = new List<Vector3> { axisPoint + axis * -reach, axisPoint + axis * -reach + across * side,
                        axisPoint + axis * reach + across * side, axisPoint + axis * reach };
                    if (side < 0)
                        half.Reverse();
                    foreach (Face part in Clip(ClipType.Intersection, axisPoint, across, axis, profile, new[] { half }))
                    {
                        BrepSolid piece;
                        RevolveFace(part, axisPoint, axis, degrees, out piece);
                        solid.MoveLumps(piece);
                    }
                }
                return;
            }
            Vector3 centre = Centre(profile[0]);
            Vector3 normal;
            List<Vector3>[] loops = Section(face, Math.Sign(degrees) * (axis * (centre - axisPoint)), out normal);
            int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(degrees) / 360 * FaceMaker.CircleSegments));
            bool closed = Math.Abs(degrees) >= 360;
            List<Vertex[][]> rings = new List<Vertex[][]>();
            Matrix4 turn = Matrix4.Identity;
            for (int k = 0; k <= steps; k++)
            {
                turn = Matrix4.RotationAboutAxis(axisPoint, axis, degrees * Math.PI / 180 * k / steps);
                rings.Add(closed && k == steps ? rings[0] : Ring(loops, p => turn * p, k > 0 ? rings[k - 1] : null));
            }
            solid = new BrepSolid(Loft(rings, -normal, turn.Matrix3 * normal, closed));
        }

        /// <summary>
        /// Sweeps the section, which lies in XY at the origin, along each path coedge separately,
        /// one lump each. The section stays square to the path and is mitred where it bends.
        /// </summary>
        public static void SweepAlongPaths(Face face, List<Coedge> path, ref BrepSolid solid)
        {
            Vector3 normal;
            List<Vector3>[] section = Section(face, Vector3.ZAxis, out normal);
            List<Lump> lumps = new List<Lump>();
            foreach (Coedge coedge in path)
            {
                List<Vector3> points = coedge.Sample();
                points.Add(coedge.EndVertex.Position);
                Vector3 along = (points[1] - points[0]).GetNormalizedCopy();
                Vector3 x = Arc.Perpendicular(along), y = along * x;
                List<Vertex[][]> rings = new List<Vertex[][]> { Ring(section, p => points[0] + x * p.X + y * p.Y, null) };
                for (int j = 1; j < points.Count; j++)
                {
                    Vector3 next = j + 1 < points.Count ? (points[j + 1] - points[j]).GetNormalizedCopy() : along;
                    Vector3 mitre = (along + next).GetNormalizedCopy();
                    Vector3 d = along;
                    rings.Add(Ring(Positions(rings[j - 1]), p => p + d * (((points[j] - p) % mitre) / (d % mitre)), null));
                    along = next;
                }
                lumps.Add(Loft(rings, -(points[1] - points[0]).GetNormalizedCopy(), along, false));
            }
            solid = new BrepSolid(lumps.ToArray());
        }

        /// <summary>
        /// The face's sampled loops, turned so that the outer loop runs counter-clockwise and
        /// the holes clockwise about the returned normal, which points to the side of direction.
        /// </summary>
        internal static List<Vector3>[] Section(Face face, Vector3 direction, out Vector3 normal)
        {
            List<Vector3>[] loops = face.LoopList.Select(l => l.Sample()).ToArray();
            normal = Functions.CalculateNormal(loops[0]);
            if (normal % direction < 0)
                normal = -normal;
            for (int i = 0; i < loops.Length; i++)
                if (Functions.CalculateNormal(loops[i]) % normal > 0 != (i == 0))
                    loops[i].Reverse();
            return loops;
        }

        /// <summary>
        /// A boolean of loops in the plane through the origin spanned by the unit vectors x and y,
        /// counter-clockwise loops about x * y counting positive; the regions come back as faces
        /// with that normal.
        /// </summary>
        internal static List<Face> Clip(ClipType operation, Vector3 origin, Vector3 x, Vector3 y, IEnumerable<List<Vector3>> a, IEnumerable<List<Vector3>> b)
        {
            Func<List<Vector3>, Vector2[]> flat = l => l.Select(p => new Vector2((p - origin) % x, (p - origin) % y)).ToArray();
            return Boolean2.Regions(operation, a.Select(flat), b.Select(flat)).Select(r => new FaceMaker().AddFace(x * y,
                r.Select(l => FaceMaker.Vertices(l.Select(p => origin + x * p.X + y * p.Y))).ToArray())).ToList();
        }

        internal static Vector3 Centre(List<Vector3> points) => points.Aggregate(Vector3.Zero, (s, p) => s + p) / points.Count;

        private static List<Vector3>[] Positions(Vertex[][] ring) => ring.Select(l => l.Select(v => v.Position).ToList()).ToArray();

        /// <summary>
        /// New vertices at the mapped points; a point that stays where it was on the previous
        /// ring keeps that ring's vertex.
        /// </summary>
        private static Vertex[][] Ring(List<Vector3>[] loops, Func<Vector3, Vector3> map, Vertex[][] previous)
        {
            return loops.Select((l, i) => l.Select((p, j) =>
                previous != null && previous[i][j].Position == map(p) ? previous[i][j] : new Vertex(map(p))).ToArray()).ToArray();
        }

        /// <summary>
        /// The lump between consecutive rings of section loops: a side face for each segment and
        /// ring step, and caps on the first and last ring unless the rings close on themselves.
        /// </summary>
        private static Lump Loft(List<Vertex[][]> rings, Vector3 startNormal, Vector3 endNormal, bool closed)
        {
            FaceMaker maker = new FaceMaker();
            if (!closed)
            {
                maker.AddFace(startNormal, rings[0].Select(l => l.Reverse().ToArray()).ToArray());
                maker.AddFace(endNormal, rings[rings.Count - 1]);
            }
            for (int k = 0; k + 1 < rings.Count; k++)
                for (int l = 0; l < rings[k].Length; l++)
                {
                    Vertex[] a = rings[k][l], b = rings[k + 1][l];
                    for (int i = 0; i < a.Length; i++)
                    {
                        int j = (i + 1) % a.Length;
                        Vertex[] quad = { a[i], a[j], b[j], b[i] };
                        maker.AddFace(Functions.CalculateNormal(quad.Select(v => v.Position).ToList()), quad);
                    }
                }
            return new Lump(new Shell(maker.Faces.ToArray()));
        }
    }
}
