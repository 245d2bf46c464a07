// Stand-in for the GraitecModelExchange library: the objects of a model, filled by GREXModelClass.ReadFromFile.
using System.Collections.Generic;

namespace GraitecModelExchange
{
    /// <summary>
    /// What every object has: its id, the package folders (GUIDs) holding its SAT geometry and the
    /// objects it connects.
    /// </summary>
    public class GREXObject : IGREXObject, IGREXExternalReferenceLink
    {
        public int ID { get; set; }
        public List<string> ExternalRef { get; } = new List<string>();
        public IList<IGREXObject> ConnectedObject { get; } = new List<IGREXObject>();

        public void GetLinkedExternalReferences(ref string[] refs)
        {
            refs = ExternalRef.ToArray();
        }

        public int NbOfConnectedObjects => ConnectedObject.Count;

        public IGREXObject get_ConnectedObject(int i)
        {
            return ConnectedObject[i];
        }
    }

    /// <summary>
    /// A part: names, material, marks, placement of its SAT geometry, measures and workflow values.
    /// </summary>
    public class GREXElement : GREXObject, IGREXElement, IGREXAcisInfo, IGREXGeometryInfo, IGREXMember2, IGREXMember5
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
        public GREXMaterial Material { get; set; }
        public object Phase { get; set; }
        public string Mark { get; set; }
        public string SinglePartMark { get; set; }
        public GREXCoordinateSystem AmbassadorToCurrent { get; set; }
        public double Length { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double PaintedArea { get; set; }
        public double Volume { get; set; }
        public double ExactWeight { get; set; }
        public GREXGeometryPoint GravityCenter { get; set; }
        public int IsMainPart { get; set; }
        public string Coating { get; set; }
        public double Weight { get; set; }
        public string FabricationStation { get; set; }
        public string PONumber { get; set; }
        public string RequisitionNumber { get; set; }
        public string Supplier { get; set; }
        public GREXMainPart MainPartEx { get; set; }
    }

    /// <summary>
    /// A linear part: its system line, the section and the section's offsets (z, y) at each end.
    /// </summary>
    public class GREXLinearElement : GREXElement, IGREXLine
    {
        public GREXGeometryPoint CADStart { get; set; }
        public GREXGeometryPoint CADEnd { get; set; }
        public GREXSection SectionStart { get; set; }
        public double OffsetStartZ { get; set; }
        public double OffsetStartY { get; set; }
        public double OffsetEndZ { get; set; }
        public double OffsetEndY { get; set; }

        public void get_OffsetStart(out double z, out double y)
        {
            z = OffsetStartZ;
            y = OffsetStartY;
        }

        public void get_OffsetEnd(out double z, out double y)
        {
            z = OffsetEndZ;
            y = OffsetEndY;
        }
    }

    /// <summary>Element &lt;Column&gt;.</summary>
    public class GREXColumn : GREXLinearElement, IGREXColumn { }

    /// <summary>Element &lt;Beam&gt;.</summary>
    public class GREXBeam : GREXLinearElement, IGREXBeam { }

    /// <summary>Element &lt;PolyBeam&gt;.</summary>
    public class GREXPolyBeam : GREXLinearElement, IGREXPolyBeam { }

    /// <summary>Element &lt;FootingC&gt;.</summary>
    public class GREXFootingC : GREXLinearElement, IGREXFootingC { }

    /// <summary>Element &lt;Plate&gt;.</summary>
    public class GREXPlate : GREXElement, IGREXPlate { }

    /// <summary>Element &lt;FoldedPlate&gt;.</summary>
    public class GREXFoldedPlate : GREXElement, IGREXFoldedPlate { }

    /// <summary>Element &lt;Slab&gt;.</summary>
    public class GREXSlab : GREXElement, IGREXSlab { }

    /// <summary>Element &lt;Wall&gt;.</summary>
    public class GREXWall : GREXElement, IGREXWall { }

    /// <summary>Element &lt;SpecialPart&gt;.</summary>
    public class GREXSpecialPart : GREXElement, IGREXSpecialPart { }

    /// <summary>
    /// Element &lt;Rebar&gt;: a bar along its definition points.
    /// </summary>
    public class GREXRebar : GREXObject, IGREXRebar
    {
        public string Diameter { get; set; }
        public IList<GREXGeometryPoint> DefinitionPoint { get; } = new List<GREXGeometryPoint>();
        public int NbOfDefinitionPoints => DefinitionPoint.Count;
        public int IsFrame { get; set; }
        public string Mark { get; set; }
        public string Standard { get; set; }
        public string SteelGrade { get; set; }
        public string CategoryName { get; set; }
        public double SteelLimit { get; set; }
        public int HasHook1 { get; set; }
        public int HasHook2 { get; set; }
        public double HookAngle1 { get; set; }
        public double HookAngle2 { get; set; }
    }

    /// <summary>
    /// Element &lt;Grid&gt;: its lines along X.
    /// </summary>
    public class GREXGrid : GREXObject, IGREXGrid
    {
        public IList<GREXGridLine> GridLineX { get; } = new List<GREXGridLine>();
        public int NbOfXGridLines => GridLineX.Count;
    }

    /// <summary>
    /// Element &lt;Bolt&gt;: one bolt of a bolt set, placed by its coordinate system.
    /// </summary>
    public class GREXBolt : GREXObject, IGREXBolt
    {
        public string BoltSet { get; set; }
        public GREXCoordinateSystem CoordinateSystem { get; set; }
    }

    /// <summary>
    /// Element &lt;BoltPattern&gt;: NumberOnX by NumberOnY bolts of a bolt set at the distances.
    /// </summary>
    public class GREXBoltPattern : GREXObject, IGREXBoltPattern
    {
        public GREXCoordinateSystem CoordinateSystem { get; set; }
        public double DistanceOnX { get; set; }
        public double DistanceOnY { get; set; }
        public int NumberOnX { get; set; }
        public int NumberOnY { get; set; }
        public string BoltSet { get; set; }
        public string Material { get; set; }
        public double Length { get; set; }
        public double Diameter { get; set; }
        public string Type { get; set; }
        public string PlaceOfAssembly { get; set; }
    }

    /// <summary>
    /// Element &lt;Weld&gt;: its point and contour.
    /// </summary>
    public class GREXWeld : GREXObject, IGREXWeld
    {
        public GREXGeometryPoint Point { get; set; }
        public IList<GREXGeometryPoint> ContourPoint { get; } = new List<GREXGeometryPoint>();
        public int NbOfPoints => ContourPoint.Count;
        public double Thickness { get; set; }
        public string PlaceOfAssembly { get; set; }
        public double WeldType { get; set; }
        public string FaceType { get; set; }

        public GREXGeometryPoint get_ContourPoint(int i)
        {
            return ContourPoint[i];
        }
    }

    /// <summary>
    /// Element &lt;WeldPreparation&gt;.
    /// </summary>
    public class GREXWeldPreparation : GREXObject, IGREXWeldPreparation
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double Radius { get; set; }
        public string Type { get; set; }
    }
}
