using System;
using System.Collections.Generic;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// A point of the topology, shared by reference between edges.
    /// </summary>
    [Serializable]
    public class Vertex
    {
        public Vector3 Position { get; set; }

        public Vertex(Vector3 position)
        {
            Position = position;
        }

        internal Vertex Clone(Dictionary<object, object> map) => BrepSolid.Copy(map, this, () => new Vertex(Position));
    }
}
