namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A grid line of an MBS XML file's grid system.
    /// </summary>
    public class Grid
    {
        public short GridID { get; set; }
        public string Name { get; set; }
        public double Locate { get; set; }
    }
}
