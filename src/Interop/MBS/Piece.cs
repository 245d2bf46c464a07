using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A piece (member) of a framing system, made of plates.
    /// </summary>
    public class Piece
    {
        public short PieceID { get; set; }
        public string Mark { get; set; }
        public string Kind { get; set; }
        public string Color { get; set; }
        public string Type { get; set; }
        public short NumberOfPlates { get; set; }
        public List<Plate> Plates { get; set; }
    }
}
