using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// One field (outline) of a fielded plate.
    /// </summary>
    public class FieldLocation
    {
        public short FieldLocationID { get; set; }
        public short NumberOfPoints { get; set; }
        public Dictionary<short, Point> Points { get; set; }
    }
}
