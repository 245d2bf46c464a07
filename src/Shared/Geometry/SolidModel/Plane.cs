using System;

namespace TALLENEX.Shared.Geometry.SolidModel
{
    /// <summary>
    /// The plane Normal % p + Distance = 0.
    /// </summary>
    [Serializable]
    public class Plane : Surface
    {
        public Vector3 Normal { get; set; }
        public double Distance { get; set; }

        public Plane(Vector3 point, Vector3 normal) : this(normal, -(normal % point)) { }

        public Plane(Vector3 normal, double distance)
        {
            Normal = normal;
            Distance = distance;
        }

        public override void Reverse()
        {
            Normal = -Normal;
            Distance = -Distance;
        }

        internal override Surface Clone() => new Plane(Normal, Distance);

        internal override void Transform(Matrix4 m)
        {
            Vector3 point = m * (Normal * (-Distance / Normal.LengthSquared()));
            Normal = TransformNormal(m, Normal);
            Distance = -(Normal % point);
        }

        /// <summary>
        /// The point where the ray's line meets the plane, at origin + t * direction (t may be
        /// negative); false when the ray runs parallel to the plane.
        /// </summary>
        public bool GetIntersection(Ray ray, out Vector3 point, out double t)
        {
            double along = Normal % ray.Direction;
            t = 0;
            point = ray.Origin;
            if (Math.Abs(along) < 1e-12)
                return false;
            t = -(Normal % ray.Origin + Distance) / along;
            point = ray.Origin + ray.Direction * t;
            return true;
        }

        /// <summary>
        /// The point where the line through p along direction meets the plane.
        /// </summary>
        internal Vector3 ProjectAlong(Vector3 p, Vector3 direction) => p - direction * ((Normal % p + Distance) / (Normal % direction));
    }
}
