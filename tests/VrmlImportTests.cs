/*
 * Imports VRML geometry together with an optional HTML report and checks the model built from the
 * two: body types, report attributes with their units, assemblies, and hole markers drilled into
 * parts. The first Import overload runs a VrmlImport through Program.Run. The second writes inline
 * text to temporary files first and expects no error and exactly one model. Marker builds planar
 * hole-marker shapes, and Attribute reads an entity value through the model's attribute
 * definitions.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using OwnershipType = TALLENEX.Shared.ModelObjects.PieceImplementations.Fitting.OwnershipType;
using TALLENEX.Shared.Utility;
using Xunit;

namespace StruWalker.Tests
{
    public class VrmlImportTests
    {
        /// <summary>
        /// The plate of frame.wrl: 6 by 0.5 by 6, part P#12 LP#7 in assembly LA#3.
        /// </summary>
        const string Plate = "Anchor { description \"P#12 LP#7 LA#3\" children [ Shape { geometry IndexedFaceSet {\n"
            + "coord Coordinate { point [ 0 0 0, 6 0 0, 6 0.5 0, 0 0.5 0, 0 0 6, 6 0 6, 6 0.5 6, 0 0.5 6 ] }\n"
            + "coordIndex [ 0 3 2 1 -1, 4 5 6 7 -1, 0 1 5 4 -1, 1 2 6 5 -1, 2 3 7 6 -1, 3 0 4 7 -1 ] } } ] }\n";

        /// <summary>
        /// The plate's part list, an unused table and the assembly list.
        /// </summary>
        const string PlateReport = "<html><body><table>\n"
            + "<tr><td><b>Part ID</b></td><td><b>Located Part ID</b></td><td><b>Qty</b></td><td><b>Size</b></td></tr>\n"
            + "<tr><td>12</td><td>7</td><td>1</td><td>PL1/2x6</td></tr></table>\n"
            + "<table><tr><td><b>Unused</b></td></tr><tr><td>x</td></tr></table>\n"
            + "<table><tr><td><b>Assembly ID</b></td></tr><tr><td>3</td></tr></table></body></html>\n";

        /// <summary>
        /// Program.Run gets the import object and a call that starts its asynchronous read, and
        /// returns the ImportResult, which carries an error message or the document.
        /// </summary>
        static ImportResult Import(string wrl, string html, double scale)
        {
            VrmlImport import = new VrmlImport(false);
            return Program.Run(import, () => import.AsynchronousReadVrmlFile(wrl, html, scale));
        }

        /// <summary>
        /// Writes the statements after the header, and the report when there is one, to temporary files and imports them.
        /// </summary>
        static StruWalkerModel Import(string statements, string report)
        {
            // With no report the html path stays null and is passed on as null.
            string wrl = Path.GetTempFileName(), html = report == null ? null : Path.GetTempFileName();
            // The V2.0 header goes first, since the parser rejects a file without it.
            File.WriteAllText(wrl, "#VRML V2.0 utf8\n" + statements + "# end\n");
            if (report != null)
                File.WriteAllText(html, report);
            // A scale of 1 keeps the coordinates as written.
            ImportResult result = Import(wrl, html, 1);
            Assert.Null(result.ErrorMessage);
            return Assert.Single(result.Document.Models);
        }

        /// <summary>
        /// A hole marker of the plate: one planar face in the plane y, with the points given as x z pairs.
        /// </summary>
        static string Marker(int id, double y, params double[] xz)
        {
            // Pairs are read from xz two at a time, so Marker(1, 0, 2, 2.75, ...) gives the point
            // "2 0 2.75". Invariant culture keeps the decimal point, and an odd last value is
            // dropped.
            string points = string.Join(", ", Enumerable.Range(0, xz.Length / 2).Select(i => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", xz[2 * i], y, xz[2 * i + 1])));
            // The description extends the plate's P#12 LP#7 LA#3 tags. coordIndex lists every
            // point once followed by -1, so the marker is a single face.
            return "Anchor { description \"P#12 LP#7 LA#3 LF#1 FVH#" + id + "\" children [ Shape { geometry IndexedFaceSet { solid FALSE\n"
                + "coord Coordinate { point [ " + points + " ] } coordIndex [ " + string.Join(" ", Enumerable.Range(0, xz.Length / 2)) + " -1 ] } } ] }\n";
        }

        static object Attribute(StruWalkerModel model, Entity entity, string key)
        {
            // The key names an attribute definition of the model, and the entity's value is found
            // under that definition.
            return entity.Attributes[model.GetAttributeDefinition(key)];
        }

        [Fact]
        public void AsynchronousReadVrmlFile_JoinsTheGeometryWithTheReport()
        {
            ImportResult result = Import(Path.Combine("data", "frame.wrl"), Path.Combine("data", "frame.html"), 1);

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal("frame", model.Name);
            Assert.Equal(StruWalkerModel.ModelSource.Walk, model.Source);
            Assert.True(model.DataValidityUncertain);
            // No Description attribute is defined, and none is set on any entity.
            Assert.Null(model.GetAttributeDefinition("Description"));
            Assert.DoesNotContain(model.Entities, x => x.Attributes.Keys.Any(k => k.Key == "Description"));

            // The file yields one grid line, named A, reaching to (10, 0, 0).
            GridLine line = Assert.Single(model.Grid.Lines);
            Assert.Equal("A", line.Name);
            Assert.True(line.End == new Vector3(10, 0, 0));

            // The two hole markers are drilled into the plate and gone; the plate is replaced by its drilled copy.
            Assert.Equal(new object[] { Body.BodyType.Member, Body.BodyType.Fitting, Body.BodyType.Fitting, Body.BodyType.Plate },
                model.Entities.Select(x => Attribute(model, x, "BodyType")).ToArray());
            // Entities come in file order: column, two bolts, then the drilled plate.
            Entity column = model.Entities[0], bolt1 = model.Entities[1], bolt2 = model.Entities[2], plate = model.Entities[3];
            Assembly assembly = Assert.Single(model.Assemblies);
            // The assembly gets its ID 3 and its mark B1, and it holds all four entities.
            Assert.Equal("3", assembly.Attributes[model.GetAttributeDefinition("Assembly ID")]);
            Assert.Equal("B1", assembly.Attributes[model.GetAttributeDefinition("Assembly Mark")]);
            Assert.Equal(model.Entities, assembly.Entities.OrderBy(x => model.Entities.IndexOf(x)));

            Assert.Equal("c20", Attribute(model, column, "Mark"));
            Assert.Equal("W8x31", Attribute(model, column, "Size"));
            // The length is compared in inches: 120.
            Assert.Equal(120, ((Length)Attribute(model, column, "Length")).TotalInches, 9);
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), column.DisplayColor.ToArgb());
            BrepSolid prism = (BrepSolid)column.Body.SourceSolid;
            Assert.Equal(6, prism.FaceList.Count());
            Assert.True(prism.IsClosed);
            // The column's entity transform maps the local point (0, 10, 0) to (1, -1, 10.5).
            Assert.True((column.EntityTransform * new Vector3(0, 10, 0) - new Vector3(1, -1, 10.5)).Length() < 1e-9);

            Assert.Equal("p12", Attribute(model, plate, "Mark"));
            Assert.Equal(6, ((Length)Attribute(model, plate, "Length")).TotalInches, 9);
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), plate.DisplayColor.ToArgb());
            Assert.Equal(Matrix4.Identity, plate.EntityTransform);
            BrepSolid drilled = (BrepSolid)plate.Body.SourceSolid;
            // Two faces carry a second loop, one hole each, and the solid is still closed.
            Assert.Equal(2, drilled.FaceList.Count(x => x.LoopList.Count == 2));
            Assert.True(drilled.IsClosed);

            // Both bolts share one body object.
            Assert.Same(bolt1.Body, bolt2.Body);
            // Length values are compared as their millimetre numbers, so the bolt's 0.75 and 2.5
            // come back unchanged; the other values compare as stored.
            Assert.Equal(new object[] { 9, 0.75, 2.5, OwnershipType.Shop, "A325", "3" }, new[] { "Bolt ID", "Diameter", "Length", "Ownership", "Grade", "Assembly ID" }
                .Select(x => Attribute(model, bolt1, x)).Select(x => x is Length ? ((Length)x).Millimeters : x).ToArray());
            // Only the ownership tells the second bolt apart.
            Assert.Equal(OwnershipType.Field, Attribute(model, bolt2, "Ownership"));
        }

        [Fact]
        public void ReportColumns_AreReadInTheUnitsTheirHeadersName()
        {
            // The header row gives a unit in a font tag after each bold name, and the single data
            // row fills every column.
            StruWalkerModel model = Import(Plate, "<html><body><table>\n"
                + "<tr><td><b>Part ID</b></td><td><b>Located Part ID</b></td><td><b>Qty</b></td><td><b><nobr>Cut</nobr></b><font>(Inch per part)</font></td>"
                + "<td><b>Span</b><font>(Foot)</font></td><td><b>Gap</b><font>(Millimeters)</font></td><td><b>Weight</b><font>(Lbs)</font></td>"
                + "<td><b>Paint</b><font>(Inch2 per part)</font></td><td><b>Grade</b><font>(Ksi)</font></td><td>unnamed</td><td><b>Cut</b></td><td><b>Note</b></td></tr>\n"
                + "<tr><td>12</td><td>7</td><td>1</td><td>T=2.5</td><td>1.5</td><td>3</td><td>10</td><td>4</td><td>50</td><td>u</td><td>dup</td><td></td></tr>"
                + "</table></body></html>\n");

            Entity plate = Assert.Single(model.Entities);
            // Cut takes the number after "T=" in inches: 2.5 × 25.4 = 63.5 mm.
            Assert.Equal(2.5 * 25.4, ((Length)Attribute(model, plate, "Cut")).Millimeters, 9);
            // 1.5 feet is 18 inches.
            Assert.Equal(18, ((Length)Attribute(model, plate, "Span")).TotalInches, 9);
            Assert.Equal(3, ((Length)Attribute(model, plate, "Gap")).Millimeters, 9);
            Assert.Equal(10, ((Mass)Attribute(model, plate, "Weight")).Pounds, 9);
            Assert.Equal(4, ((Area)Attribute(model, plate, "Paint")).TotalInchesSquared, 9);
            // A Ksi header does not make a unit value, so the grade stays the text "50".
            Assert.Equal("50", Attribute(model, plate, "Grade"));
            // A header cell without a bold name is named after its zero-based column index, here
            // 9.
            Assert.Equal("u", Attribute(model, plate, "Column 9"));
            // The repeated Cut header gives no second definition under an altered name.
            Assert.Null(model.GetAttributeDefinition("Cut."));
            // An empty cell leaves the plate without a Note value.
            Assert.False(plate.Attributes.ContainsKey(model.GetAttributeDefinition("Note")));
        }

        [Fact]
        public void HoleMarkers_AreDrilledInPairsAlongALine_AndALoneMarkerStays()
        {
            // Markers 1 and 2 are the same 2 by 0.5 rectangle (x 2..4, z 2.75..3.25) on the
            // plate's y = 0 and y = 0.5 faces. Marker 3 is a 12-sided circle of radius 0.25 around
            // x 5, z 5, on y = 0 only.
            StruWalkerModel model = Import(Plate
                + Marker(1, 0, 2, 2.75, 4, 2.75, 4, 3.25, 2, 3.25) + Marker(2, 0.5, 2, 2.75, 4, 2.75, 4, 3.25, 2, 3.25)
                + Marker(3, 0, Enumerable.Range(0, 12).SelectMany(k => new[] { 5 + 0.25 * Math.Cos(k * Math.PI / 6), 5 + 0.25 * Math.Sin(k * Math.PI / 6) }).ToArray()),
                PlateReport);

            // The paired markers are used up in drilling; the plate and the unpaired marker
            // remain.
            Assert.Equal(2, model.Entities.Count);
            Entity plate = model.Entities.Single(x => Body.BodyType.Plate.Equals(Attribute(model, x, "BodyType")));
            Entity lone = model.Entities.Single(x => x != plate);
            Assert.Equal(3, Attribute(model, lone, "Hole ID"));
            // The lone marker stays as an entity with its hole id and has the plate as its parent.
            Assert.Same(plate, lone.ParentEntity);
            BrepSolid drilled = (BrepSolid)plate.Body.SourceSolid;
            Assert.True(drilled.IsClosed);
            // Both faces hit by the rectangle get a four-edge hole loop.
            Assert.Equal(new[] { 4, 4 }, drilled.FaceList.Where(x => x.LoopList.Count == 2).Select(x => x.LoopList[1].CoedgeList.Count));
            double[] xs = drilled.FaceList.First(f => f.LoopList.Count == 2).LoopList[1].CoedgeList.Select(c => c.StartVertex.Position.X).ToArray();
            // The hole spans x 2 to 4, the markers' width.
            Assert.Equal(2, xs.Max() - xs.Min(), 9);
        }

        [Fact]
        public void HoleMarkers_AreDrilledIntoThePartWithTheirWholeIds()
        {
            // A second plate, part 2, is moved to x 10..16.
            string plate2 = Plate.Replace("point [ 0 0 0, 6 0 0, 6 0.5 0, 0 0.5 0, 0 0 6, 6 0 6, 6 0.5 6, 0 0.5 6 ]",
                "point [ 10 0 0, 16 0 0, 16 0.5 0, 10 0.5 0, 10 0 6, 16 0 6, 16 0.5 6, 10 0.5 6 ]").Replace("P#12", "P#2");
            // A circle of radius 0.25 about x 13, z 3 lies on plate 2 only.
            double[] circle = Enumerable.Range(0, 12).SelectMany(k => new[] { 13 + 0.25 * Math.Cos(k * Math.PI / 6), 3 + 0.25 * Math.Sin(k * Math.PI / 6) }).ToArray();
            // Plate 12 is relabelled LP#17 and the markers are relabelled P#2, keeping LP#7. The
            // report gains a row for each plate.
            StruWalkerModel model = Import(Plate.Replace("LP#7", "LP#17") + plate2 + (Marker(1, 0, circle) + Marker(2, 0.5, circle)).Replace("P#12", "P#2"),
                PlateReport.Replace("<tr><td>12</td><td>7</td><td>1</td><td>PL1/2x6</td></tr>",
                    "<tr><td>12</td><td>17</td><td>1</td><td>PL1/2x6</td></tr>\n<tr><td>2</td><td>7</td><td>1</td><td>PL1/2x6</td></tr>"));

            // Part 2 LP 7 takes both markers, not part 12 LP 17 whose IDs hold the digits 2 and 7.
            Assert.Equal(2, model.Entities.Count);
            Entity drilled = model.Entities.Single(x => "2".Equals(Attribute(model, x, "Part ID")));
            Entity plate = model.Entities.Single(x => x != drilled);
            // Only part 2 gets holes, one on each of its faces.
            Assert.Equal(2, ((BrepSolid)drilled.Body.SourceSolid).FaceList.Count(x => x.LoopList.Count == 2));
            Assert.DoesNotContain(((BrepSolid)plate.Body.SourceSolid).FaceList, x => x.LoopList.Count == 2);
        }

        [Fact]
        public void AReportTableWithOnlyItsHeader_IsReadAsEmpty()
        {
            // Adds a last table holding only a Bolt ID and Qty header row.
            StruWalkerModel model = Import(Plate, PlateReport.Replace("</body>", "<table><tr><td><b>Bolt ID</b></td><td><b>Qty</b></td></tr></table></body>"));

            Entity plate = Assert.Single(model.Entities);
            // The part list is still read, so Size reaches the plate.
            Assert.Equal("PL1/2x6", Attribute(model, plate, "Size"));
        }

        [Fact]
        public void BoltAndWeldDescriptions_AreReadWithADecimalPointUnderADecimalCommaCulture()
        {
            // A unit cube used as the geometry of both the bolt anchor and the weld anchor.
            const string Box = " children [ Shape { geometry IndexedFaceSet { coord Coordinate { point [ 0 0 0, 1 0 0, 1 1 0, 0 1 0, 0 0 1, 1 0 1, 1 1 1, 0 1 1 ] }\n"
                + "coordIndex [ 0 3 2 1 -1, 4 5 6 7 -1, 0 1 5 4 -1, 1 2 6 5 -1, 2 3 7 6 -1, 3 0 4 7 -1 ] } } ] }\n";
            CultureInfo culture = CultureInfo.CurrentCulture;
            StruWalkerModel model;
            try
            {
                // The import's background worker runs under the culture of the thread that starts it.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                // The bolt description carries D=0.75 and L=2.5, and the weld a length of 2.5.
                // Under de-DE, a culture-bound parse would misread these decimal points.
                model = Import("Anchor { description \"LJS#5 JSM#6 FM#9 D=0.75 L=2.5 shop A325\"" + Box
                    + "Anchor { description \"W 5/16 Fillet 2.5 long shop LJS#5 JSW#1 WM#2\"" + Box, PlateReport);
            }
            finally
            {
                // Restored in finally so that a failing import does not leave de-DE on the calling
                // thread.
                CultureInfo.CurrentCulture = culture;
            }

            Entity bolt = model.Entities.Single(x => Body.BodyType.Fitting.Equals(Attribute(model, x, "BodyType")));
            Entity weld = model.Entities.Single(x => Body.BodyType.Weld.Equals(Attribute(model, x, "BodyType")));
            // The bolt numbers come back as the same millimetre values.
            Assert.Equal(0.75, ((Length)Attribute(model, bolt, "Diameter")).Millimeters, 9);
            Assert.Equal(2.5, ((Length)Attribute(model, bolt, "Length")).Millimeters, 9);
            // The weld's 2.5 is taken in inches, which is 63.5 mm.
            Assert.Equal(2.5 * 25.4, ((Length)Attribute(model, weld, "Length")).Millimeters, 9);
        }

        [Fact]
        public void AnOpenMesh_IsKeptAsItIs_AndWithoutAReportTheDescriptionGoes()
        {
            // Dropping the last face, 3 0 4 7, leaves an open box with five faces.
            StruWalkerModel model = Import(Plate.Replace(", 3 0 4 7 -1", ""), null);

            Entity plate = Assert.Single(model.Entities);
            BrepSolid solid = (BrepSolid)plate.Body.SourceSolid;
            Assert.Equal(5, solid.FaceList.Count());
            // The four edges of the missing face have a coedge on one side only, and the mesh is
            // kept open rather than closed.
            Assert.Equal(4, solid.EdgeList.Count(x => x.ForwardCoedge == null || x.ReversedCoedge == null));
            // Without a report the entity has no attributes and no assembly is formed.
            Assert.Empty(plate.Attributes);
            Assert.Empty(model.Assemblies);
        }
    }
}
