/*
 * Reads the DSTV data behind a beam's main member to measure its round and long web cells, then
 * either writes those measurements back to the member as attributes or edits the web contours and
 * saves the file. The main member comes either from an assembly through AssemblyWelding or
 * straight from an entity; in the second case assembly is null and every infill step is skipped.
 * SetBimReviewAttributes registers any missing attribute definitions on the parent model and pulls
 * cell and beam sizes through CellBeamExtractor. It then shifts the first cell position with
 * FirstCellAdjustment and indexes infills and long cells along the beam from that position.
 * TidyUpMainDstvFile straightens the web outline where end cells cross the beam ends and, with an
 * assembly, adds infill holes and replaces the CAM file.
 */
using TALLENEX.Applications.StruWalker.Controls.Welding;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Applications.StruWalker.Core.LayoutMarking;
using TALLENEX.DSTV;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.Boolean2D;
using TALLENEX.Shared.ModelObjects;
using TALLENEX.Shared.StruCad;
using TALLENEX.StruCam;

using System;
using System.Collections.Generic;
using System.Linq;

namespace TALLENEX.Applications.StruWalker.Controls.Cell_Beam
{
    internal class CellBeam
    {
        /// <summary>
        /// The part whose DSTV file is read and edited and whose attributes are set; Extractor and
        /// SetBimReviewAttributes return early when it is null.
        /// </summary>
        private Entity mMainMember;
        /// <summary>
        /// Null when built from a bare entity, so infill attributes and infill holes are then
        /// skipped.
        /// </summary>
        public Assembly assembly { get; }
        /// <summary>
        /// Built once from the main member and shared by both infill paths, which use it to filter
        /// secondary parts and build their transformations.
        /// </summary>
        private readonly DstvTransformation _dstvTransformation;

        /// <summary>
        /// Finds the assembly's main part through AssemblyWelding; the transformation helper is
        /// built from that part, so the part must be found first.
        /// </summary>
        public CellBeam(Assembly currentAssembly)
        {
            assembly = currentAssembly;
            var _assemblyWelding = new AssemblyWelding(assembly);
            mMainMember = _assemblyWelding.GetMainPart(assembly);
            this._dstvTransformation = new DstvTransformation(mMainMember);

        }

        /// <summary>
        /// Uses the entity itself as the main member with no assembly, so only web geometry and the
        /// non-infill attributes are handled.
        /// </summary>
        public CellBeam(Entity entity)
        {
            assembly = null;
            mMainMember = entity;
            this._dstvTransformation = new DstvTransformation(mMainMember);
        }

 

        private string mAssemblyMark = "";


        /// <summary>
        /// Loads the main member's DSTV data and removes end cut-outs from the web outline; with an
        /// assembly it then adds infill holes and saves. Nothing happens without an ID attribute or
        /// a CAM file name.
        /// </summary>
        public void TidyUpMainDstvFile(CellBeamExtractor.CellProperties cellProperties, CellBeamExtractor.BeamProperties beamProperties)
        {

            if(mMainMember.GetAttribute<int>("ID", out int id))
            {
                var mainDstv = mMainMember.GetCamFileName();
                if (!string.IsNullOrEmpty(mainDstv))
                {
                    var dstvData = mainDstv.GetDstvData();
                    // This changes dstvData only in memory; the file is saved by UpdateDstvFile
                    // through MoveHolesFromInfills, so both edits go into one write.
                    RemoveCutOutsAtEndsOfBeam(dstvData, cellProperties, beamProperties);

                    if (assembly != null)
                    {
                        MoveHolesFromInfills(dstvData, cellProperties);
                    }

                }
            }
        }

