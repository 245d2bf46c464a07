using StruMIS.BIMReview.Interop.Collada.Enums;
using StruMIS.BIMReview.Interop.Collada.Types;

namespace StruMIS.BIMReview.Interop.Collada.Core.Parameters
{
    /// <summary>
    /// One named and typed value an accessor reads (param).
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// The parameter's name, e.g. "X".
        /// </summary>
        public string Name;

        /// <summary>
        /// The value type, e.g. "float".
        /// </summary>
        public string Type;
    }
}

namespace StruMIS.BIMReview.Interop.Collada.Core.Lighting
{
    /// <summary>
    /// A colour as text "r g b a", each 0..1 (color).
    /// </summary>
    public class Color
    {
        /// <summary>
        /// The four components, separated by spaces.
        /// </summary>
        public string ValueString;
    }
}

namespace StruMIS.BIMReview.Interop.Collada.Core.Transform
{
    /// <summary>
    /// A 4x4 transform as 16 numbers in row order (matrix).
    /// </summary>
    public class Matrix
    {
        /// <summary>
        /// The 16 numbers, separated by spaces.
        /// </summary>
        public string ValueString;
    }
}

namespace StruMIS.BIMReview.Interop.Collada.Core.DataFlow
{
    /// <summary>
    /// How a source's array is read as a list of values (accessor).
    /// </summary>
    public class Accessor
    {
        /// <summary>
        /// The URL of the array read.
        /// </summary>
        public string Source;

        /// <summary>
        /// The number of values.
        /// </summary>
        public uint Count;

        /// <summary>
        /// The number of array entries per value.
        /// </summary>
        public uint Stride;

        /// <summary>
        /// The parts of each value.
        /// </summary>
        public StruMIS.BIMReview.Interop.Collada.Core.Parameters.Parameter[] Parameters;
    }

    /// <summary>
    /// An array of floats as space-separated text (float_array).
    /// </summary>
    public class FloatArray
    {
        /// <summary>
        /// The array's id.
        /// </summary>
        public string ID;

        /// <summary>
        /// The number of floats.
        /// </summary>
        public int Count;

        /// <summary>
        /// The decimal digits the floats are written with.
        /// </summary>
        public int Digits;

        /// <summary>
        /// The floats, separated by spaces.
        /// </summary>
        public string ValueString;
    }

    /// <summary>
    /// A data source: an array and how it is read (source).
    /// </summary>
    public class Source
    {
        /// <summary>
        /// The source's id.
        /// </summary>
        public string ID;

        /// <summary>
        /// The data.
        /// </summary>
        public FloatArray FloatArray;

        /// <summary>
        /// The accessor of the data.
        /// </summary>
        public StruMIS.BIMReview.Interop.Collada.Core.TechniqueCommon.TechniqueCommonSource TechniqueCommon;
    }

    /// <summary>
    /// An input with its own index list (input in vertices).
    /// </summary>
    public class InputUnshared
    {
        /// <summary>
        /// What the input holds.
        /// </summary>
        public InputSemantic Semantic;

        /// <summary>
        /// The URL of the source.
        /// </summary>
        public string Source;
    }

    /// <summary>
    /// An input that shares the primitive's index list at an offset (input in triangles).
    /// </summary>
    public class InputShared
    {
        /// <summary>
        /// What the input holds.
        /// </summary>
        public InputSemantic Semantic;

        /// <summary>
        /// The URL of the source.
        /// </summary>
        public string Source;

        /// <summary>
        /// The input's place in each group of indices.
        /// </summary>
        public uint Offset;
    }
}

namespace StruMIS.BIMReview.Interop.Collada.Core.TechniqueCommon
{
    /// <summary>
    /// The common technique of a source (technique_common).
    /// </summary>
    public class TechniqueCommonSource
    {
        /// <summary>
        /// How the source's array is read.
        /// </summary>
        public DataFlow.Accessor Accessor;
    }
}

namespace StruMIS.BIMReview.Interop.Collada.Core.Geometry
{
    using StruMIS.BIMReview.Interop.Collada.Core.DataFlow;
    using StruMIS.BIMReview.Interop.Collada.FX.Materials;

    /// <summary>
    /// A named mesh (geometry).
    /// </summary>
    public class Geometry
    {
        /// <summary>
        /// The geometry's id.
        /// </summary>
        public string ID;

        /// <summary>
        /// The geometry's name.
        /// </summary>
        public string Name;

        /// <summary>
        /// The shape.
        /// </summary>
        public Mesh Mesh;
    }

    /// <summary>
    /// Sources, vertices and triangles of a shape (mesh).
    /// </summary>
    public class Mesh
    {
        /// <summary>
        /// The data sources.
        /// </summary>
        public Source[] Source;

        /// <summary>
        /// The vertex positions.
        /// </summary>
        public Vertices Vertices;

        /// <summary>
        /// The triangle lists.
        /// </summary>
        public Triangles[] Triangles;
    }

    /// <summary>
    /// The mesh's vertex attributes (vertices).
    /// </summary>
    public class Vertices
    {
        /// <summary>
        /// The vertices' id.
        /// </summary>
        public string ID;

        /// <summary>
        /// The inputs, at least the positions.
        /// </summary>
        public InputUnshared[] Input;
    }

    /// <summary>
    /// Triangles as index groups into the inputs (triangles).
    /// </summary>
    public class Triangles
    {
        /// <summary>
        /// The number of triangles.
        /// </summary>
        public int Count;

        /// <summary>
        /// The index list.
        /// </summary>
        public IntArrayString P;

        /// <summary>
        /// The inputs the indices point into.
        /// </summary>
        public InputShared[] Input;
    }

    /// <summary>
    /// A use of a geometry in a node, with its materials (instance_geometry).
    /// </summary>
    public class InstanceGeometry
    {
        /// <summary>
        /// The URL of the geometry.
        /// </summary>
        public string URL;

        /// <summary>
        /// The materials bound to the geometry's symbols.
        /// </summary>
        public BindMaterial[] BindMaterial;
    }
}

namespace StruMIS.BIMReview.Interop.Collada.Core.Scene
{
    using StruMIS.BIMReview.Interop.Collada.Core.Geometry;
    using StruMIS.BIMReview.Interop.Collada.Core.Transform;

    /// <summary>
    /// A scene node: transforms and the geometries placed by them (node).
    /// </summary>
    public class Node
    {
        /// <summary>
        /// The node's transforms.
        /// </summary>
        public Matrix[] Matrix;

        /// <summary>
        /// The geometries placed.
        /// </summary>
        public InstanceGeometry[] InstanceGeometry;
    }
}
