// Stand-in for the Bentley iModel library (Bentley.IModel.Core, its metadata and business data, Bentley.ECObjects): IModel.Open reads a small XML file of classes and elements.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Bentley.ECObjects.Instance;
using Bentley.GeometryNET;
using Bentley.GeometryNET.Common;
using Bentley.IModel.Core.BusinessData;
using Bentley.IModel.Core.MetaData;

namespace Bentley.ECObjects.Instance
{
    /// <summary>
    /// One property value of an instance.
    /// </summary>
    public interface IECPropertyValue
    {
        /// <summary>
        /// Whether the instance has no value for the property.
        /// </summary>
        bool IsNull { get; }
    }

    /// <summary>
    /// An instance of a class: its property values by name.
    /// </summary>
    public interface IECInstance
    {
        /// <summary>
        /// The value of the named property.
        /// </summary>
        IECPropertyValue this[string name] { get; }
    }
}

namespace Bentley.IModel.Core.MetaData
{
    /// <summary>
    /// A property of a class.
    /// </summary>
    public class Property
    {
        /// <summary>The name.</summary>
        public string Name { get; set; }
        /// <summary>The type of its values.</summary>
        public Type CLRType { get; set; }
    }

    /// <summary>
    /// A class of business data.
    /// </summary>
    public class Class
    {
        /// <summary>The name.</summary>
        public string Name { get; set; }
        /// <summary>The properties.</summary>
        public IEnumerable<Property> Properties { get; set; }
    }
}

namespace Bentley.IModel.Core.BusinessData
{
    /// <summary>
    /// Business data of an element: an instance of a class whose properties are read as members.
    /// </summary>
    public class Dynamics : DynamicObject, IECInstance
    {
        internal Dictionary<string, object> mValues = new Dictionary<string, object>();

        /// <summary>The class.</summary>
        public Class Class { get; set; }

        /// <summary>The instance's property values.</summary>
        public IECInstance ECInstance { get; set; }

        /// <summary>
        /// The value of the property the binder names; false where the instance has none.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return mValues.TryGetValue(binder.Name, out result) && result != null;
        }

        IECPropertyValue IECInstance.this[string name] => new PropertyValue { IsNull = !mValues.ContainsKey(name) || mValues[name] == null };

        class PropertyValue : IECPropertyValue
        {
            public bool IsNull { get; set; }
        }
    }
}

namespace Bentley.IModel.Core
{
    /// <summary>
    /// An element: its geometry, colour and business data.
    /// </summary>
    public class IModelElement
    {
        /// <summary>The geometry; null where it has none.</summary>
        public IGeometry Geometry { get; set; }
        /// <summary>The business data.</summary>
        public IEnumerable<Dynamics> Objects { get; set; }
        /// <summary>The colour.</summary>
        public Color Color { get; set; }
    }

    /// <summary>
    /// An iModel, read from XML: a root &lt;IModel&gt; holding &lt;Class Name=".."&gt; elements with
    /// &lt;Property Name=".." Type="System.Double"/&gt; children, and &lt;Element Color=".."&gt;
    /// elements (colour by name; none is Black). An element holds &lt;Object Class=".." Prop="value" ../&gt;
    /// business data (a property not given has no value) and one geometry element: &lt;Group&gt; of
    /// geometry, &lt;IndexedMesh Coords Indices [Colors]&gt;, &lt;Block Placement Low High Capped&gt;,
    /// &lt;CircularCylinder Placement Length Radius Capped&gt;, &lt;CircularCone Placement Length
    /// BaseRadius TopRadius Capped&gt;, &lt;SkewedCone Placement End StartRadius EndRadius Capped&gt;,
    /// &lt;Sphere Placement Radius&gt;, &lt;TorusPipe Placement TorusRadius PipeRadius TorusSweep
    /// PipeSweep Capped&gt;, &lt;LineString Points Closed&gt;, &lt;LineSegment Start End&gt;,
    /// &lt;CircularArc Placement Radius Start Sweep&gt;, &lt;EllipticArc Placement RadiusX RadiusY Start
    /// Sweep&gt;, &lt;BsplineCurve Order Closed Points Knots [Weights]&gt;, &lt;BsplineSurface CountU
    /// OrderU OrderV ClosedU ClosedV Points KnotsU KnotsV [Weights]&gt;, &lt;CurveChain&gt; of curves,
    /// &lt;SurfacePatch&gt; of an outer &lt;CurveChain&gt; and &lt;Hole&gt;s each holding one,
    /// &lt;SurfaceBySweptCurve&gt; of a base curve then a rail curve, and the empty &lt;ShelledSolid/&gt;,
    /// &lt;SolidByRuledSweep/&gt;, &lt;SolidBySweptSurface/&gt;. Numbers are invariant culture and
    /// space separated; points are x y z; a placement is origin, X axis and a vector in its XY
    /// plane; angles are degrees; flags are 0 or 1.
    /// </summary>
    public class IModel
    {
        /// <summary>The classes.</summary>
        public IEnumerable<Class> Classes { get; set; }
        /// <summary>The elements.</summary>
        public IEnumerable<IModelElement> Elements { get; set; }

