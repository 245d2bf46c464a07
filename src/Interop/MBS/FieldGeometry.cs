using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// The field locations of a plate. A struct, so a plate without the element reads as none.
    /// </summary>
    public struct FieldGeometry
    {
        public short NumberOfFieldLocations { get; set; }
        public Dictionary<short, FieldLocation> FieldLocations { get; set; }
    }
}