        /// <summary>
        /// Returns false only for a null main member or unreadable DSTV data; with no ID attribute
        /// or CAM file name it returns true, with both outputs left at the zeroed structs created
        /// below.
        /// </summary>
        public bool Extractor(out CellBeamExtractor.CellProperties cellProperties, out CellBeamExtractor.BeamProperties beamProperties)
        {
            
            cellProperties = new CellBeamExtractor.CellProperties();
            beamProperties = new CellBeamExtractor.BeamProperties();

            if (mMainMember == null)
            {
                return false;
            }


            if (mMainMember.GetAttribute<int>("ID", out int id))
            {
                var mainDstv = mMainMember.GetCamFileName();
                if (!string.IsNullOrEmpty(mainDstv))
                {
                    var dstvData = mainDstv.GetDstvData();

                    if (dstvData == null)
                    {
                        return false;
                    }

                    var extractor = new CellBeamExtractor(dstvData);

                    extractor.GetParametersNoInfills(out cellProperties, out beamProperties);
                }
            }
            return true;
        }
        /// <summary>
        /// Registers missing attribute definitions, then measures the main member's cells and
        /// writes the sizes, the first-cell position, the infill indexes and the long-cell indexes
        /// onto it.
        /// </summary>
        public void SetBimReviewAttributes()
        {
            if (mMainMember == null)
            {
                return;
            }

            var parentModel = mMainMember.ParentModel;
            // Each definition is added only when no definition with that key exists yet, so
            // calling this again does not add it twice.
            if(parentModel.AttributeDefinitions.FirstOrDefault(x => x.Key == "Dalrezo Infills") == null)
            {
                parentModel.AddAttributeDefinition("Dalrezo Infills", typeof(Dictionary<int, InfillType>));
            }
            

            if (parentModel.AttributeDefinitions.FirstOrDefault(x => x.Key == "Dalrezo LongCells") == null)
            {
                parentModel.AddAttributeDefinition("Dalrezo LongCells", typeof(List<int>));
            }
            if (parentModel.AttributeDefinitions.FirstOrDefault(x => x.Key == "Dalrezo Top Tee Height") == null)
            {
                parentModel.AddAttributeDefinition("Dalrezo Top Tee Height", typeof(float));
            }
            if (parentModel.AttributeDefinitions.FirstOrDefault(x => x.Key == "Dalrezo Bottom Tee Height") == null)
            {
                parentModel.AddAttributeDefinition("Dalrezo Bottom Tee Height", typeof(float));
            }
            if (parentModel.AttributeDefinitions.FirstOrDefault(x => x.Key == "Dalrezo Beam Valid") == null)
            {
                parentModel.AddAttributeDefinition("Dalrezo Beam Valid", typeof(bool));
            }

            if (mMainMember.GetAttribute<int>("ID", out int id))
            {
                var mainDstv = mMainMember.GetCamFileName();
                if (!string.IsNullOrEmpty(mainDstv))
                {
                    var dstvData = mainDstv.GetDstvData();

                    if (dstvData == null)
                    {
                        return;
                    }

                    var extractor = new CellBeamExtractor(dstvData);

                    extractor.GetParametersNoInfills(out CellBeamExtractor.CellProperties cellProperties, out CellBeamExtractor.BeamProperties beamProperties);
                    mMainMember.SetAttribute<float>("Dalrezo Height", (float)beamProperties.overallHeight);
                    // Stored as a diameter, so a radius of 150 is written as 300.
                    mMainMember.SetAttribute<float>("Dalrezo Cell Diameter", (float)(2 * cellProperties.cellRadius));
                    mMainMember.SetAttribute<float>("Dalrezo Cell Pitch", (float)cellProperties.pitch);
                    mMainMember.SetAttribute<float>("Dalrezo Cell Offset", (float)cellProperties.offset);
                    mMainMember.SetAttribute<float>("Dalrezo Top Tee Height", (float)beamProperties.topTeeHeight);
                    mMainMember.SetAttribute<float>("Dalrezo Bottom Tee Height", (float)beamProperties.bottomTeeHeight);

                    //// this section sets the distance to first cell and other attributes.
                    cellProperties.distanceToFirstCell = FirstCellAdjustment(cellProperties);
                    mMainMember.SetAttribute<float>("Dalrezo Distance to First Cell", (float)cellProperties.distanceToFirstCell);

                    List<Cell> orderedCellList = extractor.GetOrderedCells(cellProperties.cellRadius, dstvData.InternalContours.ToList());
                    double numberOfPitches = Math.Truncate(dstvData.Header.Length - cellProperties.distanceToFirstCell) / cellProperties.pitch;
                    double currentDistance = cellProperties.distanceToFirstCell;

                    // AddInfillAttributes and AddLongCellAttributes both count cell positions from
                    // the adjusted distanceToFirstCell set above, so they must run after that
                    // adjustment.
                    AddInfillAttributes(numberOfPitches, orderedCellList, currentDistance, cellProperties, dstvData);

                    AddLongCellAttributes(extractor, dstvData, cellProperties);

                }
            }
        }

