using System.Collections.Generic;

namespace TALLENEX.Shared.Geometry.Boolean2D
{
    /// <summary>
    /// An edge of a 2D loop, from its start point to its end point.
    /// </summary>
    public class Edge2D
    {
        public Edge2D(Vector2 start, Vector2 end)
        {
            Start = start;
            End = end;
        }

        public Vector2 Start { get; private set; }
        public Vector2 End { get; private set; }
    }

    /// <summary>
    /// A straight edge.
    /// </summary>
    public class LineEdge2D : Edge2D
    {
        public LineEdge2D(Vector2 start, Vector2 end) : base(start, end)
        {
        }
    }

    /// <summary>
    /// A circular arc about its centre, clockwise or counter-clockwise; a full circle when start and end are one point.
    /// </summary>
    public class ArcEdge2D : Edge2D
    {
        public ArcEdge2D(Vector2 start, Vector2 end, Vector2 centre, double radius, bool clockwise) : base(start, end)
        {
            Centre = centre;
            Radius = radius;
            Clockwise = clockwise;
        }

        public Vector2 Centre { get; private set; }

        /// <summary>
        /// Not signed; Clockwise gives the direction.
        /// </summary>
        public double Radius { get; private set; }

        public bool Clockwise { get; private set; }
    }

    /// <summary>
    /// A closed 2D loop of edges, each starting where the one before ends.
    /// </summary>
    public class Loop2D
    {
        public Loop2D()
        {
            Edges = new List<Edge2D>();
        }

        public List<Edge2D> Edges { get; private set; }
    }
}
