using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.DSTV;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Applications.StruWalker.Core.LayoutMarking
{
    /// <summary>
    /// Where secondary parts lie on a main part, in the main part's DSTV coordinates.
    /// </summary>
    public class LayoutMarking
    {
        /// <summary>
        /// A secondary part with a DSTV file that can be laid out on the main part.
        /// </summary>
        public class WeldLayoutPlacementResult
        {
            public WeldLayoutPlacementResult(Entity part, DstvData dstv)
            {
                Part = part;
                Dstv = dstv;
            }

            public Entity Part { get; private set; }
            public DstvData Dstv { get; private set; }
        }

        /// <summary>
        /// A secondary part's DSTV data and the map from its DSTV x, y to the main part's web coordinates.
        /// </summary>
        public class SeconardaryPartTransformations
        {
            private Vector2 mOrigin;
            private Vector2 mXAxis;
            private Vector2 mYAxis;

            public SeconardaryPartTransformations(DstvData dstv, Vector2 origin, Vector2 xAxis, Vector2 yAxis)
            {
                Dstv = dstv;
                mOrigin = origin;
                mXAxis = xAxis;
                mYAxis = yAxis;
            }

            public DstvData Dstv { get; private set; }

            public Vector2 ToMainDstv(double x, double y)
            {
                return mOrigin + mXAxis * x + mYAxis * y;
            }
        }
    }
}