        /// <summary>
        /// Each long cell's start X is turned into a whole number of pitches from
        /// distanceToFirstCell, and the list of those numbers is stored on the member.
        /// </summary>
        private void AddLongCellAttributes(CellBeamExtractor extractor, DstvData dstvMainPartData, CellBeamExtractor.CellProperties cellProperties)
        {
            var longCellsStartPosition = extractor.LongCellsStartPosition(dstvMainPartData.InternalContours.ToList(), cellProperties.cellRadius);

            var longCellIndexes = GetLongCellIndexes(longCellsStartPosition, cellProperties);
            this.mMainMember.SetAttribute<List<int>>("Dalrezo LongCells", longCellIndexes);
        }

        /// <summary>
        /// Maps each infill's X position to a cell index along the beam and stores the map as
        /// "Dalrezo Infills". Index 0 is used only when a cell lies one pitch before
        /// distanceToFirstCell.
        /// </summary>
        private void AddInfillAttributes(double numberOfPitches, List<Cell> cells, double currentDistance, CellBeamExtractor.CellProperties cellProperties, DstvData dstvMainPartData)
        {
            if (this.assembly != null)
            {
                if (this.mMainMember.GetAttribute<int>("ID", out var attribId))
                {
                    // Extracting the infills from the assembly for the main member
                    var intersectedSecondaryParts = this.assembly.GetSecondaryParts(attribId);
                    // Both start empty and are handed to the transformation helper calls below;
                    // dstvTransformations is what GetInfillTypes then reads.
                    Dictionary<Entity, LayoutMarking.SeconardaryPartTransformations> dstvTransformations = new Dictionary<Entity, LayoutMarking.SeconardaryPartTransformations>();
                    Dictionary<Guid, LayoutMarking.WeldLayoutPlacementResult> placementResults = new Dictionary<Guid, LayoutMarking.WeldLayoutPlacementResult>();
                    // Removes non-infills from intersectedSecondaryParts in place, so the filter
                    // and transformation calls that follow see only infills.
                    this.FilterOutNonInfills(intersectedSecondaryParts);
                    _dstvTransformation.FilterOutSecondaryPartsWithUnSupportedDstv(intersectedSecondaryParts, placementResults);
                    var mainMemberTranslationAdjustment = _dstvTransformation.GetMainMemberTranslationAdjustment(dstvMainPartData);
                    _dstvTransformation.CreateDstvTransformationsForSecondaryParts(placementResults, mainMemberTranslationAdjustment, dstvTransformations, intersectedSecondaryParts);
                    // Each result's Key is an infill's X position on the main part, which is
                    // compared below with cell X positions; its Value is the InfillType stored for
                    // that cell.
                    var results = DstvTransformation.GetInfillTypes(dstvMainPartData, dstvTransformations, cellProperties.cellRadius);

                    var currentCellIndex = 1;   
                    // if the end cell i.e. the cell immediately at the end of the beam is the same radius as its adjacent same could be considered as a long cell. This check takes this into account.
                    if (HasCellZero(cellProperties))
                    {
                        currentCellIndex = 0;
                    }


                    // Example: distanceToFirstCell 300, pitch 400, radius 150 gives -100 > -150 in
                    // HasCellZero, so counting starts at X -100 with index 0.
                    double curDist = cellProperties.distanceToFirstCell;
                    if (HasCellZero(cellProperties))
                    {
                        curDist = cellProperties.distanceToFirstCell - cellProperties.pitch;
                    }

                    Dictionary<int, InfillType> dictionaryOutput = new Dictionary<int, InfillType>();
                    // Each infill is matched to the first cell position within 0.1 of its X.
                    // Continuing the example, an infill at 700 passes -100 (index 0) and 300
                    // (index 1) and matches 700 as index 2. An infill that matches no position
                    // below Header.Length + cellRadius is left out, and two infills that match one
                    // index make Add throw.
                    foreach (var result in results)
                    {
                        var infillPos = result.Key;
                        var dist = curDist;
                        var cellCount = currentCellIndex;
                        while (dist < dstvMainPartData.Header.Length + cellProperties.cellRadius)
                        {
                            var err = Math.Abs(infillPos - dist);
                            if (err < 0.1)
                            {
                                dictionaryOutput.Add(cellCount, result.Value);
                                break;
                            }

                            cellCount++;
                            dist += cellProperties.pitch;

                        }
                    }

                    this.mMainMember.SetAttribute<Dictionary<int, InfillType>>("Dalrezo Infills", dictionaryOutput);
                }
            }
        }

