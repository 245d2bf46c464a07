namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// Placement of topology.
    /// </summary>
    public static class Transform
    {
        public static void LocalToGlobal(Face face, CoordinateSystem cs) => face.TransformLocalToGlobal(cs);
    }
}
