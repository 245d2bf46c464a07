using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A hole or slot of a plate, with the bolt through it.
    /// </summary>
    public class Hole
    {
        public short HoleID { get; set; }
        public string Type { get; set; }
        public string Purpose { get; set; }
        public int BoltingID { get; set; }
        public KeyValuePair<short, Point> Point1 { get; set; }
        public KeyValuePair<short, Point> Point2 { get; set; }
        public double Diameter { get; set; }
        public Point DrillVector { get; set; }
        public Bolt Bolt { get; set; }
    }
}
