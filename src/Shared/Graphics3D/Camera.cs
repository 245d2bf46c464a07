using System;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Shared.Graphics3D
{
    /// <summary>
    /// A viewpoint: where the eye is, what it looks at, which way is up and the field of view (radians).
    /// </summary>
    [Serializable]
    public class Camera
    {
        public Vector3 Eye { get; private set; }
        public Vector3 LookAt { get; private set; }
        public Vector3 Up { get; private set; }
        public float HorizontalAngle { get; private set; }
        public float VerticalAngle { get; private set; }

        /// <summary>
        /// The model bounds are for a renderer's clipping planes; nothing here renders.
        /// </summary>
        public void Initialize(Vector3 eye, Vector3 lookAt, Vector3 up, float horzAngle, float vertAngle, Box modelBounds)
        {
            Eye = eye;
            LookAt = lookAt;
            Up = up;
            HorizontalAngle = horzAngle;
            VerticalAngle = vertAngle;
        }
    }

    /// <summary>
    /// A light of the scene.
    /// </summary>
    [Serializable]
    public class Light { }

    /// <summary>
    /// A light from one direction, such as the sun; it may show lens flare.
    /// </summary>
    [Serializable]
    public class DirectionalLight : Light
    {
        public bool LensFlare { get; set; }
    }

    /// <summary>
    /// View data a document keeps besides its models: the saved camera.
    /// </summary>
    [Serializable]
    public class AdditionalSerialisedData
    {
        public Camera Camera { get; set; }
    }
}

namespace TALLENEX.Shared.Graphics3D.Render
{
    /// <summary>
    /// Creates the renderer's objects.
    /// </summary>
    public static class Factory
    {
        public static Camera CreateCamera()
        {
            return new Camera();
        }
    }
}
