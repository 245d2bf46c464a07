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

    public interface IGREXObject { int ID { get; } }

    public interface IGREXElement : IGREXObject
    {
        int Number { get; }
        string Name { get; }
        string Role { get; }
        GREXMaterial Material { get; }
        object Phase { get; }
    }

    public interface IGREXExternalReferenceLink { void GetLinkedExternalReferences(ref string[] refs); }

    public interface IGREXAcisInfo { GREXCoordinateSystem AmbassadorToCurrent { get; } }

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

    public interface IGREXMember2
    {
        int IsMainPart { get; }
        string Coating { get; }
        double Weight { get; }
    }

    public interface IGREXMember5
    {
        string FabricationStation { get; }
        string PONumber { get; }
        string RequisitionNumber { get; }
        string Supplier { get; }
        GREXMainPart MainPartEx { get; }
    }

    public interface IGREXLine : IGREXElement
    {
        GREXGeometryPoint CADStart { get; }
        GREXGeometryPoint CADEnd { get; }
        void get_OffsetStart(out double z, out double y);
        void get_OffsetEnd(out double z, out double y);
        GREXSection SectionStart { get; }
    }

    public interface IGREXColumn : IGREXLine { string Mark { get; } string SinglePartMark { get; } }

    public interface IGREXBeam : IGREXLine { string Mark { get; } string SinglePartMark { get; } }

    public interface IGREXPolyBeam : IGREXLine { string Mark { get; } string SinglePartMark { get; } }

    public interface IGREXFootingC : IGREXLine { string Mark { get; } }

    public interface IGREXSurface : IGREXElement { string Mark { get; } }

    public interface IGREXPlate : IGREXSurface { string SinglePartMark { get; } }

    public interface IGREXFoldedPlate : IGREXSurface { string SinglePartMark { get; } }

    public interface IGREXSlab : IGREXSurface { }

    public interface IGREXWall : IGREXSurface { }

    public interface IGREXSpecialPart : IGREXElement { }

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

    public interface IGREXGrid : IGREXObject
    {
        int NbOfXGridLines { get; }
        IList<GREXGridLine> GridLineX { get; }
    }

    public interface IGREXBolt : IGREXObject
    {
        string BoltSet { get; }
        GREXCoordinateSystem CoordinateSystem { get; }
    }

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

    public interface IGREXWeldPreparation : IGREXObject
    {
        double Width { get; }
        double Height { get; }
        double Radius { get; }
        string Type { get; }
    }
}
