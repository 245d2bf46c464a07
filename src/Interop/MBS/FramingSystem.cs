using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A framing system (frame) of a building.
    /// </summary>
    public class FramingSystem
    {
        public short FramingSystemID { get; set; }
        public string Name { get; set; }
        public string Kind { get; set; }
        public short NumberOfPieces { get; set; }
        public List<Piece> Pieces { get; set; }
    }
}
