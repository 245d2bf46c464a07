// Stand-in for the Teigha drawing library (Teigha.TD): the drawing database and its entities, filled by DxfReader.
using System;
using System.Collections.Generic;
using Teigha.Core;

namespace Teigha.TD
{
    /// <summary>
    /// How a drawing file is shared while it is open.
    /// </summary>
    public enum FileShareMode { kOpenShareDenyNone }

    /// <summary>
    /// Start and stop of the database part of the library, which the stand-in does not need.
    /// </summary>
    public static class TD_Db
    {
        public static void odInitialize(ExSystemServices services)
        {
        }

        public static void odUninitialize()
        {
        }

        /// <summary>
        /// The stand-in reads no fields (text placeholders), so there is nothing to evaluate.
        /// </summary>
        public static void oddbEvaluateFields(OdDbDatabase database, int context)
        {
        }
    }

    /// <summary>
    /// A field (text placeholder).
    /// </summary>
    public class OdDbField
    {
        public enum EvalContext { kOpen = 1 }
    }

    /// <summary>
    /// A reference to a database object; null when it names nothing.
    /// </summary>
    public class OdDbObjectId
    {
        private readonly OdDbObject mObject;

        internal OdDbObjectId(OdDbObject target)
        {
            mObject = target;
        }

        public OdDbObject safeOpenObject()
        {
            return mObject;
        }

        public OdDbObject openObject()
        {
            return mObject;
        }
    }

    /// <summary>
    /// An object of the drawing database.
    /// </summary>
    public class OdDbObject : OdRxObject
    {
    }

    /// <summary>
    /// A drawing: model space, paper space and the named blocks.
    /// </summary>
    public class OdDbDatabase : OdRxObject
    {
        internal readonly OdDbBlockTableRecord mModelSpace = new OdDbBlockTableRecord(), mPaperSpace = new OdDbBlockTableRecord();
        internal readonly Dictionary<string, OdDbBlockTableRecord> mBlocks = new Dictionary<string, OdDbBlockTableRecord>(StringComparer.OrdinalIgnoreCase);

        public OdDbObjectId getModelSpaceId()
        {
            return new OdDbObjectId(mModelSpace);
        }

        public OdDbObjectId getPaperSpaceId()
        {
            return new OdDbObjectId(mPaperSpace);
        }

        internal OdDbObjectId BlockId(string name)
        {
            OdDbBlockTableRecord block;
            mBlocks.TryGetValue(name ?? "", out block);
            return new OdDbObjectId(block);
        }
    }

    /// <summary>
    /// Walks a list of entities.
    /// </summary>
    public class OdDbObjectIterator
    {
        private readonly List<OdDbEntity> mEntities;
        private int mIndex;

        internal OdDbObjectIterator(List<OdDbEntity> entities)
        {
            mEntities = entities;
        }

        public void start()
        {
            mIndex = 0;
        }

        public bool done()
        {
            return mIndex >= mEntities.Count;
        }

        public void step()
        {
            mIndex++;
        }

        public OdDbEntity entity()
        {
            return mEntities[mIndex];
        }
    }

    /// <summary>
    /// Walks a dictionary's objects.
    /// </summary>
    public class OdDbDictionaryIterator
    {
        private readonly List<OdDbObject> mObjects;
        private int mIndex;

        internal OdDbDictionaryIterator(List<OdDbObject> objects)
        {
            mObjects = objects;
        }

        public bool done()
        {
            return mIndex >= mObjects.Count;
        }

        public bool next()
        {
            return ++mIndex < mObjects.Count;
        }

        public OdDbObjectId objectId()
        {
            return new OdDbObjectId(mObjects[mIndex]);
        }
    }

    /// <summary>
    /// A collection of objects, such as an entity's fields.
    /// </summary>
    public class OdDbDictionary : OdDbObject
    {
        internal readonly List<OdDbObject> mObjects = new List<OdDbObject>();

        public OdDbDictionaryIterator newIterator()
        {
            return new OdDbDictionaryIterator(mObjects);
        }
    }

    /// <summary>
    /// A block: model space, paper space or a named block with its base point.
    /// </summary>
    public class OdDbBlockTableRecord : OdDbObject
    {
        internal readonly List<OdDbEntity> mEntities = new List<OdDbEntity>();
        internal double[] mBasePoint = new double[3];

        public OdDbObjectIterator newIterator()
        {
            return new OdDbObjectIterator(mEntities);
        }

        public static OdDbBlockTableRecord cast(OdRxObject value)
        {
            return value as OdDbBlockTableRecord;
        }
    }

    /// <summary>
    /// A drawing entity on a layer.
    /// </summary>
    public class OdDbEntity : OdDbObject
    {
        internal string mLayer = "0";

        public string layer()
        {
            return mLayer;
        }

        /// <summary>
        /// The stand-in reads no fields.
        /// </summary>
        public bool hasFields()
        {
            return false;
        }

        public OdDbObjectId getFieldDictionary()
        {
            return new OdDbObjectId(null);
        }

