namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// Where a plate came from in the exporting program.
    /// </summary>
    public class Debug
    {
        public short FileID { get; set; }
        public string Filename { get; set; }
        public short UniqueID { get; set; }
    }
}
