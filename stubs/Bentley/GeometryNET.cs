// Stand-in for the Bentley geometry library (Bentley.GeometryNET): the geometry kinds an iModel element holds, as read by IModel.Open.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bentley.GeometryNET
{
    /// <summary>
    /// A point.
    /// </summary>
    public struct DPoint3d
    {
        /// <summary>
        /// The coordinates.
        /// </summary>
        public double X, Y, Z;
    }

    /// <summary>
    /// A vector.
    /// </summary>
    public struct DVector3d
    {
        /// <summary>
        /// The components.
        /// </summary>
        public double X, Y, Z;
    }

    /// <summary>
    /// A frame: three axes and an origin.
    /// </summary>
    public struct DTransform3d
    {
        /// <summary>
        /// The axes.
        /// </summary>
        public DVector3d ColumnX, ColumnY, ColumnZ;

        /// <summary>
        /// The origin.
        /// </summary>
        public DPoint3d Translation;
    }

    /// <summary>
    /// An angle.
    /// </summary>
    public struct Angle
    {
        /// <summary>
        /// The angle in radians.
        /// </summary>
        public double Radians;

        /// <summary>
        /// The angle in degrees.
        /// </summary>
        public double Degrees => Radians * 180 / Math.PI;
    }
}

namespace Bentley.GeometryNET.Common
{
    /// <summary>Any geometry.</summary>
    public interface IGeometry { }
    /// <summary>Geometry made of other geometry.</summary>
    public interface IAggregate : IGeometry { }
    /// <summary>A group of any geometry.</summary>
    public interface IGroup : IAggregate
    {
        /// <summary>The members.</summary>
        IEnumerable<IGeometry> Members();
    }
    /// <summary>A group of curves.</summary>
    public interface ICurveGroup : IAggregate
    {
        /// <summary>The curves.</summary>
        IEnumerable<ICurve> Curves();
    }
    /// <summary>A group of points.</summary>
    public interface IPointGroup : IAggregate
    {
        /// <summary>The points.</summary>
        IEnumerable<IPoint> Members();
    }
    /// <summary>A group of solids.</summary>
    public interface ISolidGroup : IAggregate
    {
        /// <summary>The solids.</summary>
        IEnumerable<ISolid> Solids();
    }
    /// <summary>A group of surfaces.</summary>
    public interface ISurfaceGroup : IAggregate
    {
        /// <summary>The surfaces.</summary>
        IEnumerable<ISurface> Surfaces();
    }
    /// <summary>A point.</summary>
    public interface IPoint : IGeometry { }
    /// <summary>A solid.</summary>
    public interface ISolid : IGeometry { }
    /// <summary>A surface.</summary>
    public interface ISurface : IGeometry { }
    /// <summary>A curve.</summary>
    public interface ICurve : IGeometry { }
    /// <summary>A curve that is not a chain.</summary>
    public interface IPrimitiveCurve : ICurve { }
    /// <summary>Curves joined end to end.</summary>
    public interface ICurveChain : ICurve
    {
        /// <summary>The curves in order.</summary>
        IEnumerable<IPrimitiveCurve> Curves();
    }

    /// <summary>
    /// A local frame.
    /// </summary>
    public interface IPlacement
    {
        /// <summary>
        /// The frame with unit axes.
        /// </summary>
        void GetNormalizedFrame(out DTransform3d frame);
    }

    /// <summary>
    /// A frame given by its origin, X axis and a vector in its XY plane.
    /// </summary>
    public class Placement : IPlacement
    {
        internal DPoint3d mOrigin;
        internal DVector3d mX, mY;

        /// <summary>
        /// Z is X cross Y; Y is made square to X; all axes have unit length.
        /// </summary>
        public void GetNormalizedFrame(out DTransform3d frame)
        {
            DVector3d x = Unit(mX);
            DVector3d z = Unit(Cross(x, mY));
            frame = new DTransform3d { ColumnX = x, ColumnY = Cross(z, x), ColumnZ = z, Translation = mOrigin };
        }

        static DVector3d Cross(DVector3d a, DVector3d b)
        {
            return new DVector3d { X = a.Y * b.Z - a.Z * b.Y, Y = a.Z * b.X - a.X * b.Z, Z = a.X * b.Y - a.Y * b.X };
        }