        /// <summary>
        /// The transform from the entity's own coordinates; eNotApplicable where its points are
        /// already in the coordinates of the block that holds it.
        /// </summary>
        public virtual OdResult getCompoundObjectTransform(OdGeMatrix3d transform)
        {
            return OdResult.eNotApplicable;
        }

        /// <summary>
        /// The stand-in computes no extents.
        /// </summary>
        public OdResult getGeomExtents(OdGeExtents3d extents)
        {
            return OdResult.eNotApplicable;
        }

        /// <summary>
        /// The stand-in explodes nothing (no hatch patterns, no leaders).
        /// </summary>
        public OdResult explode(OdRxObjectPtrArray entities)
        {
            return OdResult.eNotApplicable;
        }
    }

    /// <summary>
    /// A curve over a parameter range: the reader gives it the function from parameter to point.
    /// </summary>
    public class OdDbCurve : OdDbEntity
    {
        internal double mStartParam, mEndParam;
        internal bool mClosed;
        internal Func<double, double[]> mEvaluate;

        public bool isClosed()
        {
            return mClosed;
        }

        public OdResult getStartParam(out double param)
        {
            param = mStartParam;
            return OdResult.eOk;
        }

        public OdResult getEndParam(out double param)
        {
            param = mEndParam;
            return OdResult.eOk;
        }

        public OdResult getStartPoint(OdGePoint3d point)
        {
            return getPointAtParam(mStartParam, point);
        }

        public OdResult getEndPoint(OdGePoint3d point)
        {
            return getPointAtParam(mEndParam, point);
        }

        /// <summary>
        /// eInvalidInput, with the point left as it is, for a parameter outside the curve's range.
        /// </summary>
        public OdResult getPointAtParam(double param, OdGePoint3d point)
        {
            if (param < mStartParam - 1e-9 || param > mEndParam + 1e-9)
            {
                return OdResult.eInvalidInput;
            }
            point.Set(mEvaluate(param));
            return OdResult.eOk;
        }
    }

    /// <summary>
    /// A straight line; its parameter is the distance from the start.
    /// </summary>
    public class OdDbLine : OdDbCurve
    {
        public OdGePoint3d startPoint()
        {
            return new OdGePoint3d(mEvaluate(mStartParam));
        }

        public OdGePoint3d endPoint()
        {
            return new OdGePoint3d(mEvaluate(mEndParam));
        }
    }

    /// <summary>
    /// A lightweight polyline; its parameter is the vertex index.
    /// </summary>
    public class OdDbPolyline : OdDbCurve
    {
        internal readonly List<double[]> mVertices = new List<double[]>();

        public uint numVerts()
        {
            return (uint)mVertices.Count;
        }

        public void getPointAt(uint index, OdGePoint3d point)
        {
            point.Set(mVertices[(int)index]);
        }
    }

    /// <summary>
    /// A NURBS curve.
    /// </summary>
    public class OdDbSpline : OdDbCurve
    {
    }

    /// <summary>
    /// A circular arc; its parameter is the angle.
    /// </summary>
    public class OdDbArc : OdDbCurve
    {
    }

    /// <summary>
    /// A circle; its parameter is the angle.
    /// </summary>
    public class OdDbCircle : OdDbCurve
    {
    }

    /// <summary>
    /// An ellipse or elliptic arc; its parameter is the eccentric angle.
    /// </summary>
    public class OdDbEllipse : OdDbCurve
    {
    }

    /// <summary>
    /// A 2D polyline (not lightweight); its parameter is the vertex index.
    /// </summary>
    public class OdDb2dPolyline : OdDbCurve
    {
    }

    /// <summary>
    /// A 3D polyline; its parameter is the vertex index.
    /// </summary>
    public class OdDb3dPolyline : OdDbCurve
    {
    }

    /// <summary>
    /// A polyface mesh: its vertices, then its face records.
    /// </summary>
    public class OdDbPolyFaceMesh : OdDbEntity
    {
        internal readonly List<OdDbEntity> mRecords = new List<OdDbEntity>();

        public OdDbObjectIterator vertexIterator()
        {
            return new OdDbObjectIterator(mRecords);
        }
    }

    /// <summary>
    /// A vertex of a polyface mesh.
    /// </summary>
    public class OdDbPolyFaceMeshVertex : OdDbEntity
    {
        internal double[] mPosition;

        public OdGePoint3d position()
        {
            return new OdGePoint3d(mPosition);
        }
    }

    /// <summary>
    /// A face of a polyface mesh: four 1-based vertex numbers, negative for an invisible edge,
    /// 0 for an unused corner.
    /// </summary>
    public class OdDbFaceRecord : OdDbEntity
    {
        internal readonly short[] mVertices = new short[4];

        public short getVertexAt(int index)
        {
            return mVertices[index];
        }
    }

    /// <summary>
    /// An entity of an application the library does not know; the reader makes none.
    /// </summary>
    public class OdDbProxyEntity : OdDbEntity
    {
    }

    /// <summary>
    /// An inserted block.
    /// </summary>
    public class OdDbBlockReference : OdDbEntity
    {
        internal OdDbDatabase mDatabase;
        internal string mBlockName;
        internal double[] mPosition, mScale;
        internal double mRotation;

