using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// A bounded piece of a surface; loop 0 is the outer loop, the others are holes. The surface
    /// may be null.
    /// </summary>
    [Serializable]
    public class Face
    {
        public Surface Surface { get; set; }
        public List<Loop> LoopList { get; } = new List<Loop>();

        public Face(Surface surface, params Loop[] loops)
        {
            Surface = surface;
            LoopList.AddRange(loops);
        }

        internal IEnumerable<Edge> EdgeList => LoopList.SelectMany(l => l.CoedgeList).Select(c => c.Edge).Distinct();

        public IEnumerable<Vertex> VertexList => EdgeList.SelectMany(e => new[] { e.StartVertex, e.EndVertex }).Distinct();

        public Loop AddLoop()
        {
            Loop loop = new Loop();
            LoopList.Add(loop);
            return loop;
        }

        /// <summary>
        /// A deep copy of the face alone: its loops, edges, vertices and surface.
        /// </summary>
        public Face Clone() => Clone(new Dictionary<object, object>());

        internal Face Clone(Dictionary<object, object> map) =>
            new Face(Surface?.Clone(), LoopList.Select(l => l.Clone(map)).ToArray());

        /// <summary>
        /// Moves the face in place: its vertices, edge curves and surface.
        /// </summary>
        public void Transform(Matrix4 m) => Transform(new[] { this }, m);

        public void TransformLocalToGlobal(CoordinateSystem cs) => Transform(cs);

        internal static void Transform(IEnumerable<Face> faces, Matrix4 m)
        {
            foreach (Vertex v in faces.SelectMany(f => f.VertexList).Distinct())
                v.Position = m * v.Position;
            foreach (Edge e in faces.SelectMany(f => f.EdgeList).Distinct().Where(e => e.Curve != null))
                e.Curve.Transform(m);
            foreach (Face f in faces.Where(f => f.Surface != null))
                f.Surface.Transform(m);
        }

        /// <summary>
        /// Appends the face's triangles: three corners each, and the surface normal at each corner.
        /// A cone face with two loops becomes the strip between them; other faces are triangulated
        /// from their loops (holes included) on their plane.
        /// </summary>
        public void Tessellate(List<Vector3> corners, List<Vector3> normals)
        {
            List<List<Vector3>> loops = LoopList.Select(l => l.Sample()).Where(l => l.Count > 0).ToList();
            if (loops.Count == 0)
                return;
            int first = corners.Count;
            Vector3 normal = Surface is Plane ? ((Plane)Surface).Normal.GetNormalizedCopy() : Functions.CalculateNormal(loops[0]);
            if (Surface is Cone && loops.Count == 2)
                corners.AddRange(Tessellation.Strip(loops[0], loops[1], (Cone)Surface));
            else
                corners.AddRange(Tessellation.Triangulate(loops, normal));
            for (int i = first; i < corners.Count; i++)
                normals.Add(Surface is Cone ? ((Cone)Surface).NormalAt(corners[i]) : normal);
        }
    }
}
