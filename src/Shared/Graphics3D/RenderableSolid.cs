using System;
using System.Collections.Generic;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;

namespace TALLENEX.Shared.Graphics3D
{
    /// <summary>
    /// A solid as indexed triangles for display and export: one vertex for each distinct position and normal, three
    /// indices per triangle.
    /// </summary>
    public class RenderableSolid
    {
        private readonly List<Vector3> mVertices = new List<Vector3>();
        private readonly List<Vector3> mNormals = new List<Vector3>();
        private readonly List<Vector2> mTexCoords = new List<Vector2>();
        private readonly List<uint> mIndices = new List<uint>();

        /// <summary>
        /// Tessellates the solid's faces (a null solid gives no triangles). A vertex's texture coordinates are its
        /// position on its face's plane.
        /// </summary>
        public RenderableSolid(BrepSolid solid)
        {
            List<Vector3> corners = new List<Vector3>(), normals = new List<Vector3>();
            solid?.Tessellate(corners, normals);
            Dictionary<Tuple<double, double, double, double, double, double>, uint> indexOf = new Dictionary<Tuple<double, double, double, double, double, double>, uint>();
            for (int i = 0; i < corners.Count; i++)
            {
                Vector3 p = corners[i], n = normals[i];
                Tuple<double, double, double, double, double, double> key = Tuple.Create(p.X, p.Y, p.Z, n.X, n.Y, n.Z);
                if (!indexOf.TryGetValue(key, out uint index))
                {
                    indexOf[key] = index = (uint)mVertices.Count;
                    Vector3 u = Arc.Perpendicular(n);
                    mVertices.Add(p);
                    mNormals.Add(n);
                    mTexCoords.Add(new Vector2(p % u, p % (n * u)));
                }
                mIndices.Add(index);
            }
        }

        /// <summary>
        /// A copy of the vertex positions.
        /// </summary>
        public List<Vector3> GetSafeVerticesList()
        {
            return new List<Vector3>(mVertices);
        }

        /// <summary>
        /// A copy of the vertex normals, one per position.
        /// </summary>
        public List<Vector3> GetSafeNormalsList()
        {
            return new List<Vector3>(mNormals);
        }

        /// <summary>
        /// A copy of the texture coordinates, one per position.
        /// </summary>
        public List<Vector2> GetSafeTexCoordsList()
        {
            return new List<Vector2>(mTexCoords);
        }

        /// <summary>
        /// A copy of the vertex indices, three per triangle.
        /// </summary>
        public List<uint> GetSafeIndicesList()
        {
            return new List<uint>(mIndices);
        }
    }
}
