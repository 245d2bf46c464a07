using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Shared.Geometry.Boolean2D
{
    /// <summary>
    /// A point of a 2D loop.
    /// </summary>
    public class Vertex2
    {
        public Vector2 Position { get; set; }
    }

    /// <summary>
    /// A closed 2D polygon given by its vertices in order.
    /// </summary>
    public class Loop2
    {
        private List<Vertex2> mVertices = new List<Vertex2>();

        public IEnumerable<Vertex2> Vertices => mVertices;

        public static Loop2 From2DPositions(bool closed, Vector2[] positions)
        {
            // Only closed loops are used: the booleans treat every loop as closed.
            Loop2 loop = new Loop2();
            loop.mVertices.AddRange(positions.Select(p => new Vertex2 { Position = p }));
            return loop;
        }
    }
}
