/*
 * Extension helpers that copy an MBS point's X, Y and Z into a Vector3, and report whether a
 * BrepSolid has any edge missing a coedge.
 */
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using MBS = StruMIS.BIMReview.Interop.MBS;
using System;
using System.Linq;

namespace TALLENEX.Applications.StruWalker.Controls
{
    public static class MBSExtensions
    {
        public static Vector3 AsVector3(this MBS.Point point)
        {
            return new Vector3(point.X, point.Y, point.Z);
        }

        public static bool HasMissingCoedges(this BrepSolid solid)
        {
            // The object casts compare plain references, so any overloaded == on the coedge type
            // is bypassed; true when either coedge is null.
            return solid.EdgeList.Where(edge => (object)edge.ForwardCoedge == null || (object)edge.ReversedCoedge == null).Select(edge => edge).Count() > 0;
        }

    }

}