        /// <summary>
        /// Reads the file.
        /// </summary>
        public static IModel Open(string path)
        {
            XElement root = XDocument.Load(path).Root;
            List<Class> classes = root.Elements("Class").Select(c => new Class
            {
                Name = (string)c.Attribute("Name"),
                Properties = c.Elements("Property").Select(p => new Property { Name = (string)p.Attribute("Name"), CLRType = Type.GetType((string)p.Attribute("Type"), true) }).ToList()
            }).ToList();
            return new IModel
            {
                Classes = classes,
                Elements = root.Elements("Element").Select(e => new IModelElement
                {
                    Color = Color.FromName((string)e.Attribute("Color") ?? "Black"),
                    Objects = e.Elements("Object").Select(o => ReadObject(o, classes)).ToList(),
                    Geometry = e.Elements().Where(g => g.Name != "Object").Select(ReadGeometry).FirstOrDefault()
                }).ToList()
            };
        }

        /// <summary>
        /// Lets the file go.
        /// </summary>
        public void Close()
        {
            Elements = null;
        }

        static Dynamics ReadObject(XElement element, List<Class> classes)
        {
            Dynamics data = new Dynamics { Class = classes.First(c => c.Name == (string)element.Attribute("Class")) };
            data.ECInstance = data;
            foreach (Property property in data.Class.Properties)
            {
                string text = (string)element.Attribute(property.Name);
                if (text != null)
                    data.mValues[property.Name] = Convert.ChangeType(text, property.CLRType, CultureInfo.InvariantCulture);
            }
            return data;
        }

