using TALLENEX.Shared.Geometry;

namespace TALLENEX.StruCam
{
    /// <summary>
    /// A round opening in a cellular beam's web, in the web's DSTV coordinates.
    /// </summary>
    public class Cell
    {
        public Cell(Vector2 centre, double radius)
        {
            Centre = centre;
            Radius = radius;
        }

        public Vector2 Centre { get; private set; }
        public double Radius { get; private set; }
    }

    /// <summary>
    /// How an infill plate closes a cell: all of it, or part of its height.
    /// </summary>
    public enum InfillType { Full, Partial }
}
