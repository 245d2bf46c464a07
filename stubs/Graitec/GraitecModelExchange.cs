// Stand-in for the GraitecModelExchange library: the enums, value types and interfaces GraitecImport reads.
using System.Collections.Generic;

namespace GraitecModelExchange
{
    /// <summary>
    /// The kind of material of an element.
    /// </summary>
    public enum eMaterialType { MT_Steel, MT_Concrete, MT_Wood, MT_Generic }

    /// <summary>
    /// The approval state of a main part.
    /// </summary>
    public enum eApprovalStatus { APS_NotSet, APS_Revised, APS_Comment, APS_Approved, APS_Rejected }

    /// <summary>
    /// A position (metres).
    /// </summary>
    public class GREXGeometryPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>
    /// A direction.
    /// </summary>
    public class GREXGeometryVector
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>
    /// A local coordinate system: its X and Y axes and its origin.
    /// </summary>
    public class GREXCoordinateSystem
    {
        public GREXGeometryVector Xaxis { get; set; }
        public GREXGeometryVector Yaxis { get; set; }
        public GREXGeometryPoint Origin { get; set; }
    }

    /// <summary>
    /// An element's material.
    /// </summary>
    public class GREXMaterial
    {
        public string Name { get; set; }
        public double Density { get; set; }
        public eMaterialType MaterialType { get; set; }
    }

