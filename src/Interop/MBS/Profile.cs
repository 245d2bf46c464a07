using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A profile cross section of an MBS XML file, keyed by name.
    /// </summary>
    public class Profile
    {
        public short ProfileID { get; set; }
        public string Name { get; set; }
        public short NumberOfPoints { get; set; }
        public Dictionary<short, Point> Points { get; set; }
        public Dictionary<short, Point> InsertionPoints { get; set; }
    }
}
