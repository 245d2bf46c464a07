/*
 * Holds one weld as plain data: two end points, each paired with a short key, and two short Plate1
 * and Plate2 values.
 */
using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A weld between two plates.
    /// </summary>
    public class Weld
    {
        public short WeldID { get; set; }
        public short WeldTableID { get; set; }
        public KeyValuePair<short, Point> Point1 { get; set; }
        public KeyValuePair<short, Point> Point2 { get; set; }
        public short Plate1 { get; set; }
        public short Plate2 { get; set; }
    }
}
