/*
 * Holds one cell's type, whether it is a long cell, and its centre coordinates.
 */
namespace TALLENEX.Applications.StruWalker.Controls.Cell_Beam
{
    public class CellDefinition
    {
        public CellType CellType { get; set; }
        public bool IsALongCell { get; set; }
        public double XCentre { get; set; }
        public double YCentre { get; set; }
    }
}
