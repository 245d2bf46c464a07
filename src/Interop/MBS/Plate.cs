/*
 * Holds one plate as plain settable properties that an importer fills and later code reads;
 * nothing here computes or checks a value. Each collection has a separate count property beside
 * it, and nothing ties the two together, so code that fills a collection must also set its count.
 */
using System.Collections.Generic;

namespace StruMIS.BIMReview.Interop.MBS
{
    /// <summary>
    /// A plate of a piece: its outline points, holes, welds, cuts, segments and user attributes.
    /// </summary>
    public class Plate
    {
        /// <summary>
        /// A field, so the importer can set its members in place.
        /// </summary>
        public FieldGeometry FieldGeometry;

        public short PlateID { get; set; }
        public string Partname { get; set; }
        public string Mark { get; set; }
        public string Kind { get; set; }
        public string Profile { get; set; }
        public double SteelYield { get; set; }
        public double Width { get; set; }
        public double Length { get; set; }
        public double Length2 { get; set; }
        public double Thickness { get; set; }
        public string StockClass { get; set; }
        public short StartSlotID { get; set; }
        public short EndSlotID { get; set; }
        /// <summary>
        /// A class, so a plate without debug data reads null, unlike the struct-typed
        /// ThicknessVector, which reads as (0, 0, 0) when unset.
        /// </summary>
        public Debug Debug { get; set; }
        public Point ThicknessVector { get; set; }
        public short NumberOfPoints { get; set; }
        /// <summary>
        /// Keyed by a short point number rather than by position; Dictionary.Add throws on a
        /// repeated key.
        /// </summary>
        public Dictionary<short, Point> Points { get; set; }
        public short NumberOfHoles { get; set; }
        public List<Hole> Holes { get; set; }
        public short NumberOfPlatemarks { get; set; }
        public List<Platemarks> Platemarks { get; set; }
        public short NumberOfWelds { get; set; }
        public List<Weld> Welds { get; set; }
        public short NumberOfCuts { get; set; }
        public List<Cut> Cuts { get; set; }
        public short NumberOfSegments { get; set; }
        public List<Segment> Segments { get; set; }
        public Dictionary<string, string> UserAttributes { get; set; }
    }
}
