using System;
using System.Collections.Generic;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// A bounded curve between two vertices (straight when Curve is null), used by at most one
    /// forward and one reversed coedge.
    /// </summary>
    [Serializable]
    public class Edge
    {
        public Vertex StartVertex { get; set; }
        public Vertex EndVertex { get; set; }
        public Curve Curve { get; set; }
        public Coedge ForwardCoedge { get; set; }
        public Coedge ReversedCoedge { get; set; }

        public Edge(Vertex start, Vertex end, Curve curve = null)
        {
            StartVertex = start;
            EndVertex = end;
            Curve = curve;
        }

        /// <summary>
        /// Points along the edge from start to end, both included.
        /// </summary>
        internal List<Vector3> Sample()
        {
            Arc arc = Curve as Arc;
            return arc != null ? arc.Sample(StartVertex.Position, EndVertex.Position)
                : new List<Vector3> { StartVertex.Position, EndVertex.Position };
        }

        internal Edge Clone(Dictionary<object, object> map) =>
            BrepSolid.Copy(map, this, () => new Edge(StartVertex.Clone(map), EndVertex.Clone(map), Curve?.Clone()));
    }
}