        static IGeometry ReadGeometry(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "Group":
                    return new Group { mMembers = e.Elements().Select(ReadGeometry).ToList() };
                case "IndexedMesh":
                    return new IndexedMesh { mCoords = Points(e, "Coords"), mIndices = Numbers(e, "Indices").Select(x => (int)x).ToList(), mColors = Points(e, "Colors").Select(p => new DVector3d { X = p.X, Y = p.Y, Z = p.Z }).ToList() };
                case "Block":
                    return new Block { mPlacement = Frame(e), mLow = Points(e, "Low")[0], mHigh = Points(e, "High")[0], mCapped = Flag(e, "Capped") };
                case "CircularCylinder":
                    return new CircularCylinder { mPlacement = Frame(e), mLength = Number(e, "Length"), mRadius = Number(e, "Radius"), mCapped = Flag(e, "Capped") };
                case "CircularCone":
                    return new CircularCone { mPlacement = Frame(e), mLength = Number(e, "Length"), mBaseRadius = Number(e, "BaseRadius"), mTopRadius = Number(e, "TopRadius"), mCapped = Flag(e, "Capped") };
                case "SkewedCone":
                    return new SkewedCone { mPlacement = Frame(e), mEnd = Points(e, "End")[0], mStartRadius = Number(e, "StartRadius"), mEndRadius = Number(e, "EndRadius"), mCapped = Flag(e, "Capped") };
                case "Sphere":
                    return new Sphere { mPlacement = Frame(e), mRadius = Number(e, "Radius") };
                case "TorusPipe":
                    return new TorusPipe { mPlacement = Frame(e), mTorusRadius = Number(e, "TorusRadius"), mPipeRadius = Number(e, "PipeRadius"), mTorusSweep = Degrees(e, "TorusSweep"), mPipeSweep = Degrees(e, "PipeSweep"), mCapped = Flag(e, "Capped") };
                case "ShelledSolid":
                    return new ShelledSolid();
                case "SolidByRuledSweep":
                    return new SolidByRuledSweep();
                case "SolidBySweptSurface":
                    return new SolidBySweptSurface();
                case "SurfaceBySweptCurve":
                    return new SurfaceBySweptCurve { mBase = (ICurve)ReadGeometry(e.Elements().First()), mRail = (ICurve)ReadGeometry(e.Elements().Last()) };
                case "BsplineSurface":
                    return new BsplineSurface
                    {
                        mPoints = Points(e, "Points"), mWeights = Numbers(e, "Weights"), mKnotsU = Numbers(e, "KnotsU"), mKnotsV = Numbers(e, "KnotsV"),
                        mCountU = (int)Number(e, "CountU"), mOrderU = (int)Number(e, "OrderU"), mOrderV = (int)Number(e, "OrderV"), mClosedU = Flag(e, "ClosedU"), mClosedV = Flag(e, "ClosedV")
                    };
                case "SurfacePatch":
                    return new SurfacePatch { mExterior = (ICurveChain)ReadGeometry(e.Element("CurveChain")), mHoles = e.Elements("Hole").Select(h => (ICurveChain)ReadGeometry(h.Elements().First())).ToList() };
                case "CurveChain":
                    return new CurveChain { mCurves = e.Elements().Select(c => (IPrimitiveCurve)ReadGeometry(c)).ToList() };
                case "LineString":
                    return new LineString { mPoints = Points(e, "Points"), mClosed = Flag(e, "Closed") };
                case "LineSegment":
                    return new LineSegment { mStart = Points(e, "Start")[0], mEnd = Points(e, "End")[0] };
                case "CircularArc":
                    return new CircularArc { mPlacement = Frame(e), mRadius = Number(e, "Radius"), mStart = Degrees(e, "Start"), mSweep = Degrees(e, "Sweep") };
                case "EllipticArc":
                    return new EllipticArc { mPlacement = Frame(e), mRadiusX = Number(e, "RadiusX"), mRadiusY = Number(e, "RadiusY"), mStart = Degrees(e, "Start"), mSweep = Degrees(e, "Sweep") };
                case "BsplineCurve":
                    return new BsplineCurve { mPoints = Points(e, "Points"), mKnots = Numbers(e, "Knots"), mWeights = Numbers(e, "Weights"), mOrder = (int)Number(e, "Order"), mClosed = Flag(e, "Closed") };
                default:
                    throw new FormatException("unknown geometry <" + e.Name + ">");
            }
        }

        static List<double> Numbers(XElement e, string name)
        {
            string text = (string)e.Attribute(name) ?? "";
            return text.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToList();
        }

        static double Number(XElement e, string name)
        {
            return Numbers(e, name).Single();
        }

        static bool Flag(XElement e, string name)
        {
            return (string)e.Attribute(name) == "1";
        }

        static Angle Degrees(XElement e, string name)
        {
            return new Angle { Radians = Number(e, name) * Math.PI / 180 };
        }

        static List<DPoint3d> Points(XElement e, string name)
        {
            List<double> n = Numbers(e, name);
            return Enumerable.Range(0, n.Count / 3).Select(i => new DPoint3d { X = n[3 * i], Y = n[3 * i + 1], Z = n[3 * i + 2] }).ToList();
        }

        static Placement Frame(XElement e)
        {
            List<DPoint3d> p = Points(e, "Placement");
            return new Placement { mOrigin = p[0], mX = new DVector3d { X = p[1].X, Y = p[1].Y, Z = p[1].Z }, mY = new DVector3d { X = p[2].X, Y = p[2].Y, Z = p[2].Z } };
        }
    }
}