        /// <summary>
        /// Builds the infill transformations the same way AddInfillAttributes does.
        /// ModifyDstvMainPartWithHolesFromInfills then changes the main part's DSTV data using cell
        /// pitch, first-cell X and radius, and the result is saved.
        /// </summary>
        private void MoveHolesFromInfills(DstvData dstvMainPartData, CellBeamExtractor.CellProperties cellProperties)
        {
            if (this.assembly != null)
            {
                if (this.mMainMember.GetAttribute<int>("ID", out var attribId))
                {
                    // Extracting the infills from the assembly for the main member
                    var intersectedSecondaryParts = this.assembly.GetSecondaryParts(attribId);
                    Dictionary<Entity, LayoutMarking.SeconardaryPartTransformations> dstvTransformations = new Dictionary<Entity, LayoutMarking.SeconardaryPartTransformations>();
                    Dictionary<Guid, LayoutMarking.WeldLayoutPlacementResult> placementResults = new Dictionary<Guid, LayoutMarking.WeldLayoutPlacementResult>();
                    this.FilterOutNonInfills(intersectedSecondaryParts);
                    this._dstvTransformation.FilterOutSecondaryPartsWithUnSupportedDstv(intersectedSecondaryParts, placementResults);
                    var mainMemberTranslationAdjustment = this._dstvTransformation.GetMainMemberTranslationAdjustment(dstvMainPartData);
                    this._dstvTransformation.CreateDstvTransformationsForSecondaryParts(placementResults, mainMemberTranslationAdjustment, dstvTransformations, intersectedSecondaryParts);

                    DstvTransformation.ModifyDstvMainPartWithHolesFromInfills(dstvMainPartData, dstvTransformations, cellProperties.pitch, cellProperties.distanceToFirstCell, cellProperties.cellRadius);

                    // Saves everything changed in dstvMainPartData, including the end cut-outs
                    // removed earlier in TidyUpMainDstvFile.
                    this.UpdateDstvFile(dstvMainPartData);
                }
            }
        }

        /// <summary>
        /// Writes the DSTV data to the temporary folder under the existing file name, then replaces
        /// the model's CAM file. "Dalrezo Beam Valid" records whether that replace succeeded.
        /// </summary>
        private void UpdateDstvFile(DstvData dstvMainPartData)
        {
            var tempFolder = ApplicationFolders.GetTemporaryFolder();
            var mainDstv = this.mMainMember.GetCamFileName();
            if (!string.IsNullOrEmpty(mainDstv))
            {

                // GetFileName drops the folder part of the CAM file name, so the copy is written
                // directly into the temporary folder that AddOrReplaceCamFile is given.
                var dstvPath = System.IO.Path.GetFileName(mainDstv);
                var path = System.IO.Path.Combine(tempFolder, dstvPath);
                dstvMainPartData.Write(path);

                var camfileWrite = this.mMainMember.ParentModel.CamFileContainer.AddOrReplaceCamFile(tempFolder, dstvPath);
                this.mMainMember.SetAttribute<bool>("Dalrezo Beam Valid", camfileWrite);
            }

        }

