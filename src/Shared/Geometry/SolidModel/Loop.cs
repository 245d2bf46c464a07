using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// A closed chain of coedges bounding a face.
    /// </summary>
    [Serializable]
    public class Loop
    {
        public List<Coedge> CoedgeList { get; } = new List<Coedge>();

        /// <summary>
        /// Adopts the given coedges.
        /// </summary>
        public Loop(params Coedge[] coedges)
        {
            foreach (Coedge coedge in coedges)
            {
                coedge.Loop = this;
                CoedgeList.Add(coedge);
            }
        }

        public Coedge AddCoedge(Edge e, Coedge.Direction d) => new Coedge(this, e, d);

        /// <summary>
        /// The loop's polygon: each coedge's curve sampled into points.
        /// </summary>
        internal List<Vector3> Sample() => CoedgeList.SelectMany(c => c.Sample()).ToList();

        internal Loop Clone(Dictionary<object, object> map) =>
            new Loop(CoedgeList.Select(c => new Coedge(null, c.Edge.Clone(map), c.Orientation)).ToArray());
    }
}