    /// <summary>
    /// A linear element's cross section.
    /// </summary>
    public class GREXSection
    {
        public string Standard { get; set; }
        public string Class { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One line of a grid.
    /// </summary>
    public class GREXGridLine
    {
        public GREXGeometryPoint Start { get; set; }
        public GREXGeometryPoint End { get; set; }
    }

    /// <summary>
    /// The main part an element's assembly is keyed by, with the assembly's workflow values.
    /// </summary>
    public class GREXMainPart
    {
        public int ID { get; set; }
        public string ApprovalComment { get; set; }
        public eApprovalStatus ApprovalStatus { get; set; }
        public string ApprovalStatusCode { get; set; }
        public string Carrier { get; set; }
        public string DeliveryDate { get; set; }
        public string GalvanizingConfidence { get; set; }
        public string GalvanizingConstructionClass { get; set; }
        public string GalvanizingDetailClass { get; set; }
        public string LoadNumber { get; set; }
        public string ShippedDate { get; set; }
    }

    /// <summary>
    /// An exchange model: read from a file, it holds its objects in file order.
    /// </summary>
    public interface IGREXModel
    {
        void ReadFromFile(string path);
        object Objects { get; }
    }

    /// <summary>
    /// An object of the model, known by its ID.
    /// </summary>
    public interface IGREXObject { int ID { get; } }

    /// <summary>
    /// A part: its number, names, material and phase.
    /// </summary>
    public interface IGREXElement : IGREXObject
    {
        int Number { get; }
        string Name { get; }
        string Role { get; }
        GREXMaterial Material { get; }
        object Phase { get; }
    }

    /// <summary>
    /// Gives the package folders (GUIDs) that hold the SAT geometry of an object.
    /// </summary>
    public interface IGREXExternalReferenceLink { void GetLinkedExternalReferences(ref string[] refs); }

    /// <summary>
    /// Places the SAT geometry of a part.
    /// </summary>
    public interface IGREXAcisInfo { GREXCoordinateSystem AmbassadorToCurrent { get; } }

    /// <summary>
    /// A part's measures (metres, square and cubic metres, kilograms) and centre of gravity.
    /// </summary>
    public interface IGREXGeometryInfo
    {
        double Length { get; }
        double Width { get; }
        double Height { get; }
        double PaintedArea { get; }
        double Volume { get; }
        double ExactWeight { get; }
        GREXGeometryPoint GravityCenter { get; }
    }

    /// <summary>
    /// Whether a part is its assembly's main part (positive), its coating and weight.
    /// </summary>
    public interface IGREXMember2
    {
        int IsMainPart { get; }
        string Coating { get; }
        double Weight { get; }
    }

    /// <summary>
    /// A part's workflow values and the main part of its assembly.
    /// </summary>
    public interface IGREXMember5
    {
        string FabricationStation { get; }
        string PONumber { get; }
        string RequisitionNumber { get; }
        string Supplier { get; }
        GREXMainPart MainPartEx { get; }
    }

    /// <summary>
    /// A linear part: its system line, the section's offsets (z, y) at each end and the section.
    /// </summary>
    public interface IGREXLine : IGREXElement
    {
        GREXGeometryPoint CADStart { get; }
        GREXGeometryPoint CADEnd { get; }
        void get_OffsetStart(out double z, out double y);
        void get_OffsetEnd(out double z, out double y);
        GREXSection SectionStart { get; }
    }

    /// <summary>
    /// A column.
    /// </summary>
    public interface IGREXColumn : IGREXLine { string Mark { get; } string SinglePartMark { get; } }

    /// <summary>
    /// A beam.
    /// </summary>
    public interface IGREXBeam : IGREXLine { string Mark { get; } string SinglePartMark { get; } }

    /// <summary>
    /// A poly beam.
    /// </summary>
    public interface IGREXPolyBeam : IGREXLine { string Mark { get; } string SinglePartMark { get; } }

    /// <summary>
    /// A footing.
    /// </summary>
    public interface IGREXFootingC : IGREXLine { string Mark { get; } }

    /// <summary>
    /// A planar part.
    /// </summary>
    public interface IGREXSurface : IGREXElement { string Mark { get; } }

    /// <summary>
    /// A plate.
    /// </summary>
    public interface IGREXPlate : IGREXSurface { string SinglePartMark { get; } }

    /// <summary>
    /// A folded plate.
    /// </summary>
    public interface IGREXFoldedPlate : IGREXSurface { string SinglePartMark { get; } }

    /// <summary>
    /// A slab.
    /// </summary>
    public interface IGREXSlab : IGREXSurface { }

    /// <summary>
    /// A wall.
    /// </summary>
    public interface IGREXWall : IGREXSurface { }

    /// <summary>
    /// A special part.
    /// </summary>
    public interface IGREXSpecialPart : IGREXElement { }

    /// <summary>
    /// A reinforcing bar along its definition points.
    /// </summary>
    public interface IGREXRebar : IGREXObject
    {
        string Diameter { get; }
        int NbOfDefinitionPoints { get; }
        IList<GREXGeometryPoint> DefinitionPoint { get; }
        int IsFrame { get; }
        string Mark { get; }
        string Standard { get; }
        string SteelGrade { get; }
        string CategoryName { get; }
        double SteelLimit { get; }
        int HasHook1 { get; }
        int HasHook2 { get; }
        double HookAngle1 { get; }
        double HookAngle2 { get; }
    }

    /// <summary>
    /// A grid: its lines along X.
    /// </summary>
    public interface IGREXGrid : IGREXObject
    {
        int NbOfXGridLines { get; }
        IList<GREXGridLine> GridLineX { get; }
    }

    /// <summary>
    /// One bolt of a bolt set, placed by its coordinate system.
    /// </summary>
    public interface IGREXBolt : IGREXObject
    {
        string BoltSet { get; }
        GREXCoordinateSystem CoordinateSystem { get; }
    }

    /// <summary>
    /// NumberOnX by NumberOnY bolts of a bolt set at the distances (metres), and the objects they connect.
    /// </summary>
    public interface IGREXBoltPattern : IGREXObject
    {
        GREXCoordinateSystem CoordinateSystem { get; }
        double DistanceOnX { get; }
        double DistanceOnY { get; }
        int NumberOnX { get; }
        int NumberOnY { get; }
        string BoltSet { get; }
        string Material { get; }
        double Length { get; }
        double Diameter { get; }
        string Type { get; }
        string PlaceOfAssembly { get; }
        int NbOfConnectedObjects { get; }
        IGREXObject get_ConnectedObject(int i);
    }

    /// <summary>
    /// A weld: its point, contour and the objects it connects.
    /// </summary>
    public interface IGREXWeld : IGREXObject
    {
        GREXGeometryPoint Point { get; }
        int NbOfPoints { get; }
        GREXGeometryPoint get_ContourPoint(int i);
        double Thickness { get; }
        string PlaceOfAssembly { get; }
        double WeldType { get; }
        string FaceType { get; }
        int NbOfConnectedObjects { get; }
        IGREXObject get_ConnectedObject(int i);
    }

    /// <summary>
    /// A weld preparation.
    /// </summary>
    public interface IGREXWeldPreparation : IGREXObject
    {
        double Width { get; }
        double Height { get; }
        double Radius { get; }
        string Type { get; }
    }
}
