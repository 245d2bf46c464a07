/*
 * Checks VrmlParser on a data file and on small temporary files. It checks what is read into nodes
 * and fields, how a last line without a line break and a quoted string across lines are handled,
 * and that a file without the expected header is refused. ReadVrmlFile fills Nodes with the
 * top-level nodes, which the checks walk through GetElement, GetChildNode and GetChildNodeList.
 */
using System;
using System.IO;
using System.Linq;
using TALLENEX.Applications.StruWalker.Controls;
using TALLENEX.Shared.Geometry;
using Xunit;

namespace StruWalker.Tests
{
    public class VrmlParserTests
    {
        [Fact]
        public void ReadVrmlFile_ReadsNodesFieldsAndSharedInstances()
        {
            VrmlParser parser = new VrmlParser();
            parser.ReadVrmlFile(Path.Combine("data", "box.wrl"));

            // box.wrl yields two top-level nodes, a named Transform and an Anchor.
            Assert.Equal(2, parser.Nodes.Count);
            VrmlNode transform = parser.Nodes[0];
            Assert.Equal("Transform", transform.NodeType);
            Assert.Equal("PLATE", transform.NodeName);
            Assert.True(new Vector3(1, 2, 3.5) == transform.GetElement("translation").FieldValue.Vector3Value);

            // The Transform's children field holds one Shape, whose geometry is the face set.
            VrmlNode shape = transform.GetChildNodeList("children").Single();
            VrmlNode faceSet = shape.GetChildNode("geometry");
            Assert.False(faceSet.GetElement("solid").FieldValue.BoolValue);
            Assert.Equal(4, faceSet.GetChildNode("coord").GetElement("point").FieldValue.Vector3ListValue.Count);
            // The coordIndex list keeps its -1 face terminator.
            Assert.Equal(new[] { 0, 1, 2, 3, -1 }, faceSet.GetElement("coordIndex").FieldValue.IntListValue);

            VrmlNode anchor = parser.Nodes[1];
            Assert.Equal("Part", anchor.GetElement("description").FieldValue.StringValue);
            // The Anchor's child is the very Transform object read first, not a copy.
            Assert.Same(transform, anchor.GetChildNodeList("children").Single());
        }

        [Fact]
        public void ReadVrmlFile_ReadsTheStatementsOnTheLastLine()
        {
            string path = Path.GetTempFileName();
            // The last line has no line break and holds two statements, and the quoted info string
            // spans a line break.
            File.WriteAllText(path, "#VRML V2.0 utf8\nGroup { }\nWorldInfo { info [ \"first\nlast\" ] } Group { }");
            VrmlParser parser = new VrmlParser();
            parser.ReadVrmlFile(path);
            // The file is removed before the asserts, since the parser has already read it.
            File.Delete(path);

            Assert.Equal(new[] { "Group", "WorldInfo", "Group" }, parser.Nodes.Select(x => x.NodeType));
            // The line break inside the quoted string is dropped, joining the two halves.
            Assert.Equal(new[] { "firstlast" }, parser.Nodes[1].GetElement("info").FieldValue.StringListValue);
        }

        [Fact]
        public void ReadVrmlFile_RejectsAFileWithoutTheHeader()
        {
            string path = Path.GetTempFileName();
            // A V1.0 ascii header is not the V2.0 utf8 header the parser expects.
            File.WriteAllText(path, "#VRML V1.0 ascii\nGroup { }\n");
            // ReadVrmlFile throws VrmlParseException for such a file.
            Assert.Throws<VrmlParseException>(() => new VrmlParser().ReadVrmlFile(path));
            File.Delete(path);
        }
    }
}
