using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;

namespace TALLENEX.Applications.Cam._3DTools
{
    /// <summary>
    /// Cuts prisms out of a prism where they run right through it along its own direction, as
    /// plate cuts do: the cross-section less the cuts' outlines, swept again.
    /// </summary>
    public static class BREP_Boolean_Subtract
    {
        /// <summary>
        /// Both the solid and the cuts are prisms made by Sweep.SweepFace, whose first two faces
        /// are the start and end caps. Returns a new solid, one lump per remaining region.
        /// </summary>
        public static BrepSolid PerformBREPSubtraction(BrepSolid solid, List<BrepSolid> cuts)
        {
            Face start = solid.FaceList.First();
            List<Vector3> end = solid.FaceList.ElementAt(1).LoopList[0].Sample(), first = start.LoopList[0].Sample();
            Vector3 path = Sweep.Centre(end) - Sweep.Centre(first);
            Vector3 normal;
            List<Vector3>[] section = Sweep.Section(start, path, out normal);
            Plane plane = new Plane(first[0], normal);
            List<List<Vector3>> outlines = cuts.Select(c => c.FaceList.First().LoopList[0].Sample()
                .Select(p => plane.ProjectAlong(p, path)).ToList()).ToList();
            foreach (List<Vector3> outline in outlines.Where(o => Functions.CalculateNormal(o) % normal < 0))
                outline.Reverse();
            Vector3 x = Arc.Perpendicular(normal);
            BrepSolid result = new BrepSolid();
            foreach (Face region in Sweep.Clip(ClipType.Difference, first[0], x, normal * x, section, outlines))
            {
                BrepSolid piece;
                Sweep.SweepFace(region, path, out piece);
                result.MoveLumps(piece);
            }
            return result;
        }
    }
}
