// Stand-in for the Teigha drawing library (Teigha.Core): runtime set-up, results and the geometry values the importer reads.
using System;
using System.Collections.Generic;

namespace Teigha.Core
{
    /// <summary>
    /// Root of the library's objects.
    /// </summary>
    public class OdRxObject
    {
        internal string mClassName;

        /// <summary>
        /// The object's class: its DXF record name where it was read from a file.
        /// </summary>
        public OdRxClass isA()
        {
            return new OdRxClass(mClassName ?? GetType().Name);
        }
    }

    /// <summary>
    /// A class description; prints as the class name.
    /// </summary>
    public class OdRxClass
    {
        private readonly string mName;

        internal OdRxClass(string name)
        {
            mName = name;
        }

        public override string ToString()
        {
            return mName;
        }
    }

    /// <summary>
    /// A memory scope of the native library; the stand-in holds managed objects only.
    /// </summary>
    public class MemoryTransaction
    {
    }

    /// <summary>
    /// Native memory scopes; the stand-in's objects are managed, so the scopes hold nothing.
    /// </summary>
    public class MemoryManager
    {
        private static readonly MemoryManager mInstance = new MemoryManager();

        public static MemoryManager GetMemoryManager()
        {
            return mInstance;
        }

        public MemoryTransaction StartTransaction()
        {
            return new MemoryTransaction();
        }

        public void StopTransaction(MemoryTransaction transaction)
        {
        }

        public void StopAll()
        {
        }
    }

    /// <summary>
    /// Loader of the library's extension modules; the stand-in has none, so nothing is loaded.
    /// </summary>
    public class OdRxDynamicLinker
    {
        public OdRxObject loadModule(string name)
        {
            return null;
        }
    }

    /// <summary>
    /// Library-wide entry points.
    /// </summary>
    public static class Globals
    {
        public static OdRxDynamicLinker odrxDynamicLinker()
        {
            return new OdRxDynamicLinker();
        }
    }

    /// <summary>
    /// Library shutdown; the stand-in holds no native state.
    /// </summary>
    public static class Helpers
    {
        public static void odUninit()
        {
        }
    }

    /// <summary>
    /// System services (files, memory) handed to the library at start.
    /// </summary>
    public class ExSystemServices
    {
    }

    /// <summary>
    /// Result of a library call.
    /// </summary>
    public enum OdResult { eOk = 0, eNotApplicable, eInvalidInput }

    /// <summary>
    /// Objects an entity explodes into.
    /// </summary>
    public class OdRxObjectPtrArray : List<OdRxObject>
    {
    }

    /// <summary>
    /// A 2D point, filled in by the calls it is passed to.
    /// </summary>
    public class OdGePoint2d
    {
        public double x, y;
    }

    /// <summary>
    /// A 3D point, filled in by the calls it is passed to.
    /// </summary>
    public class OdGePoint3d
    {
        public double x, y, z;

        public OdGePoint3d()
        {
        }

        internal OdGePoint3d(double[] p)
        {
            Set(p);
        }

        internal void Set(double[] p)
        {
            x = p[0];
            y = p[1];
            z = p[2];
        }

        public override string ToString()
        {
            return string.Format("({0}, {1}, {2})", x, y, z);
        }
    }

    /// <summary>
    /// A 3D direction.
    /// </summary>
    public class OdGeVector3d
    {
        public double x, y, z;
    }

    /// <summary>
    /// 2D points of a hatch loop.
    /// </summary>
    public class OdGePoint2dArray : List<OdGePoint2d>
    {
    }

    /// <summary>
    /// 3D points, such as an image's corners.
    /// </summary>
    public class OdGePoint3dArray : List<OdGePoint3d>
    {
    }

    /// <summary>
    /// Numbers, such as a hatch loop's bulges.
    /// </summary>
    public class OdGeDoubleArray : List<double>
    {
    }

    /// <summary>
    /// A parameter range.
    /// </summary>
    public class OdGeInterval
    {
        internal double mFrom, mTo;

        public void getBounds(out double from, out double to)
        {
            from = mFrom;
            to = mTo;
        }
    }

    /// <summary>
    /// Kinds of geometric entities.
    /// </summary>
    public class OdGe
    {
        public enum EntityId { kLineSeg2d, kCircArc2d, kEllipArc2d, kNurbCurve2d }
    }