        /// <summary>
        /// Insertion point * rotation * scale * (minus the block's base point).
        /// </summary>
        public OdGeMatrix3d blockTransform()
        {
            OdDbBlockTableRecord block = blockTableRecord().openObject() as OdDbBlockTableRecord;
            double[] b = block == null ? new double[3] : block.mBasePoint;
            OdGeMatrix3d placement = new OdGeMatrix3d().SetProduct(OdGeMatrix3d.Translation(mPosition[0], mPosition[1], mPosition[2]), OdGeMatrix3d.RotationZ(mRotation));
            OdGeMatrix3d scale = new OdGeMatrix3d().SetProduct(OdGeMatrix3d.Scaling(mScale[0], mScale[1], mScale[2]), OdGeMatrix3d.Translation(-b[0], -b[1], -b[2]));
            return placement.SetProduct(placement, scale);
        }

        public OdDbObjectId blockTableRecord()
        {
            return mDatabase.BlockId(mBlockName);
        }
    }

    /// <summary>
    /// Horizontal alignment of text.
    /// </summary>
    public enum TextHorzMode { kTextLeft = 0, kTextCenter = 1, kTextRight = 2 }

    /// <summary>
    /// Vertical alignment of text.
    /// </summary>
    public enum TextVertMode { kTextBottom = 1, kTextVertMid = 2, kTextTop = 3 }

    /// <summary>
    /// Paragraph text in a box, placed by its attachment point.
    /// </summary>
    public class OdDbMText : OdDbEntity
    {
        internal string mContents;
        internal double mWidth, mHeight, mRotation;
        internal TextHorzMode mHorizontal;
        internal TextVertMode mVertical;
        internal double[] mLocation;

        public string contents()
        {
            return mContents;
        }

        public double actualWidth()
        {
            return mWidth;
        }

        public double actualHeight()
        {
            return mHeight;
        }

        public TextHorzMode horizontalMode()
        {
            return mHorizontal;
        }

        public TextVertMode verticalMode()
        {
            return mVertical;
        }

        public OdGePoint3d location()
        {
            return new OdGePoint3d(mLocation);
        }

        public double rotation()
        {
            return mRotation;
        }
    }

    /// <summary>
    /// A line of text.
    /// </summary>
    public class OdDbText : OdDbEntity
    {
        internal string mText;
        internal double mHeight, mRotation;
        internal double[] mPosition;

        public string textString()
        {
            return mText;
        }

        public double height()
        {
            return mHeight;
        }

        public OdGePoint3d position()
        {
            return new OdGePoint3d(mPosition);
        }

        public double rotation()
        {
            return mRotation;
        }
    }

    /// <summary>
    /// An image; the reader makes none.
    /// </summary>
    public class OdDbImage : OdDbEntity
    {
    }

    /// <summary>
    /// A raster image; the reader makes none.
    /// </summary>
    public class OdDbRasterImage : OdDbImage
    {
        /// <summary>
        /// The image's corners; as the reader makes no images, there are none to give.
        /// </summary>
        public void getVertices(OdGePoint3dArray corners)
        {
        }
    }

    /// <summary>
    /// Flags of a hatch boundary loop.
    /// </summary>
    public enum HatchLoopType { kPolyline = 2 }

    /// <summary>
    /// A hatch: boundary loops, each either a polyline or a list of edges.
    /// </summary>
    public class OdDbHatch : OdDbEntity
    {
        internal readonly List<int> mLoopTypes = new List<int>();
        internal readonly List<OdGePoint2dArray> mLoopVertices = new List<OdGePoint2dArray>();
        internal readonly List<OdGeDoubleArray> mLoopBulges = new List<OdGeDoubleArray>();
        internal readonly List<EdgeArray> mLoopEdges = new List<EdgeArray>();

        public int numLoops()
        {
            return mLoopTypes.Count;
        }

        public int loopTypeAt(int index)
        {
            return mLoopTypes[index];
        }

        /// <summary>
        /// A polyline loop's vertices and bulges.
        /// </summary>
        public void getLoopAt(int index, OdGePoint2dArray vertices, OdGeDoubleArray bulges)
        {
            vertices.AddRange(mLoopVertices[index]);
            bulges.AddRange(mLoopBulges[index]);
        }

        /// <summary>
        /// An edge loop's edges.
        /// </summary>
        public void getLoopAt(int index, EdgeArray edges)
        {
            edges.AddRange(mLoopEdges[index]);
        }
    }

    /// <summary>
    /// A dimension, drawn by its anonymous block.
    /// </summary>
    public class OdDbDimension : OdDbEntity
    {
        internal OdDbDatabase mDatabase;
        internal string mBlockName;

        public OdDbObjectId dimBlockId()
        {
            return mDatabase.BlockId(mBlockName);
        }
    }

    /// <summary>
    /// A multileader; the reader makes none.
    /// </summary>
    public class OdDbMLeader : OdDbEntity
    {
    }
}
