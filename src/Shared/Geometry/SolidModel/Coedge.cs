using System;
using System.Collections.Generic;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// The use of an edge by a loop, in the edge's direction or against it.
    /// </summary>
    [Serializable]
    public class Coedge
    {
        public enum Direction { Forward, Reversed }

        public Edge Edge { get; }
        public Direction Orientation { get; }
        internal Loop Loop { get; set; }

        /// <summary>
        /// Registers the coedge on its edge and, when a loop is given, adds it to the loop.
        /// </summary>
        public Coedge(Loop loop, Edge edge, Direction direction = Direction.Forward)
        {
            Edge = edge;
            Orientation = direction;
            if (direction == Direction.Forward)
                edge.ForwardCoedge = this;
            else
                edge.ReversedCoedge = this;
            if (loop != null)
            {
                Loop = loop;
                loop.CoedgeList.Add(this);
            }
        }

        public Vertex StartVertex => Orientation == Direction.Forward ? Edge.StartVertex : Edge.EndVertex;
        public Vertex EndVertex => Orientation == Direction.Forward ? Edge.EndVertex : Edge.StartVertex;

        /// <summary>
        /// Points along the coedge in its direction, start included and end left out.
        /// </summary>
        internal List<Vector3> Sample()
        {
            List<Vector3> points = Edge.Sample();
            if (Orientation == Direction.Reversed)
                points.Reverse();
            points.RemoveAt(points.Count - 1);
            return points;
        }
    }
}