    /// <summary>
    /// A 2D curve (a hatch edge): its kind, parameter range and points.
    /// </summary>
    public class OdGeCurve2d
    {
        private readonly OdGe.EntityId mType;
        private readonly double mFrom, mTo;
        private readonly Func<double, double[]> mEvaluate;

        internal OdGeCurve2d(OdGe.EntityId type, double from, double to, Func<double, double[]> evaluate)
        {
            mType = type;
            mFrom = from;
            mTo = to;
            mEvaluate = evaluate;
        }

        public OdGe.EntityId type()
        {
            return mType;
        }

        public void getInterval(OdGeInterval interval)
        {
            interval.mFrom = mFrom;
            interval.mTo = mTo;
        }

        public OdGePoint2d evalPoint(double param)
        {
            double[] p = mEvaluate(param);
            return new OdGePoint2d { x = p[0], y = p[1] };
        }
    }

    /// <summary>
    /// The edges of a hatch loop.
    /// </summary>
    public class EdgeArray : List<OdGeCurve2d>
    {
    }

    /// <summary>
    /// A 4x4 transform acting on column vectors.
    /// </summary>
    public class OdGeMatrix3d
    {
        internal readonly double[,] mM = new double[4, 4];

        /// <summary>
        /// A new identity matrix.
        /// </summary>
        public OdGeMatrix3d()
        {
            for (int i = 0; i < 4; ++i)
            {
                mM[i, i] = 1;
            }
        }

        /// <summary>
        /// A new identity matrix on each call, as the matrix is mutable.
        /// </summary>
        public static OdGeMatrix3d kIdentity => new OdGeMatrix3d();

        public bool isEqualTo(OdGeMatrix3d other)
        {
            for (int i = 0; i < 16; ++i)
            {
                if (Math.Abs(mM[i / 4, i % 4] - other.mM[i / 4, i % 4]) > 1e-10)
                {
                    return false;
                }
            }
            return true;
        }

        public OdGeVector3d getCsXAxis()
        {
            return new OdGeVector3d { x = mM[0, 0], y = mM[1, 0], z = mM[2, 0] };
        }

        public OdGeVector3d getCsYAxis()
        {
            return new OdGeVector3d { x = mM[0, 1], y = mM[1, 1], z = mM[2, 1] };
        }

        public OdGeVector3d getCsZAxis()
        {
            return new OdGeVector3d { x = mM[0, 2], y = mM[1, 2], z = mM[2, 2] };
        }

        public OdGePoint3d getCsOrigin()
        {
            return new OdGePoint3d { x = mM[0, 3], y = mM[1, 3], z = mM[2, 3] };
        }

        /// <summary>
        /// Sets this to a * b (b applied first).
        /// </summary>
        internal OdGeMatrix3d SetProduct(OdGeMatrix3d a, OdGeMatrix3d b)
        {
            double[,] m = new double[4, 4];
            for (int i = 0; i < 16; ++i)
            {
                for (int k = 0; k < 4; ++k)
                {
                    m[i / 4, i % 4] += a.mM[i / 4, k] * b.mM[k, i % 4];
                }
            }
            Array.Copy(m, mM, 16);
            return this;
        }

        internal static OdGeMatrix3d Translation(double x, double y, double z)
        {
            OdGeMatrix3d m = new OdGeMatrix3d();
            m.mM[0, 3] = x;
            m.mM[1, 3] = y;
            m.mM[2, 3] = z;
            return m;
        }

        internal static OdGeMatrix3d RotationZ(double radians)
        {
            OdGeMatrix3d m = new OdGeMatrix3d();
            m.mM[0, 0] = m.mM[1, 1] = Math.Cos(radians);
            m.mM[1, 0] = Math.Sin(radians);
            m.mM[0, 1] = -m.mM[1, 0];
            return m;
        }

        internal static OdGeMatrix3d Scaling(double x, double y, double z)
        {
            OdGeMatrix3d m = new OdGeMatrix3d();
            m.mM[0, 0] = x;
            m.mM[1, 1] = y;
            m.mM[2, 2] = z;
            return m;
        }
    }

    /// <summary>
    /// An axis-aligned box.
    /// </summary>
    public class OdGeExtents3d
    {
        internal OdGePoint3d mMin = new OdGePoint3d(), mMax = new OdGePoint3d();

        public OdGePoint3d minPoint()
        {
            return mMin;
        }

        public OdGePoint3d maxPoint()
        {
            return mMax;
        }
    }
}
