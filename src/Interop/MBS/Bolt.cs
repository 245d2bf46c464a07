using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A bolt through one or more holes.
    /// </summary>
    public class Bolt
    {
        public string Type { get; set; }
        public string PartName { get; set; }
        public double Diameter { get; set; }
        public double Length { get; set; }
        public List<int> Holes { get; set; }
    }
}
