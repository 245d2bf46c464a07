/*
 * Derives cell and beam measurements from a part's DSTV data. Web inner contours become loops; a
 * loop that is a single arc of the largest radius gives one cell, and a loop of two arcs in four
 * edges gives two cells at its arc centres, which is how long cells are counted. Beam heights come
 * from the numbers in the profile name, while cell pitch, first-cell X and vertical offset come
 * from the sorted cell centres. CellBeam calls GetParametersNoInfills first, then GetOrderedCells
 * and LongCellsStartPosition with the radius found there.
 */
using TALLENEX.Applications.Cam.Geometry;
using TALLENEX.Applications.StruWalker.Controls.AWS;
using TALLENEX.DSTV;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.Boolean2D;
using TALLENEX.Shared.StruCad;
using TALLENEX.StruCam;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TALLENEX.Applications.StruWalker.Controls.Cell_Beam
{
    public enum CellType
    {
        Full,
        Left,
        Right,
        Bottom,
        Top
    }
    public class CellBeamExtractor
    {
        public DstvData dstvData { get; set; }
        /// <summary>
        /// Tolerance for matching radii, cell spacing and vertical offset, and for deciding which
        /// negative radii count in ExtractElonglatedCells.
        /// </summary>
        private const double TOLD1 = 0.10;

        public CellBeamExtractor(DstvData data)
        {
            dstvData = data;
        }
        /// <summary>
        /// Cell measurements in DSTV part coordinates, filled by GetParameters or
        /// GetParametersNoInfills.
        /// </summary>
        public struct CellProperties
        { 
            public double cellRadius;
            /// <summary>
            /// Cell centre Y measured up from bottomTeeHeight, taken from the first cell.
            /// </summary>
            public double offset;
            public double distanceToFirstCell; // this is the X coordinate of the center of the first cell
            /// <summary>
            /// X gap between neighbouring cell centres.
            /// </summary>
            public double pitch;
        }

        /// <summary>
        /// Needs at least two cells, or the indexing below throws. Returns false when the profile
        /// name gives no beam sizes, or spacing or height differs from the first pair by more than TOLD1.
        /// </summary>
        public bool GetParameters(out CellProperties cellProps, out BeamProperties beamProps)
        {
            bool ItoReturn = true;
            var ikContour = dstvData.InternalContours.Where(x=>x.Face == Face.Web).ToList();
            cellProps.cellRadius = GetMaxRadius(ikContour);

            // This replaces the initial true with the profile-name result; the checks that follow
            // can only turn it false.
            ItoReturn = GetBasicParameters(dstvData.Header.ProfileName, out beamProps);
            
            var cells = ExtractCells(ikContour, cellProps.cellRadius);
            cells = cells.OrderBy(x => x.Centre.X).ToList();
            cellProps.distanceToFirstCell = cells[0].Centre.X;
            // Pitch comes from the first two cells, and every later gap must match it within
            // TOLD1. Example: centres 300, 700 and 1100.2 give a pitch of 400 and a gap of 400.2,
            // which is 0.2 off, so the result is false.
            cellProps.pitch = cells[1].Centre.X - cells[0].Centre.X;
            for (int i = 2; i < cells.Count; i++)
            {
                if (Math.Abs(cells[i].Centre.X - cells[i - 1].Centre.X - cellProps.pitch) > TOLD1)
                {
                    ItoReturn = false;
                }
            }

            cellProps.offset = cells[0].Centre.Y - beamProps.bottomTeeHeight;
            for (int i = 1; i < cells.Count; i++)
            {
                if(Math.Abs(cells[i].Centre.Y - beamProps.bottomTeeHeight - cellProps.offset) > TOLD1)
                {
                    ItoReturn = false;
                }
            }

            return ItoReturn;
        }

        /// <summary>
        /// Pitch is the smallest centre gap, so cells missing where infills sit don't make the
        /// pitch larger. It returns false on a profile name that gives no beam sizes or on offset
        /// mismatch.
        /// </summary>
        public bool GetParametersNoInfills(out CellProperties cellProps, out BeamProperties beamProps)
        {
            bool ItoReturn = true;
            var ikContour = dstvData.InternalContours.Where(x => x.Face == Face.Web).ToList();
            
            cellProps.cellRadius = GetMaxRadius(ikContour);
            
            ItoReturn = GetBasicParameters(dstvData.Header.ProfileName, out beamProps);

            var orderedCells = GetOrderedCells(cellProps.cellRadius, ikContour);

            // Example: centres 300, 700 and 1500 with no cell at 1100 give gaps of 400 and 800, so
            // the pitch is 400. With one cell the pitch stays double.MaxValue, and with none
            // orderedCells[0] throws.
            double minCellAndPitchDiff = double.MaxValue;
            for (int i =1;i<orderedCells.Count;i++)
            {
                if((orderedCells[i].Centre.X - orderedCells[i-1].Centre.X < minCellAndPitchDiff))
                    minCellAndPitchDiff = orderedCells[i].Centre.X - orderedCells[i-1].Centre.X;
            }

            cellProps.distanceToFirstCell = orderedCells[0].Centre.X;
            cellProps.pitch = minCellAndPitchDiff;

            // Offset comes from the first cell, and every other centre must sit within TOLD1 of
            // the same height.
            cellProps.offset = orderedCells[0].Centre.Y - beamProps.bottomTeeHeight;
            for (int i = 1; i < orderedCells.Count; i++)
            {
                if (Math.Abs(orderedCells[i].Centre.Y - beamProps.bottomTeeHeight - cellProps.offset) > TOLD1)
                {
                    ItoReturn = false;
                }
            }

            return ItoReturn;
        }

        /// <summary>
        /// Cells from ExtractCells sorted by centre X, so index 0 has the lowest X.
        /// </summary>
        public List<Cell> GetOrderedCells(double radius, List<DstvContour> ikContour)
        {
            var cells = ExtractCells(ikContour, radius);

            return cells.OrderBy(x => x.Centre.X).ToList();
        }


        /// <summary>
        /// Largest absolute point radius on the given contours, ignoring sign; 0 when no point has
        /// a radius.
        /// </summary>
        private static double GetMaxRadius(List<DstvContour> ikContour)
        {
            double maxRad = 0;
            foreach (var contour in ikContour)
            {
                foreach (var pt in contour.ContourPoints)
                {
                    if (Math.Abs(pt.Radius) > maxRad)
                    {
                        maxRad = Math.Abs(pt.Radius);
                    }
                }
            }

            return maxRad;
        }
        /// <summary>
        /// Heights read from the profile name; all three stay zero when the name does not split
        /// into eight numbers.
        /// </summary>
        public struct BeamProperties
        {
            public double overallHeight;
            public double topTeeHeight;
            public double bottomTeeHeight;
        }

        private bool GetBasicParameters(string profileName, out BeamProperties beamProps)
        {
            bool ItoReturn = false;
            string beamDescriptor = profileName.Replace("DALREZO", "");
            var characters = new char[] { '-', '*' };
            var splitDescriptor = beamDescriptor.Split(characters).Select(s => Convert.ToDouble(s, CultureInfo.InvariantCulture)).ToList();
        
            beamProps.overallHeight = 0;
            beamProps.bottomTeeHeight = 0;
            beamProps.topTeeHeight = 0;

            // Only eight numbers give sizes. If the first is 600 and the fifth 250, overall height
            // is 600, bottom tee 250 and top tee 350.
            if (splitDescriptor.Count == 8)
            {
                beamProps.overallHeight = splitDescriptor[0];
                beamProps.bottomTeeHeight = splitDescriptor[4];
                beamProps.topTeeHeight = beamProps.overallHeight - beamProps.bottomTeeHeight;
                ItoReturn = true;
            }
            return ItoReturn;
        }

        /// <summary>
        /// Each contour becomes a loop after RemoveRedundantArcs. A single-arc loop within TOLD1 of
        /// maxRadius gives one cell, and a two-arc, four-edge loop gives a cell at each arc centre
        /// without a radius check; other shapes are skipped. Every cell is given maxRadius.
        /// </summary>
        private List<Cell> ExtractCells(List<DstvContour> ikContour, double maxRadius)
        {
            var inputCells = new List<Cell>();

            for (int i = 0; i < ikContour.Count; i++)
            {
                Loop2D loop = ContourConvertor.CreateDstvLoop(ikContour[i]);
                DstvPlateOrientation.RemoveRedundantArcs(loop);
                var arcEdges = loop.Edges.Where(edge => edge.GetType() == typeof(ArcEdge2D)).Cast<ArcEdge2D>().ToList();
                if (arcEdges.Count == 1 && loop.Edges.Count == 1)
                {
                    if (Math.Abs(arcEdges[0].Radius - maxRadius) < TOLD1)
                    {
                        var newCell = new Cell(new Vector2(arcEdges[0].Centre), maxRadius);
                        inputCells.Add(newCell);
                    }
                }
                else if (arcEdges.Count == 2 && loop.Edges.Count == 4)
                {

                    var newCell = new Cell(arcEdges[0].Centre, maxRadius);
                    inputCells.Add(newCell);
                    newCell = new Cell(arcEdges[1].Centre, maxRadius);
                    inputCells.Add(newCell);
                }


            }

            return inputCells;
        }

        /// <summary>
        /// Uses the same two-arc, four-edge test as ExtractCells and records the X of the first arc
        /// centre in loop order, one value per long cell.
        /// </summary>
        public List<double> LongCellsStartPosition(List<DstvContour> ikContour, double maxRadius)
        {
            var longStartPos = new List<double>();

            for (int i = 0; i < ikContour.Count; i++)
            {
                Loop2D loop = ContourConvertor.CreateDstvLoop(ikContour[i]);
                DstvPlateOrientation.RemoveRedundantArcs(loop);
                var arcEdges = loop.Edges.Where(edge => edge.GetType() == typeof(ArcEdge2D)).Cast<ArcEdge2D>().ToList();
                if (arcEdges.Count == 2 && loop.Edges.Count == 4)
                {
                    longStartPos.Add(arcEdges[0].Centre.X);
                }


            }

            return longStartPos;
        }
        /// <summary>
        /// A contour with exactly three points whose radius is below -TOLD1 counts as a long cell,
        /// centred one radius right of its first point at the same Y. Example: first point (1000,
        /// 250) with radius -150 gives centre (1150, 250). Any other contour returns a default
        /// CellDefinition with IsALongCell false.
        /// </summary>
        public CellDefinition ExtractElonglatedCells(DstvContour currentInnerContour)
        {
            CellDefinition outputCelldefinition = new CellDefinition();
           
             
            if (currentInnerContour.ContourPoints.Count(x => x.Radius < -TOLD1) == 3)
                {
                    int index = 0;
                    var currentPoint = currentInnerContour.ContourPoints[index];
                    var radius = Math.Abs(currentPoint.Radius);
                    var cellCenter = new Vector2(currentPoint.X + radius, currentPoint.Y);
                    outputCelldefinition = new CellDefinition()
                    {
                        IsALongCell = true,
                        XCentre = cellCenter.X,
                        YCentre = cellCenter.Y
                    };
                }
            return outputCelldefinition;
        }

        /// <summary>
        /// Accepts a contour whose first and third points coincide within 0.001 and whose first two
        /// points are one diameter apart; the centre is their midpoint. Example: (100, 200) and
        /// (400, 200) with radius 150 give a half-length of 150 and centre (250, 200). Anything
        /// else returns null.
        /// </summary>
        private static Cell ExtractCellForCircularCell(DstvContour currentInnerContour)
        {
            var firstPoint = currentInnerContour.ContourPoints[0];
            var secondPoint = currentInnerContour.ContourPoints[1];
            var thirdPoint = currentInnerContour.ContourPoints[2];
            if ((Math.Abs(firstPoint.X - thirdPoint.X) > 0.001) || (Math.Abs(firstPoint.Y - thirdPoint.Y) > 0.001))
            {

                return null;
            }



            var sidex = secondPoint.X - firstPoint.X;
            var sidey = secondPoint.Y - firstPoint.Y;
            var hypotenuse = new Vector2(sidex, sidey);
            var hypLength = 0.5 * hypotenuse.Length();
            var radius = Math.Abs(firstPoint.Radius);
            if (Math.Abs(hypLength - radius) > 0.001)
            {

                return null;
            }


            var centX = firstPoint.X + 0.5 * (secondPoint.X - firstPoint.X);
            var centY = firstPoint.Y + 0.5 * (secondPoint.Y - firstPoint.Y);
            return new Cell(new Vector2(centX, centY), radius);
        }


    }
}
