using System;
using System.Collections.Generic;
using System.Linq;
using TALLENEX.Applications.Cam.Geometry;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.DSTV;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.Boolean2D;
using TALLENEX.StruCam;

namespace TALLENEX.Applications.StruWalker.Core.LayoutMarking
{
    /// <summary>
    /// Lays secondary parts (infill plates) onto the web of a main part in DSTV coordinates. A member's DSTV x runs
    /// along its local Z and its DSTV y is its local Y measured from the bottom of the section, whose local origin is at
    /// mid height; a plate's DSTV x and y are its local X and Y.
    /// </summary>
    public class DstvTransformation
    {
        private const double Tolerance = 0.1;

        private Entity mMainPart;

        public DstvTransformation(Entity mainPart)
        {
            mMainPart = mainPart;
        }

        /// <summary>
        /// Drops the parts whose CAM file cannot be read or has no outer contour; the others get a placement each.
        /// </summary>
        public void FilterOutSecondaryPartsWithUnSupportedDstv(List<Entity> parts, Dictionary<Guid, LayoutMarking.WeldLayoutPlacementResult> placements)
        {
            for (int i = parts.Count - 1; i >= 0; i--)
            {
                string camFile = parts[i].GetCamFileName();
                DstvData dstv = camFile == null ? null : camFile.GetDstvData();
                if (dstv == null || !dstv.ExternalContours.Any())
                {
                    parts.RemoveAt(i);
                    continue;
                }
                placements[Guid.NewGuid()] = new LayoutMarking.WeldLayoutPlacementResult(parts[i], dstv);
            }
        }

        /// <summary>
        /// What is added to the main part's local Z and Y to give its DSTV x and y: half the section's height in y.
        /// </summary>
        public Vector2 GetMainMemberTranslationAdjustment(DstvData mainDstv)
        {
            return new Vector2(0, mainDstv.Header.ProfileHeight / 2);
        }

        /// <summary>
        /// For each placed part in the list, the map from its DSTV x, y to the main part's, through the two parts'
        /// transforms.
        /// </summary>
        public void CreateDstvTransformationsForSecondaryParts(Dictionary<Guid, LayoutMarking.WeldLayoutPlacementResult> placements, Vector2 adjustment,
            Dictionary<Entity, LayoutMarking.SeconardaryPartTransformations> transformations, List<Entity> parts)
        {
            Matrix4 toMain;
            if (!mMainPart.EntityTransform.GetInverseAffine(out toMain))
            {
                return;
            }
            foreach (LayoutMarking.WeldLayoutPlacementResult placement in placements.Values.Where(x => parts.Contains(x.Part)))
            {
                Matrix4 partToMain = toMain * placement.Part.EntityTransform;
                Vector2 origin = ToDstv(partToMain * Vector3.Zero, adjustment);
                transformations[placement.Part] = new LayoutMarking.SeconardaryPartTransformations(placement.Dstv, origin,
                    ToDstv(partToMain * Vector3.XAxis, adjustment) - origin, ToDstv(partToMain * Vector3.YAxis, adjustment) - origin);
            }
        }

        /// <summary>
        /// Each infill's position along the beam (the middle of its outline's length) and whether its outline covers
        /// the cell's whole height.
        /// </summary>
        public static IEnumerable<KeyValuePair<double, InfillType>> GetInfillTypes(DstvData mainDstv, Dictionary<Entity, LayoutMarking.SeconardaryPartTransformations> transformations,
            double radius)
        {
            foreach (LayoutMarking.SeconardaryPartTransformations transformation in transformations.Values)
            {
                List<Vector2> outline = Outline(transformation.Dstv.ExternalContours.First()).Select(p => transformation.ToMainDstv(p.X, p.Y)).ToList();
                double height = outline.Max(p => p.Y) - outline.Min(p => p.Y);
                yield return new KeyValuePair<double, InfillType>((outline.Min(p => p.X) + outline.Max(p => p.X)) / 2,
                    height >= 2 * radius - Tolerance ? InfillType.Full : InfillType.Partial);
            }
        }

        /// <summary>
        /// Copies the infills' holes that fall within a cell (within one radius along the beam of a cell centre at
        /// firstCell plus a whole number of pitches) into the main part's BO block on the web.
        /// </summary>
        public static void ModifyDstvMainPartWithHolesFromInfills(DstvData mainDstv, Dictionary<Entity, LayoutMarking.SeconardaryPartTransformations> transformations,
            double pitch, double firstCell, double radius)
        {
            List<string> holes = new List<string>();
            foreach (LayoutMarking.SeconardaryPartTransformations transformation in transformations.Values)
            {
                foreach (string line in transformation.Dstv.Blocks.Where(x => x.Name == "BO").SelectMany(x => x.Lines))
                {
                    Face face = Face.Web;
                    DstvContourPoint hole = DstvData.ParseLine(line, ref face);
                    Vector2 position = transformation.ToMainDstv(hole.X, hole.Y);
                    double cellX = firstCell + Math.Round((position.X - firstCell) / pitch) * pitch;
                    if (Math.Abs(position.X - cellX) <= radius)
                    {
                        hole.X = position.X;
                        hole.Y = position.Y;
                        holes.Add(DstvData.FormatLine('v', hole));
                    }
                }
            }
            if (holes.Count > 0)
            {
                DstvBlock block = new DstvBlock("BO");
                block.Lines.AddRange(holes);
                mainDstv.Blocks.Add(block);
            }
        }

        /// <summary>
        /// An infill is a plate.
        /// </summary>
        public static bool IsAnInfill(Entity part)
        {
            return part.Body.Type == Body.BodyType.Plate;
        }

        /// <summary>
        /// The contour's points, with its arcs sampled about every degree.
        /// </summary>
        private static IEnumerable<Vector2> Outline(DstvContour contour)
        {
            foreach (Edge2D edge in ContourConvertor.CreateDstvLoop(contour).Edges)
            {
                yield return edge.Start;
                ArcEdge2D arc = edge as ArcEdge2D;
                if (arc != null)
                {
                    double start = Math.Atan2(arc.Start.Y - arc.Centre.Y, arc.Start.X - arc.Centre.X);
                    double sweep = Math.Atan2(arc.End.Y - arc.Centre.Y, arc.End.X - arc.Centre.X) - start;
                    sweep = arc.Clockwise ? -((-sweep + 4 * Math.PI) % (2 * Math.PI)) : (sweep + 4 * Math.PI) % (2 * Math.PI);
                    int steps = (int)Math.Ceiling(Math.Abs(sweep) * 180 / Math.PI);
                    for (int i = 1; i < steps; ++i)
                    {
                        double angle = start + sweep * i / steps;
                        yield return arc.Centre + new Vector2(Math.Cos(angle), Math.Sin(angle)) * arc.Radius;
                    }
                }
            }
        }

        private static Vector2 ToDstv(Vector3 mainLocal, Vector2 adjustment)
        {
            return new Vector2(mainLocal.Z + adjustment.X, mainLocal.Y + adjustment.Y);
        }
    }
}
