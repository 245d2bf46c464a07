namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// An entry of an MBS XML file's weld table.
    /// </summary>
    public class WeldTableEntry
    {
        public string Name { get; set; }
        public short WeldTableEntryID { get; set; }
        public float Size { get; set; }
        public string Type { get; set; }
    }
}
