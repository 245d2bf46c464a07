/*
 * Builds binary .bsw files in memory, section by section, saves each one to a temporary file and
 * reads it through BswImport as the start does. The tests then check the document or error message
 * that comes back. BswWriter keeps one MemoryStream that every Put appends to, so the order of Put
 * calls is the byte order of the file. The constructor writes the header first, records and their
 * cube geometry follow, and Import must come last. The tests cover a full model, unreadable files,
 * bolt patterns and import options.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Shared.Geometry;
using TALLENEX.Shared.Geometry.SolidModel;
using Xunit;

namespace StruWalker.Tests
{
    public class BswImportTests
    {
        /// <summary>
        /// Writes .bsw sections: char = tag byte, string = int16 length + ASCII, int/short/float/double/byte as is.
        /// </summary>
        class BswWriter
        {
            /// <summary>
            /// Every Put writes to this stream through a new BinaryWriter that is never disposed,
            /// so the stream stays open and each value lands after the last.
            /// </summary>
            readonly MemoryStream mStream = new MemoryStream();

            public BswWriter(int version)
            {
                // The header is the version as a four-byte int, then a zero short and a zero
                // double: 14 bytes before the first section.
                Put(version, (short)0, 0.0);
            }

            public BswWriter Put(params object[] values)
            {
                BinaryWriter w = new BinaryWriter(mStream);
                foreach (object value in values)
                {
                    switch (value)
                    {
                        case char c: w.Write((byte)c); break;
                        // The short holds the character count, which ASCII makes equal to the byte
                        // count: "8.8" is written as a length of 3 then three bytes, and an empty
                        // string as a length of 0 alone.
                        case string s: w.Write((short)s.Length); w.Write(Encoding.ASCII.GetBytes(s)); break;
                        // Put picks the encoding from each value's runtime type, so literals must
                        // carry the type the reader expects: 8 is an int and 20f a float, while
                        // shorts and bytes need casts. A value of any other type, such as a long
                        // or a bool, matches no case and is skipped silently.
                        case int i: w.Write(i); break;
                        case short h: w.Write(h); break;
                        case float f: w.Write(f); break;
                        case double d: w.Write(d); break;
                        case byte b: w.Write(b); break;
                    }
                }
                return this;
            }

            /// <summary>
            /// A unit cube: vertices, straight edges and six planar faces with signed 1-based edge loops.
            /// </summary>
            public BswWriter Cube()
            {
                // Corners are numbered from 1 in the order listed, as the 'S' edges refer to them:
                // 1 to 4 make the bottom and 5 to 8 the top.
                int[][] corners = { new[] { 0, 0, 0 }, new[] { 1, 0, 0 }, new[] { 1, 1, 0 }, new[] { 0, 1, 0 },
                    new[] { 0, 0, 1 }, new[] { 1, 0, 1 }, new[] { 1, 1, 1 }, new[] { 0, 1, 1 } };
                foreach (int[] p in corners)
                    Put('V', (double)p[0], (double)p[1], (double)p[2]);
                // Twelve edges, each written as 'S' with two 1-based corner shorts: the bottom
                // ring, the top ring, then the four uprights, numbered 9 to 12.
                foreach (int[] e in new[] { new[] { 1, 2 }, new[] { 2, 3 }, new[] { 3, 4 }, new[] { 4, 1 }, new[] { 5, 6 }, new[] { 6, 7 },
                    new[] { 7, 8 }, new[] { 8, 5 }, new[] { 1, 5 }, new[] { 2, 6 }, new[] { 3, 7 }, new[] { 4, 8 } })
                    Put('S', (short)e[0], (short)e[1]);
                // One outward normal per face, in the order of the loops below: bottom, top, -y,
                // +x, +y, -x.
                float[][] normals = { new[] { 0f, 0, -1 }, new[] { 0f, 0, 1 }, new[] { 0f, -1, 0 }, new[] { 1f, 0, 0 }, new[] { 0f, 1, 0 }, new[] { -1f, 0, 0 } };
                // Each loop lists 1-based edge numbers, and a negative number runs its edge
                // backwards. The bottom loop -4, -3, -2, -1 visits corners 1, 4, 3, 2, clockwise
                // seen from above, which agrees with the normal (0, 0, -1).
                int[][] loops = { new[] { -4, -3, -2, -1 }, new[] { 5, 6, 7, 8 }, new[] { 1, 10, -5, -9 }, new[] { 2, 11, -6, -10 },
                    new[] { 3, 12, -7, -11 }, new[] { 4, 9, -8, -12 } };
                for (int f = 0; f < 6; ++f)
                {
                    Put('P', normals[f][0], normals[f][1], normals[f][2], 'L');
                    // The trailing 0, which no 1-based edge number takes, closes the loop.
                    foreach (int e in loops[f].Concat(new[] { 0 }))
                        Put((short)e);
                }
                return this;
            }

            /// <summary>
            /// A bolt record of joint 8 on member 1: M20 grade 8.8, nx by ny at the pitches.
            /// </summary>
            public BswWriter Bolt(short nx, short ny, float px, float py)
            {
                // nx and ny go in as shorts and the pitches as floats because Put encodes by type;
                // the empty string is written as a zero length with no bytes.
                return Put('B', 'B', 8, 1, 20f, 30f, 60f, "8.8", "HSFG", "", nx, ny, px, py);
            }

            public ImportResult Import(ImportSelectionResult? options = null)
            {
                string path = Path.GetTempFileName();
                File.WriteAllBytes(path, mStream.ToArray());
                BswImport import = new BswImport(false) { SelectionResult = options };
                // The read runs as a delegate through Program.Run, so the test gets the same
                // ImportResult the start gets, holding either a Document or an ErrorMessage.
                return Program.Run(import, () => import.AsynchronousReadBswFile(path));
            }
        }

        /// <summary>
        /// Member 1, turned a quarter round z and moved 100 along x, faces only, red.
        /// </summary>
        static BswWriter Member(BswWriter file)
        {
            // The axes 'X' (0, 1, 0) and 'Y' (-1, 0, 0) with origin (100, 0, 0) turn the cube a
            // quarter round z. The attribute "Note" with the text "null" is expected to stay
            // unset.
            return file.Put('B', 'M', 1, "UB203", "M1", "S355", 'A', "Phase", "1", 'A', "Note", "null",
                'O', 100f, 0f, 0f, 'X', 0f, 1f, 0f, 'Y', -1f, 0f, 0f, 'D', (byte)2, 1f, 0f, 0f).Cube();
        }

        [Fact]
        public void AsynchronousRead_BuildsTheModelFromTheSections()
        {
            // The test expects the clash entry "S" to read as soft and "?" as hard. The plate and
            // the bolt name member 1, and each has its own cube.
            BswWriter file = Member(new BswWriter(2)
                .Put('G', (byte)1, 1f, 1f, 1f, 'g', "A", 0f, 0f, 0f, 0f, 10f, 3f, 'g', "1", 0f, 0f, 0f, 10f, 0f, 0f)
                .Put('C', 2, "S", 1f, 2f, 3f, "?", 0f, 0f, 0f))
                .Put('B', 'P', 7, 1, "P1", "PL10", "S275", 250f).Cube()
                .Bolt(1, 1, 0f, 0f).Cube()
                .Put('a', "ASM1", 1, 1, 5, -1)
                .Put('v', 1f, 1f, 1f, (byte)0, 0f, 0f, 0f, 1f, 1f, 1f, 0f, 0f, 0f, (short)0, (short)0, (short)0, (short)0,
                    10f, 20f, 30f, 0f, 0f, 0f, 0f, 0f, 1f, 0.5f, 0.4f, 0f, 0f)
                .Put('F');
            ImportResult result = file.Import();

            Assert.Null(result.ErrorMessage);
            StruWalkerModel model = Assert.Single(result.Document.Models);
            Assert.Equal(StruWalkerModel.ModelSource.BSW, model.Source);
            Assert.Equal(new[] { Body.BodyType.Member, Body.BodyType.Plate, Body.BodyType.Bolt }, model.Entities.Select(x => x.Body.Type).ToArray());
            Entity member = model.Entities[0], plate = model.Entities[1];
            Assert.Equal("M1", member.Body.Attributes[model.GetAttributeDefinition("Mark")]);
            Assert.Equal("1", member.Attributes[model.GetAttributeDefinitionByName("Phase")]);
            Assert.False(member.Attributes.ContainsKey(model.GetAttributeDefinitionByName("Note")));
            Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), member.DisplayColor.ToArgb());
            Assert.False(member.ShowEdges);
            Assert.True(member.ShowFaces);
            // The turned x axis sends (1, 0, 0) to (0, 1, 0), and the origin adds 100 along x,
            // giving (100, 1, 0).
            Assert.True(new Vector3(100, 1, 0) == member.EntityTransform * new Vector3(1, 0, 0));
            // The member's cube maps (x, y, z) to (100 - y, x, z) and so spans x 99 to 100; the
            // minimum at zero comes from the unmoved plate and bolt cubes.
            Assert.True(Vector3.Zero == model.BoundingBox.MinPoint && new Vector3(100, 1, 1) == model.BoundingBox.MaxPoint);
            Assert.Equal(new[] { plate, model.Entities[2] }, member.GetChildEntities(false));
            Assert.Equal("S275", plate.Body.Attributes[model.GetAttributeDefinition("Grade")]);

            Assert.Equal(new[] { member }, Assert.Single(model.Assemblies).Entities);
            Assert.Equal("ASM1", member.Attributes[model.GetAttributeDefinition("AssemblyMark")]);
            Assert.Equal(2, model.Grid.Lines.Count);
            Assert.Equal(3.0, model.Grid.GridLevels["Default"]);
            Assert.Equal(new[] { StruWalkerClash.ClashType.Soft, StruWalkerClash.ClashType.Hard }, model.Clashes.Select(x => x.Type).ToArray());
            Assert.True(new Vector3(10, 20, 30) == result.Document.AdditionalSerialisedData.Camera.Eye);
        }

        [Theory]
        [InlineData(5, 'F', "Bsw file version is invalid")]
        [InlineData(4, 'Z', "Unrecognised section character: Z")]
        public void AsynchronousRead_ReportsAnUnreadableFileAsError(int version, char section, string message)
        {
            // Version 5 fails at the header before any section is read; version 4 passes the
            // header and fails on the unknown tag.
            ImportResult result = new BswWriter(version).Put(section).Import();

            Assert.Null(result.Document);
            Assert.Equal(message, result.ErrorMessage);
        }

        [Fact]
        public void BoltPattern_CopiesTheSingleBoltAtThePitches_AndIsSharedByEqualPatterns()
        {
            // Only the first bolt has geometry; the two 2 by 3 patterns at pitches 70 and 90 carry
            // none and are built from it.
            ImportResult result = Member(new BswWriter(2)).Bolt(1, 1, 0f, 0f).Cube().Bolt(2, 3, 70f, 90f).Bolt(2, 3, 70f, 90f).Put('F').Import();

            Entity[] bolts = result.Document.Models[0].Entities.Skip(1).ToArray();
            Assert.Equal(3, bolts.Length);
            // Two equal patterns share one Body rather than getting one each.
            Assert.Same(bolts[1].Body, bolts[2].Body);
            BrepSolid pattern = (BrepSolid)bolts[1].Body.SourceSolid;
            Assert.Equal(6, pattern.LumpList.Count);
            // The farthest copy sits one x pitch and two y pitches out: 70 + 1 = 71 across and 2 ×
            // 90 + 1 = 181 up, where the 1 is the cube's own size.
            Assert.Equal(71.0, pattern.VertexList.Max(x => x.Position.X));
            Assert.Equal(181.0, pattern.VertexList.Max(x => x.Position.Y));
        }

        [Fact]
        public void ImportOptions_DropBoltsAndColourByType()
        {
            string options = Path.GetTempFileName();
            File.WriteAllLines(options, new[] { "ImportBolts=false", "UseLayerColor=false", "MemberColor=#00FF00" });

            ImportResult result = Member(new BswWriter(2)).Bolt(1, 1, 0f, 0f).Cube().Put('F').Import(Program.ReadOptions(options));

            // With ImportBolts=false the bolt record is dropped, so only the member remains.
            Entity member = Assert.Single(result.Document.Models[0].Entities);
            // With UseLayerColor=false, MemberColor #00FF00 (Lime) replaces the red from the
            // member's own record.
            Assert.Equal(Color.Lime.ToArgb(), member.DisplayColor.ToArgb());
        }
    }
}
