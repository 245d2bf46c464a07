using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A cut outline through a plate.
    /// </summary>
    public class Cut
    {
        public short CutID { get; set; }
        public string Kind { get; set; }
        public short NumberOfPoints { get; set; }
        public Dictionary<short, Point> Points { get; set; }
    }
}