        static DVector3d Unit(DVector3d v)
        {
            double length = Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);
            return new DVector3d { X = v.X / length, Y = v.Y / length, Z = v.Z / length };
        }
    }

    /// <summary>
    /// A group of any geometry.
    /// </summary>
    public class Group : IGroup
    {
        internal List<IGeometry> mMembers = new List<IGeometry>();

        /// <summary>The members.</summary>
        public IEnumerable<IGeometry> Members() => mMembers;
    }

    /// <summary>
    /// A polygon mesh: points, and 1-based point indices per polygon (negative: the edge after it
    /// is hidden; 0 ends a polygon).
    /// </summary>
    public class IndexedMesh : ISurface
    {
        internal List<DPoint3d> mCoords;
        internal List<int> mIndices;
        internal List<DVector3d> mColors;

        /// <summary>Colours as red, green, blue from 0 to 1.</summary>
        public IEnumerable<DVector3d> Colors() => mColors;
        /// <summary>The points.</summary>
        public IEnumerable<DPoint3d> Coords() => mCoords;
        /// <summary>The point indices.</summary>
        public IEnumerable<int> CoordIndexs() => mIndices;
    }

    /// <summary>
    /// A planar patch bounded by an outer loop, with holes.
    /// </summary>
    public class SurfacePatch : ISurface
    {
        internal ICurveChain mExterior;
        internal List<ICurveChain> mHoles = new List<ICurveChain>();

        /// <summary>The outer loop.</summary>
        public ICurveChain GetExteriorLoop() => mExterior;
        /// <summary>The holes.</summary>
        public IEnumerable<ICurveChain> HoleLoops() => mHoles;
    }

    /// <summary>
    /// A box between two corners of its placement.
    /// </summary>
    public class Block : ISolid
    {
        internal IPlacement mPlacement;
        internal DPoint3d mLow, mHigh;
        internal bool mCapped;

        /// <summary>The box's values.</summary>
        public void GetBlock(out IPlacement p, out DPoint3d lo, out DPoint3d hi, out bool capped)
        {
            p = mPlacement; lo = mLow; hi = mHigh; capped = mCapped;
        }
    }

    /// <summary>
    /// A cylinder along the placement's Z.
    /// </summary>
    public class CircularCylinder : ISolid
    {
        internal IPlacement mPlacement;
        internal double mLength, mRadius;
        internal bool mCapped;

        /// <summary>The cylinder's values.</summary>
        public void GetCircularCylinder(out IPlacement p, out double length, out double radius, out bool capped)
        {
            p = mPlacement; length = mLength; radius = mRadius; capped = mCapped;
        }
    }

    /// <summary>
    /// A cone along the placement's Z.
    /// </summary>
    public class CircularCone : ISolid
    {
        internal IPlacement mPlacement;
        internal double mLength, mBaseRadius, mTopRadius;
        internal bool mCapped;

        /// <summary>The cone's values.</summary>
        public void GetCircularCone(out IPlacement p, out double length, out double baseRadius, out double topRadius, out bool capped)
        {
            p = mPlacement; length = mLength; baseRadius = mBaseRadius; topRadius = mTopRadius; capped = mCapped;
        }
    }

    /// <summary>
    /// A cone from the placement's origin to an end point.
    /// </summary>
    public class SkewedCone : ISolid
    {
        internal IPlacement mPlacement;
        internal DPoint3d mEnd;
        internal double mStartRadius, mEndRadius;
        internal bool mCapped;

        /// <summary>The cone's values.</summary>
        public void GetSkewedCone(out IPlacement p, out DPoint3d end, out double startRadius, out double endRadius, out bool capped)
        {
            p = mPlacement; end = mEnd; startRadius = mStartRadius; endRadius = mEndRadius; capped = mCapped;
        }
    }

    /// <summary>
    /// A sphere round the placement's origin.
    /// </summary>
    public class Sphere : ISolid
    {
        internal IPlacement mPlacement;
        internal double mRadius;

        /// <summary>The sphere's values.</summary>
        public void GetSphere(out IPlacement p, out double radius)
        {
            p = mPlacement; radius = mRadius;
        }
    }

    /// <summary>
    /// A torus or bent pipe round the placement's Z.
    /// </summary>
    public class TorusPipe : ISolid
    {
        internal IPlacement mPlacement;
        internal double mTorusRadius, mPipeRadius;
        internal Angle mTorusSweep, mPipeSweep;
        internal bool mCapped;

        /// <summary>The torus's values.</summary>
        public void GetTorusPipe(out IPlacement p, out double torusRadius, out double pipeRadius, out Angle torusSweep, out Angle pipeSweep, out bool capped)
        {
            p = mPlacement; torusRadius = mTorusRadius; pipeRadius = mPipeRadius; torusSweep = mTorusSweep; pipeSweep = mPipeSweep; capped = mCapped;
        }
    }

    /// <summary>A hollowed solid.</summary>
    public class ShelledSolid : ISolid { }
    /// <summary>A solid ruled between sections.</summary>
    public class SolidByRuledSweep : ISolid { }
    /// <summary>A solid swept from a surface.</summary>
    public class SolidBySweptSurface : ISolid { }

    /// <summary>
    /// A surface swept by a base curve along a rail curve.
    /// </summary>
    public class SurfaceBySweptCurve : ISurface
    {
        internal ICurve mBase, mRail;

        /// <summary>The swept curve.</summary>
        public ICurve GetBaseGeometry() => mBase;
        /// <summary>The path.</summary>
        public ICurve GetRailCurve() => mRail;
    }

    /// <summary>
    /// A B-spline surface; control points row by row, U varying fastest.
    /// </summary>
    public class BsplineSurface : ISurface
    {
        internal List<DPoint3d> mPoints;
        internal List<double> mWeights, mKnotsU, mKnotsV;
        internal int mCountU, mOrderU, mOrderV;
        internal bool mClosedU, mClosedV;

        /// <summary>The control points.</summary>
        public IEnumerable<DPoint3d> ControlPoints() => mPoints;
        /// <summary>The number of weights; 0 when not rational.</summary>
        public int GetWeightCount() => mWeights.Count;
        /// <summary>The weights.</summary>
        public IEnumerable<double> Weights() => mWeights;
        /// <summary>Control points per row.</summary>
        public int GetNumUControlPoint() => mCountU;
        /// <summary>Whether closed in U.</summary>
        public bool GetClosedU() => mClosedU;
        /// <summary>The order in U.</summary>
        public int GetOrderU() => mOrderU;
        /// <summary>The knots in U.</summary>
        public IEnumerable<double> KnotUs() => mKnotsU;
        /// <summary>The number of rows.</summary>
        public int GetNumVControlPoint() => mPoints.Count / mCountU;
        /// <summary>Whether closed in V.</summary>
        public bool GetClosedV() => mClosedV;
        /// <summary>The order in V.</summary>
        public int GetOrderV() => mOrderV;
        /// <summary>The knots in V.</summary>
        public IEnumerable<double> KnotVs() => mKnotsV;
    }

    /// <summary>
    /// Curves joined end to end.
    /// </summary>
    public class CurveChain : ICurveChain
    {
        internal List<IPrimitiveCurve> mCurves = new List<IPrimitiveCurve>();

        /// <summary>The curves in order.</summary>
        public IEnumerable<IPrimitiveCurve> Curves() => mCurves;
    }

    /// <summary>
    /// A circular arc in the placement's XY plane, angles from its X axis.
    /// </summary>
    public class CircularArc : IPrimitiveCurve
    {
        internal IPlacement mPlacement;
        internal double mRadius;
        internal Angle mStart, mSweep;

        /// <summary>The arc's values.</summary>
        public void GetCircularArc(out IPlacement p, out double radius, out Angle start, out Angle sweep)
        {
            p = mPlacement; radius = mRadius; start = mStart; sweep = mSweep;
        }
    }

    /// <summary>
    /// An elliptic arc in the placement's XY plane, angles from its X axis.
    /// </summary>
    public class EllipticArc : IPrimitiveCurve
    {
        internal IPlacement mPlacement;
        internal double mRadiusX, mRadiusY;
        internal Angle mStart, mSweep;

        /// <summary>The arc's values.</summary>
        public void GetEllipticArc(out IPlacement p, out double rx, out double ry, out Angle start, out Angle sweep)
        {
            p = mPlacement; rx = mRadiusX; ry = mRadiusY; start = mStart; sweep = mSweep;
        }
    }

    /// <summary>
    /// A polyline.
    /// </summary>
    public class LineString : IPrimitiveCurve
    {
        internal List<DPoint3d> mPoints;
        internal bool mClosed;

        /// <summary>The points.</summary>
        public IEnumerable<DPoint3d> Points() => mPoints;
        /// <summary>The number of points.</summary>
        public int GetPointCount() => mPoints.Count;
        /// <summary>Point i, where there is one.</summary>
        public bool TryGetPoint(int i, out DPoint3d p)
        {
            p = i >= 0 && i < mPoints.Count ? mPoints[i] : default(DPoint3d);
            return i >= 0 && i < mPoints.Count;
        }
        /// <summary>Whether the last point joins the first.</summary>
        public bool IsClosed() => mClosed;
    }

    /// <summary>
    /// A straight segment.
    /// </summary>
    public class LineSegment : IPrimitiveCurve
    {
        internal DPoint3d mStart, mEnd;

        /// <summary>The end points.</summary>
        public void GetLineSegment(out DPoint3d a, out DPoint3d b)
        {
            a = mStart; b = mEnd;
        }
        /// <summary>Whether both ends are one point.</summary>
        public bool IsClosed() => mStart.Equals(mEnd);
    }

    /// <summary>
    /// A B-spline curve.
    /// </summary>
    public class BsplineCurve : IPrimitiveCurve
    {
        internal List<DPoint3d> mPoints;
        internal List<double> mKnots, mWeights;
        internal int mOrder;
        internal bool mClosed;

        /// <summary>Whether closed.</summary>
        public bool GetClosed() => mClosed;
        /// <summary>The order (degree + 1).</summary>
        public int GetOrder() => mOrder;
        /// <summary>The control points.</summary>
        public IEnumerable<DPoint3d> ControlPoints() => mPoints;
        /// <summary>The knots.</summary>
        public IEnumerable<double> Knots() => mKnots;
        /// <summary>The weights; none when not rational.</summary>
        public IEnumerable<double> Weights() => mWeights;
    }
}
