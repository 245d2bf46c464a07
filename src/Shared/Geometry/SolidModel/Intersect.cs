namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// Tolerances for comparing directions (1 - cosine) and positions.
    /// </summary>
    public static class Intersect
    {
        public static double AngularTolerance = 1e-6;
        public static double DistanceTolerance = 1e-3;
    }
}