        /// <summary>
        /// Example: a start of 1300 with distanceToFirstCell 100 and pitch 400 gives 3.0, so index
        /// 3 is added, while a start of 1250 gives 2.875 and is skipped. Index 0 here is the cell
        /// at distanceToFirstCell itself.
        /// </summary>
        private static List<int> GetLongCellIndexes(List<double> longCellsStartPosition, CellBeamExtractor.CellProperties cellProperties)
        {
            List<int> ItoReturn = new List<int>();
            foreach (var longcell in longCellsStartPosition) 
            {
                double timesPitch = (longcell - cellProperties.distanceToFirstCell) / cellProperties.pitch;
                // Values within 0.001 of a whole number on either side pass, e.g. 3.0004 and 2.9996.
                if (Math.Abs(timesPitch - Math.Round(timesPitch)) < 0.001)
                {
                    ItoReturn.Add((int)Math.Round(timesPitch));
                }
            }

            return ItoReturn;
        }

        /// <summary>
        /// True when a cell one pitch before distanceToFirstCell would still reach into the beam,
        /// with its centre less than one radius left of X = 0. Example: 300, pitch 400, radius 150
        /// gives -100 &gt; -150, so true; with 200 it gives -200, so false.
        /// </summary>
        private bool HasCellZero(CellBeamExtractor.CellProperties cellProperties)
        {
            return cellProperties.distanceToFirstCell - cellProperties.pitch > -cellProperties.cellRadius;
        }
     

        /// <summary>
        /// Moves the first cell back by one pitch, once only, when it lies more than a pitch from X
        /// = 0. Example: 500 with pitch 400 becomes 100, while 300 stays 300.
        /// </summary>
        private double FirstCellAdjustment(CellBeamExtractor.CellProperties cellProperties)
        {
            double itoReturn = cellProperties.distanceToFirstCell;
            if (cellProperties.distanceToFirstCell - cellProperties.pitch > 0)
            {
                itoReturn = cellProperties.distanceToFirstCell - cellProperties.pitch;
            }
            return itoReturn;
        }

        /// <summary>
        /// Walks backwards so that RemoveAt does not shift entries still to be checked; the
        /// caller's list is changed in place.
        /// </summary>
        private void FilterOutNonInfills(List<Entity> secondaryPartsList)
        {
            for (int i = secondaryPartsList.Count - 1; i >= 0; i--)
            {
                if (!DstvTransformation.IsAnInfill(secondaryPartsList[i]))
                {
                    secondaryPartsList.RemoveAt(i);
                }
            }


        }

