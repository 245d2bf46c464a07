using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// An infinite line in the plane through a point along a direction.
    /// </summary>
    [Serializable]
    public class Line2
    {
        internal Vector2 Point { get; }
        internal Vector2 Direction { get; }

        public Line2(Vector2 point, Vector2 direction)
        {
            Point = point;
            Direction = direction;
        }
    }
}
