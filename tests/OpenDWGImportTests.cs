/*
 * Tests OpenDWGImport on DXF input: a checked-in drawing, plus small ASCII DXF files that WriteDxf
 * writes to temporary paths from arrays of group code/value pairs. Import builds the importer with
 * or without a drawing plane and returns Program.Run's result. The checks cover model source,
 * scale and transform, mesh vertices and faces, and the line geometry. Line geometry is gathered
 * into one entity whose FacetedSolid EdgeSections are turned into point arrays by Sections. The
 * tests pin down how arcs, ellipses and polylines are sampled, how nested block inserts are
 * composed, and how hatch boundaries and text are drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using Xunit;

namespace StruWalker.Tests
{
    public class OpenDWGImportTests
    {
        static ImportResult Import(string path, Plane drawingPlane = null)
        {
            // Without a plane the one-argument constructor is used; otherwise the plane is passed
            // along.
            OpenDWGImport import = drawingPlane == null ? new OpenDWGImport(false) : new OpenDWGImport(false, drawingPlane);
            return Program.Run(import, () => import.AsynchronousReadRealDWGFile(path));
        }

        /// <summary>
        /// An ASCII DXF file of the given BLOCKS and ENTITIES records, each record a type and its group code/value pairs.
        /// </summary>
        static string WriteDxf(object[][] blocks, object[][] entities)
        {
            // Each record gets group code 0 in front, so its first element, the type name, becomes
            // that code's value.
            Func<object[][], IEnumerable<object>> records = list => list.SelectMany(x => new object[] { 0 }.Concat(x));
            // The file holds a BLOCKS section, then an ENTITIES section, then EOF, with codes and
            // values on alternating lines as ASCII DXF requires.
            object[] pairs = new object[] { 0, "SECTION", 2, "BLOCKS" }.Concat(records(blocks)).Concat(new object[] { 0, "ENDSEC", 0, "SECTION", 2, "ENTITIES" })
                .Concat(records(entities)).Concat(new object[] { 0, "ENDSEC", 0, "EOF" }).ToArray();
            string path = Path.GetTempFileName();
            // The invariant culture writes doubles such as 0.5 with a decimal point whatever the
            // machine's culture.
            File.WriteAllLines(path, pairs.Select(x => Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture)));
            return path;
        }

        /// <summary>
        /// The points of each polyline of the merged line geometry.
        /// </summary>
        static List<Vector3[]> Sections(Entity lines)
        {
            FacetedSolid solid = (FacetedSolid)lines.Body.SourceSolid;
            // Each edge section is a list of vertex indexes, mapped here to the solid's vertex
            // positions.
            return solid.EdgeSections.Select(x => x.Select(i => solid.Vertices[i]).ToArray()).ToList();
        }

        [Fact]
        public void AsynchronousRead_BuildsTheDrawingFromTheDxfFile()
        {
            ImportResult result = Import(Path.Combine("data", "drawing.dxf"));

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal(StruWalkerModel.ModelSource.DWG, model.Source);
            Assert.Equal("drawing", model.Name);
            Assert.True(Vector3.One * 1000 == model.ModelScale);
            Assert.Equal(2, model.Entities.Count);

            FacetedSolid mesh = (FacetedSolid)model.Entities[0].Body.SourceSolid;
            Assert.Equal(4, mesh.Vertices.Count);
            Assert.True(new Vector3(1, 1, 1) == mesh.Vertices[2]);
            // The four vertices form two triangles that share the diagonal from vertex 0 to vertex
            // 2.
            Assert.Equal(new[] { new[] { 0, 1, 2 }, new[] { 0, 2, 3 } }, mesh.Faces.Select(x => x.ToArray()).ToArray());

            List<Vector3[]> sections = Sections(model.Entities[1]);
            // Seven polylines with these point counts are expected in this order.
            Assert.Equal(new[] { 2, 2, 5, 8, 25, 2, 2 }, sections.Select(x => x.Length).ToArray());
            Assert.True(Vector3.Zero == sections[0][0] && new Vector3(10, 5, 0) == sections[1][1]);
            // The third polyline is closed: its fifth point repeats its first.
            Assert.True(new Vector3(0, 0, 2) == sections[2][0] && new Vector3(4, 2, 2) == sections[2][2] && sections[2][4] == sections[2][0]);
            Assert.True(new Vector3(22, 0, 0) == sections[3][0] && new Vector3(20, 2, 0) == sections[3][7]);
            // All 25 points lie at distance 1 from (30, 0, 0), so a circle of radius 1 has been
            // sampled.
            Assert.All(sections[4], p => Assert.Equal(1.0, (p - new Vector3(30, 0, 0)).Length(), 9));
            Assert.True(new Vector3(50, 0, 0) == sections[5][0] && new Vector3(51, 0, 0) == sections[5][1]);
            Assert.True(new Vector3(60, 10, 0) == sections[6][0] && new Vector3(60, 11, 0) == sections[6][1]);
            // Without a drawing plane the transform leaves (1, 2, 3) where it is.
            Assert.True(new Vector3(1, 2, 3) == model.ModelTransform * new Vector3(1, 2, 3));

            // With the plane of normal Y and 5, the origin maps to (0, -5, 0) and the unit Z point
            // maps to (0, -4, 0), so drawing Z runs along world Y, offset by -5.
            model = Assert.Single(Import(Path.Combine("data", "drawing.dxf"), new Plane(Vector3.YAxis, 5)).Document.Models);
            Assert.True(new Vector3(0, -5, 0) == model.ModelTransform * Vector3.Zero);
            Assert.True(new Vector3(0, -4, 0) == model.ModelTransform * Vector3.ZAxis);
        }

        [Fact]
        public void AsynchronousRead_SamplesOpenCurvesOverTheirWholeParameterRange()
        {
            // The arc is centred at the origin with radius 2 and runs from 290 to 50 degrees. The
            // ellipse has a major axis of (4, 0, 0), a ratio of 0.5 and parameters 0..1.5. The
            // POLYLINE with flag 8 is a 3D polyline, and its three VERTEX records carry the 3D
            // vertex flag 32.
            string path = WriteDxf(new object[0][], new[]
            {
                new object[] { "ARC", 10, 0, 20, 0, 30, 0, 40, 2, 50, 290, 51, 50 },
                new object[] { "ELLIPSE", 10, 0, 20, 0, 30, 0, 11, 4, 21, 0, 31, 0, 40, 0.5, 41, 0, 42, 1.5 },
                new object[] { "POLYLINE", 66, 1, 10, 0, 20, 0, 30, 0, 70, 8 },
                new object[] { "VERTEX", 10, 0, 20, 0, 30, 0, 70, 32 },
                new object[] { "VERTEX", 10, 10, 20, 0, 30, 0, 70, 32 },
                new object[] { "VERTEX", 10, 10, 20, 10, 30, 5, 70, 32 },
                new object[] { "SEQEND" },
            });

            List<Vector3[]> sections = Sections(Assert.Single(Assert.Single(Import(path).Document.Models).Entities));

            // The arc: its start, the 15 degree grid on from 0 where it lies within 290..410, past 360, then its end.
            Assert.Equal(new[] { 290, 300, 315, 330, 345, 0, 15, 30, 45, 50 }, sections[0].Select(p => (int)(Math.Round(Math.Atan2(p.Y, p.X) * 180 / Math.PI) + 360) % 360).ToArray());
            Assert.All(sections[0], p => Assert.Equal(2.0, p.Length(), 9));
            // The ellipse: its start, grid points strictly inside 0..1.5 (15 to 75 degrees), then its end.
            Assert.Equal(7, sections[1].Length);
            Assert.True(new Vector3(4, 0, 0) == sections[1][0]);
            Assert.True(new Vector3(4 * Math.Cos(Math.PI / 12), 2 * Math.Sin(Math.PI / 12), 0) == sections[1][1]);
            Assert.True(new Vector3(4 * Math.Cos(1.5), 2 * Math.Sin(1.5), 0) == sections[1][6]);
            // The 3D polyline (its parameter the vertex index, 0..2): its start, the grid points on its two legs, its end.
            Assert.Equal(9, sections[2].Length);
            Assert.True(Vector3.Zero == sections[2][0] && new Vector3(10, 10, 5) == sections[2][8]);
            Assert.True(new Vector3(10 * Math.PI / 12, 0, 0) == sections[2][1]);
            // Points lie either on the first leg along X or on the second leg at X 10, where Y
            // rises twice as fast as Z.
            Assert.All(sections[2], p => Assert.True(p.Y == 0 && p.Z == 0 || p.X == 10 && Math.Abs(2 * p.Z - p.Y) < 1e-9));
        }

        [Fact]
        public void AsynchronousRead_PlacesNestedBlocksParentFirstWithTheirScale()
        {
            // INNER holds the line (0,0)-(1,0). OUTER, with base point (1,1), inserts INNER at
            // (5,0) at scale 2 turned 90 degrees. The drawing inserts OUTER at (100,0), also
            // turned 90 degrees.
            string path = WriteDxf(new[]
            {
                new object[] { "BLOCK", 2, "INNER", 10, 0, 20, 0, 30, 0 },
                new object[] { "LINE", 10, 0, 20, 0, 30, 0, 11, 1, 21, 0, 31, 0 },
                new object[] { "ENDBLK" },
                new object[] { "BLOCK", 2, "OUTER", 10, 1, 20, 1, 30, 0 },
                new object[] { "INSERT", 2, "INNER", 10, 5, 20, 0, 30, 0, 41, 2, 42, 2, 43, 2, 50, 90 },
                new object[] { "ENDBLK" },
            }, new[] { new object[] { "INSERT", 2, "OUTER", 10, 100, 20, 0, 30, 0, 50, 90 } });

            Vector3[] line = Assert.Single(Sections(Assert.Single(Assert.Single(Import(path).Document.Models).Entities)));

            // Inner: (0,0)-(1,0) at scale 2, turned and moved to (5,0)-(5,2); outer: less its base point (1,1), turned a
            // quarter and moved 100 along x.
            Assert.True(new Vector3(101, 4, 0) == line[0]);
            Assert.True(new Vector3(99, 4, 0) == line[1]);
        }

        [Fact]
        public void AsynchronousRead_DrawsHatchPolylineBoundariesAndPlacedText()
        {
            // The SOLID hatch has one boundary path of type 2, a polyline, with no bulges (72 =
            // 0), closed (73 = 1), and three vertices at (0,0), (4,0) and (4,3). The TEXT "A" sits
            // at (10,20), is 2 high and is turned 90 degrees.
            string path = WriteDxf(new object[0][], new[]
            {
                new object[] { "HATCH", 10, 0, 20, 0, 30, 0, 2, "SOLID", 70, 1, 71, 0, 91, 1, 92, 2, 72, 0, 73, 1, 93, 3,
                    10, 0, 20, 0, 10, 4, 20, 0, 10, 4, 20, 3, 97, 0, 75, 0, 76, 1, 98, 0 },
                new object[] { "TEXT", 10, 10, 20, 20, 30, 0, 40, 2, 1, "A", 50, 90 },
            });

            List<Vector3[]> sections = Sections(Assert.Single(Assert.Single(Import(path).Document.Models).Entities));

            // The hatch's polyline loop, closed back to its first corner.
            Assert.Equal(new[] { Vector3.Zero, new Vector3(4, 0, 0), new Vector3(4, 3, 0), Vector3.Zero }, sections[0]);
            // The text, 2 high, runs up from its position (10, 20), so its glyph stands to the left of x = 10.
            Vector3[] text = sections.Skip(1).SelectMany(x => x).ToArray();
            Assert.NotEmpty(text);
            // Turned 90 degrees, the glyph's height runs towards -X, so it lies within X 7.5..10.1
            // and Y 19.9..22.5, and its leftmost point is below X 9.
            Assert.All(text, p => Assert.True(p.X > 7.5 && p.X < 10.1 && p.Y > 19.9 && p.Y < 22.5, p.ToString()));
            Assert.True(text.Min(p => p.X) < 9);
        }
    }
}
