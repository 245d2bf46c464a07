using System;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A point of an MBS XML file.
    /// </summary>
    [Serializable]
    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
