/*
 * Point-to-curve distance, computed by each curve subclass's own DistanceTo override.
 */
namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// Distance measures.
    /// </summary>
    public static class Distance
    {
        public static double PointToCurve(Vector3 p, Curve c) => c.DistanceTo(p);
    }
}
