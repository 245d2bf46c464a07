using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A building of an MBS XML file.
    /// </summary>
    public class Building
    {
        public short BuildingID { get; set; }
        public string Name { get; set; }
        public List<FramingSystem> FramingSystems { get; set; }
    }
}
