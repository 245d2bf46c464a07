using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// A boundary-represented solid: lumps of shells of faces bounded by loops of coedges on
    /// shared edges and vertices.
    /// </summary>
    [Serializable]
    public class BrepSolid
    {
        public List<Lump> LumpList { get; } = new List<Lump>();

        public BrepSolid(params Lump[] lumps)
        {
            LumpList.AddRange(lumps);
        }

        public IEnumerable<Face> FaceList => LumpList.SelectMany(l => l.ShellList).SelectMany(s => s.FaceList).Distinct();

        public IEnumerable<Edge> EdgeList => FaceList.SelectMany(f => f.EdgeList).Distinct();

        public IEnumerable<Vertex> VertexList => EdgeList.SelectMany(e => new[] { e.StartVertex, e.EndVertex }).Distinct();

        /// <summary>
        /// True when every edge has both its forward and its reversed coedge.
        /// </summary>
        public bool IsClosed => EdgeList.All(e => e.ForwardCoedge != null && e.ReversedCoedge != null);

        public void AddLump(Lump l) => LumpList.Add(l);

        /// <summary>
        /// Adds the face to the last shell, creating a lump and shell when there is none.
        /// </summary>
        public void AddFace(Face f)
        {
            if (LumpList.Count == 0)
                LumpList.Add(new Lump(new Shell()));
            LumpList.Last().ShellList.Last().FaceList.Add(f);
        }

        /// <summary>
        /// Takes over the lumps of the other solid, which is left empty.
        /// </summary>
        public void MoveLumps(BrepSolid from)
        {
            LumpList.AddRange(from.LumpList);
            from.LumpList.Clear();
        }

        public BrepSolid Clone()
        {
            Dictionary<object, object> map = new Dictionary<object, object>();
            return new BrepSolid(LumpList.Select(l => l.Clone(map)).ToArray());
        }

        /// <summary>
        /// The copy of an item made once per deep copy, so shared vertices and edges stay shared.
        /// </summary>
        internal static T Copy<T>(Dictionary<object, object> map, T item, Func<T> make) where T : class
        {
            if (!map.TryGetValue(item, out object copy))
                map[item] = copy = make();
            return (T)copy;
        }

        /// <summary>
        /// Moves the solid in place: vertices, surfaces and curves.
        /// </summary>
        public void Transform(Matrix4 m) => Face.Transform(FaceList.ToList(), m);

        public void TransformLocalToGlobal(CoordinateSystem cs) => Transform(cs);

        public void TransformLocalToGlobal(Matrix4 m) => Transform(m);

        public void TransformGlobalToLocal(CoordinateSystem cs)
        {
            ((Matrix4)cs).GetInverseAffine(out Matrix4 inverse);
            Transform(inverse);
        }

        public void CompactMemoryUsage()
        {
            LumpList.TrimExcess();
            foreach (Face f in FaceList)
                f.LoopList.TrimExcess();
        }

        /// <summary>
        /// The box round the vertices placed by m.
        /// </summary>
        public Box GetBoundingBox(Matrix4 m)
        {
            Box box = new Box();
            foreach (Vertex v in VertexList)
                box.Expand(m * v.Position);
            return box;
        }

        /// <summary>
        /// Appends the triangles of all faces (see Face.Tessellate).
        /// </summary>
        public void Tessellate(List<Vector3> corners, List<Vector3> normals)
        {
            foreach (Face f in FaceList)
                f.Tessellate(corners, normals);
        }
    }
}
