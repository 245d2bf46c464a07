namespace StruMIS.BIMReview.Interop.Collada.Enums
{
    /// <summary>
    /// The meaning of an input's data (COLLADA 1.4.1 input semantic, by its name).
    /// </summary>
    public enum InputSemantic
    {
        POSITION,
        VERTEX,
        NORMAL,
        TEXCOORD
    }
}

namespace StruMIS.BIMReview.Interop.Collada.Types
{
    /// <summary>
    /// A float value that may carry a scoped id (float).
    /// </summary>
    public class SIDFloat
    {
        /// <summary>
        /// The value.
        /// </summary>
        public float Value;
    }

    /// <summary>
    /// A list of integers as space-separated text (p).
    /// </summary>
    public class IntArrayString
    {
        /// <summary>
        /// The integers, separated by spaces.
        /// </summary>
        public string ValueString;
    }
}