        /// <summary>
        /// Places a cell circle at each end of the web outline and passes it, with that end's line,
        /// to RemoveEndCut; with no web outer contour nothing changes.
        /// </summary>
        private void RemoveCutOutsAtEndsOfBeam(DstvData dstvMainPartData, CellBeamExtractor.CellProperties cellProperties, CellBeamExtractor.BeamProperties beamProperties)
        {
            var webContour = dstvMainPartData.ExternalContours.FirstOrDefault(x => x.Face == Face.Web);
            if (webContour == null)
            {
                return;
            }
            double firstCellStartLocation = cellProperties.distanceToFirstCell;
            if (HasCellZero(cellProperties))
            {
                firstCellStartLocation -= cellProperties.pitch;
            }
            // The circle sits at Y = bottomTeeHeight and takes the cell radius.
            var centre = new Vector2(firstCellStartLocation, beamProperties.bottomTeeHeight);

            var circ = new Circle2(centre, cellProperties.cellRadius);
            // The start end is the line built from (0, 0) and (0, 1), which lies on X = 0.
            var topLine = new Line2(new Vector2(0, 0), new Vector2(0, 1));
            RemoveEndCut(circ, topLine, webContour);
            double firstCellLocation = firstCellStartLocation;
            // Steps by pitch to the last cell position below Header.Length + cellRadius. Example:
            // start -100, pitch 400, length 2000, radius 150 stops once the position reaches 1750
            // or more, at 1900.
            while (firstCellLocation < dstvMainPartData.Header.Length + cellProperties.cellRadius - cellProperties.pitch)
            {
                firstCellLocation += cellProperties.pitch;
            }

            centre = new Vector2(firstCellLocation, beamProperties.bottomTeeHeight);
            circ = new Circle2(centre, cellProperties.cellRadius);
            // The far end uses the same (0, 1) vector, starting from (Header.Length, 0).
            topLine = new Line2(new Vector2(dstvMainPartData.Header.Length, 0), new Vector2(0, 1));
            RemoveEndCut(circ, topLine, webContour);
        }

        /// <summary>
        /// Distance from the last full-pitch cell position to the end. Example: length 2000, pitch
        /// 400, distanceToFirstCell 300 gives 4 full pitches and 2000 - 1600 - 300 = 100.
        /// </summary>
        public double DistanceToLastCell(double length, double pitch, double distanceToFirstCell)
        {
            double fullPitches = NumberOfFullPitches(length, pitch, distanceToFirstCell);
            return length - fullPitches * pitch - distanceToFirstCell;
        }
        /// <summary>
        /// Truncates toward zero, so 1700 / 400 = 4.25 becomes 4.
        /// </summary>
        public int NumberOfFullPitches(double length, double pitch, double distanceToFirstCell)
        {
            return (int)Math.Truncate((length - distanceToFirstCell) / pitch);
        }

        /// <summary>
        /// Only acts when the circle crosses the end line at two points and the outline has a point
        /// at each. Each crossing is matched to the last contour point within 0.25 of it in X and Y.
        /// </summary>
        private static void RemoveEndCut(Circle2 circ2, Line2 line2, DstvContour webContour)
        {
            var possibleStartEndLocations = circ2.IntersectionWith(line2);

            if (possibleStartEndLocations.Length == 2)
            {
                var tobeRemovedIndexes = new List<int>();
                for (int i = 0; i < possibleStartEndLocations.Length; i++)
                {
                    var indexAtLocation = -1;
                    for (int j = 0; j < webContour.ContourPoints.Count; j++)
                    {
                        if (Math.Abs(webContour.ContourPoints[j].X - possibleStartEndLocations[i].X) < 0.25 && Math.Abs(webContour.ContourPoints[j].Y - possibleStartEndLocations[i].Y) < 0.25)
                        {
                            indexAtLocation = j;

                        }
                    }

                    if (indexAtLocation != -1)
                    {
                        tobeRemovedIndexes.Add(indexAtLocation);
                    }
                }

                // An end whose outline has no point at a crossing has no cut-out to straighten.
                if (tobeRemovedIndexes.Count < 2)
                {
                    return;
                }
                // Sorting puts the two matches in contour order. Example: matches at 9 and 5
                // become 5 and 9, both radii are cleared and points 6 to 8 are removed, so point 5
                // joins point 9 directly. If both crossings match one point, numberToRemove is -1
                // and only that radius is cleared.
                tobeRemovedIndexes.Sort();
                int numberToRemove = tobeRemovedIndexes[1] - tobeRemovedIndexes[0] - 1;
                webContour.ContourPoints[tobeRemovedIndexes[0]].Radius = 0;
                webContour.ContourPoints[tobeRemovedIndexes[1]].Radius = 0;

                if (numberToRemove > 0)
                {
                    webContour.ContourPoints.RemoveRange(tobeRemovedIndexes[0] + 1, numberToRemove);
                }
            }
        }
    }
}
