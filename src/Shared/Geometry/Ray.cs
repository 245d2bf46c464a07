using System;

namespace TALLENEX.Shared.Geometry
{
    /// <summary>
    /// A half line from an origin along a direction.
    /// </summary>
    [Serializable]
    public class Ray
    {
        internal Vector3 Origin { get; }
        internal Vector3 Direction { get; }

        public Ray(Vector3 origin, Vector3 direction)
        {
            Origin = origin;
            Direction = direction;
        }
    }
}
