using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// A mesh: vertex positions, polygons as index lists and polylines (edge sections) as index lists.
    /// </summary>
    [Serializable]
    public class FacetedSolid
    {
        /// <summary>
        /// Merge shares vertices at equal positions; MergeCloseVertices also those within
        /// Intersect.DistanceTolerance.
        /// </summary>
        public enum StitchAction { Merge, MergeCloseVertices }

        public List<Vector3> Vertices { get; } = new List<Vector3>();
        public List<List<int>> Faces { get; } = new List<List<int>>();
        public List<List<int>> EdgeSections { get; } = new List<List<int>>();

        public FacetedSolid(List<Vector3> vertices, List<List<int>> faces) : this(vertices, faces, null) { }

        public FacetedSolid(List<Vector3> vertices, List<List<int>> faces, List<List<int>> edgeSections)
        {
            Add(vertices, faces, edgeSections);
        }

        public void Add(List<Vector3> vertices, List<List<int>> faces) => Add(vertices, faces, null);

        /// <summary>
        /// Appends a mesh, shifting its indices past the vertices already held; faces or edge
        /// sections may be null.
        /// </summary>
        public void Add(List<Vector3> vertices, List<List<int>> faces, List<List<int>> edgeSections)
        {
            int offset = Vertices.Count;
            Vertices.AddRange(vertices);
            foreach (List<int> face in faces ?? new List<List<int>>())
                Faces.Add(face.Select(i => i + offset).ToList());
            foreach (List<int> section in edgeSections ?? new List<List<int>>())
                EdgeSections.Add(section.Select(i => i + offset).ToList());
        }

        public void Transform(Matrix4 m)
        {
            for (int i = 0; i < Vertices.Count; i++)
                Vertices[i] = m * Vertices[i];
        }

        public Box GetBoundingBox(Matrix4 m)
        {
            Box box = new Box();
            foreach (Vector3 v in Vertices)
                box.Expand(m * v);
            return box;
        }

        /// <summary>
        /// Stitches the polygons into one planar B-rep lump: vertices merged as the action says,
        /// each edge shared by a forward and a reversed coedge where two polygons meet. Edges of
        /// one polygon only stay unpaired; a third use of an edge gets an edge of its own.
        /// Polygons with fewer than three distinct corners and the edge sections are left out.
        /// </summary>
        public BrepSolid ConvertToBrepSolid(StitchAction action)
        {
            double step = action == StitchAction.MergeCloseVertices ? Intersect.DistanceTolerance : 0;
            Dictionary<Tuple<double, double, double>, Vertex> byPosition = new Dictionary<Tuple<double, double, double>, Vertex>();
            List<Vertex> vertices = new List<Vertex>();
            foreach (Vector3 p in Vertices)
            {
                Tuple<double, double, double> key = step == 0 ? Tuple.Create(p.X, p.Y, p.Z)
                    : Tuple.Create(Math.Round(p.X / step), Math.Round(p.Y / step), Math.Round(p.Z / step));
                if (!byPosition.TryGetValue(key, out Vertex v))
                    byPosition[key] = v = new Vertex(p);
                vertices.Add(v);
            }

            FaceMaker maker = new FaceMaker();
            foreach (List<int> polygon in Faces)
            {
                List<Vertex> corners = polygon.Select(i => vertices[i]).ToList();
                maker.AddFace(Functions.CalculateNormal(corners.Select(v => v.Position).ToList()), corners);
            }
            return new BrepSolid(new Lump(new Shell(maker.Faces.ToArray())));
        }
    }
}
