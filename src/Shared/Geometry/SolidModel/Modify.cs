namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// Changes the faces of an existing solid.
    /// </summary>
    public static class Modify
    {
        /// <summary>
        /// Trims a prism end: slides the planar face's vertices along its normal, the direction
        /// of a prism's side edges, onto the target plane, which becomes the face's surface
        /// (turned to face the same way as the old one).
        /// </summary>
        public static void ProjectOntoSurface(Face face, Surface target)
        {
            Plane plane = (Plane)target;
            Vector3 normal = ((Plane)face.Surface).Normal;
            foreach (Vertex v in face.VertexList)
                v.Position = plane.ProjectAlong(v.Position, normal);
            if (plane.Normal % normal < 0)
                plane.Reverse();
            face.Surface = plane;
        }
    }
}
