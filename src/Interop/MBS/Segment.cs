using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A segment of a curved plate.
    /// </summary>
    public class Segment
    {
        public short SegmentID { get; set; }
        public short NumberOfPoints { get; set; }
        public double ProfileStart { get; set; }
        public double ProfileEnd { get; set; }
        public Dictionary<short, Point> Points { get; set; }
    }
}
