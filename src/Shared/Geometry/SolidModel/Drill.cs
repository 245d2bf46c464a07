using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// Drills round holes and slots through planar solids.
    /// </summary>
    public static class Drill
    {
        /// <summary>
        /// One end of a hole: its centre, direction and radius. A slot vector, the full straight
        /// length of a slot, makes a round hole a slot with round ends; a slotted hole is the
        /// rectangle of the slot vector's length and twice the radius.
        /// </summary>
        public class Hole
        {
            public enum HoleShape { Round, Slotted }

            internal HoleShape Shape { get; }
            public Vector3 Centre { get; }
            public Vector3 Normal { get; }
            internal double Radius { get; }
            public Vector3 SlotVector { get; set; }

            public Hole(HoleShape shape, Vector3 centre, Vector3 normal, double radius)
            {
                Shape = shape;
                Centre = centre;
                Normal = normal;
                Radius = radius;
            }

            /// <summary>
            /// The outline as points (along u, along v) about the centre, counter-clockwise, u
            /// running along the slot.
            /// </summary>
            internal List<Vector2> Outline(double slotLength)
            {
                double half = slotLength / 2, r = Radius;
                if (Shape == HoleShape.Slotted)
                    return new List<Vector2> { new Vector2(-half, -r), new Vector2(half, -r), new Vector2(half, r), new Vector2(-half, r) };
                int n = FaceMaker.CircleSegments / 2;
                List<Vector2> points = new List<Vector2>();
                for (int k = 0; k <= 2 * n + 1; k++)
                {
                    double a = Math.PI * ((k <= n ? k : k - 1) / (double)n - 0.5);
                    points.Add(new Vector2((k <= n ? half : -half) + r * Math.Cos(a), r * Math.Sin(a)));
                }
                return points.Where((p, i) => p != points[(i + 1) % points.Count]).ToList();
            }
        }

        /// <summary>
        /// Cuts a hole along the line from the entry centre to the exit centre, sized by the
        /// entry, through the planar faces that line crosses nearest to each centre: each gets
        /// the hole as an inner loop, joined by wall faces. The solid changes in place. False
        /// when the line does not cross two faces.
        /// </summary>
        /// <param name="unused">False at every call site; it changes nothing.</param>
        public static bool DrillHole(BrepSolid solid, Hole entry, Hole exit, bool unused)
        {
            Vector3 axis = exit.Centre - entry.Centre;
            double length = axis.Length();
            axis /= length;
            List<Tuple<Face, double>> crossed = solid.FaceList.Select(f => Tuple.Create(f, Crossing(f, entry.Centre, axis)))
                .Where(c => !double.IsNaN(c.Item2)).ToList();
            if (crossed.Count < 2)
                return false;
            Face first = crossed.OrderBy(c => Math.Abs(c.Item2)).First().Item1;
            Face last = crossed.OrderBy(c => Math.Abs(c.Item2 - length)).First().Item1;
            if (first == last)
                return false;

            Vector3 slot = entry.SlotVector - axis * (entry.SlotVector % axis);
            Vector3 u = slot.LengthSquared() > 0 ? slot.GetNormalizedCopy() : Arc.Perpendicular(axis), v = axis * u;
            List<Vector3> outline = entry.Outline(slot.Length()).Select(p => entry.Centre + u * p.X + v * p.Y).ToList();
            FaceMaker maker = new FaceMaker();
            Vertex[] inner = Cut(maker, first, outline, axis), outer = Cut(maker, last, outline, axis);
            for (int i = 0; i < inner.Length; i++)
            {
                int j = (i + 1) % inner.Length;
                Vertex[] wall = { inner[j], inner[i], outer[i], outer[j] };
                maker.AddFace(Functions.CalculateNormal(wall.Select(w => w.Position).ToList()), wall);
            }
            solid.LumpList.SelectMany(l => l.ShellList).First(s => s.FaceList.Contains(first)).FaceList.AddRange(maker.Faces);
            return true;
        }

        /// <summary>
        /// Where the line crosses the planar face inside its outer loop, as a distance along the
        /// line; NaN when it misses.
        /// </summary>
        private static double Crossing(Face face, Vector3 point, Vector3 direction)
        {
            Plane plane = face.Surface as Plane;
            if (plane == null || Math.Abs(plane.Normal % direction) < 1e-9)
                return double.NaN;
            plane.GetIntersection(new Ray(point, direction), out Vector3 hit, out double t);
            Vector3 u = Arc.Perpendicular(plane.Normal), v = plane.Normal * u;
            List<Vector3> loop = face.LoopList[0].Sample();
            bool inside = false;
            for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
            {
                double yi = (loop[i] - hit) % v, yj = (loop[j] - hit) % v;
                if (yi > 0 != yj > 0 && 0 < (loop[i] - hit) % u + ((loop[j] - loop[i]) % u) * yi / (yi - yj))
                    inside = !inside;
            }
            return inside ? t : double.NaN;
        }

        /// <summary>
        /// Projects the outline along the axis onto the face and adds it there as a hole loop,
        /// wound against the face's outer loop. Returns the hole's vertices in outline order.
        /// </summary>
        private static Vertex[] Cut(FaceMaker maker, Face face, List<Vector3> outline, Vector3 axis)
        {
            Plane plane = (Plane)face.Surface;
            Vertex[] vertices = FaceMaker.Vertices(outline.Select(p => plane.ProjectAlong(p, axis)));
            face.LoopList.Add(new Loop(maker.Coedges(plane.Normal % axis < 0 ? vertices : vertices.Reverse().ToArray())));
            return vertices;
        }
    }
}
