namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A plate mark of a plate; the file's plate marks carry nothing that is read.
    /// </summary>
    public class Platemarks
    {
    }
}
