/*
 * Reads a VRML 2.0 text file into a tree of VrmlNode objects, each holding VrmlElement
 * field-id/value pairs whose values are wrapped, untyped, in VrmlFieldValue. Parsing is recursive
 * descent over one shared buffer, mCurrentLine, which holds the unconsumed rest of the current
 * line; every Extract call cuts tokens off its front and refills it from the stream, skipping
 * blank and comment lines. ReadVrmlFile checks the header, then calls ParseStatement until the
 * buffer stays empty at end of stream. PROTO and ROUTE statements and script declarations are
 * consumed without being stored. Nodes named with DEF are kept in a dictionary, so a later USE
 * returns that same instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Drawing;
using TALLENEX.Shared.Geometry;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// Thrown for syntax errors; ReadVrmlFile catches it and rethrows a new one that carries the
    /// file name, line number and current line text, with the original as inner exception.
    /// </summary>
    public class VrmlParseException : Exception
    {
        public VrmlParseException() { }
        public VrmlParseException(string message) : base(message) { }
        public VrmlParseException(string message, Exception inner) : base(message, inner) { }
    }

    public class VrmlException : Exception
    {
        public VrmlException() { }
        public VrmlException(string message) : base(message) { }
        public VrmlException(string message, Exception inner) : base(message, inner) { }
    }

    public partial class VrmlParser
    {
        /// <summary>
        /// Opened by each ReadVrmlFile call and closed in its finally block.
        /// </summary>
        StreamReader mStream;
        /// <summary>
        /// Counts every line read, blank and comment lines included, so the number in error
        /// messages matches the file.
        /// </summary>
        int mCurrentLineNumber = 0;
        /// <summary>
        /// Unconsumed remainder of the current line, already trimmed at the front; an empty string
        /// after GoToNextLine means end of stream.
        /// </summary>
        string mCurrentLine;

        /// <summary>
        /// The word after the header marker, e.g. "utf8" for "#VRML V2.0 utf8".
        /// </summary>
        string mEncoding;

        /// <summary>
        /// Characters an id may not start with: control characters, space, digits, quotes, '#',
        /// '+', ',', '-', '.', brackets, braces and backslash.
        /// </summary>
        static List<char> mExcludedFirstChars = new List<char>();
        /// <summary>
        /// Characters that end an id; digits, '+' and '-' are allowed after the first character,
        /// and '.' stops an id so ROUTE can split "node.event".
        /// </summary>
        static List<char> mExcludedRestChars = new List<char>();
        /// <summary>
        /// Skipped after each token; VRML treats commas as whitespace, so "1, 2" reads as two
        /// numbers.
        /// </summary>
        static char[] mWhiteSpaceCharacters;
        /// <summary>
        /// End a word for NextWordLength; brackets and braces count, so "1.5]" yields the word
        /// "1.5".
        /// </summary>
        static char[] mDelimiterCharacters;

        static VrmlParser()
        {
            for (int i = (int)'0'; i <= (int)'9'; ++i)
                mExcludedFirstChars.Add((char)i);

            // Codes 0 through 32: every control character plus space.
            for (int i = 0; i <= ((int)' '); ++i)
            {
                mExcludedFirstChars.Add((char)i);
                mExcludedRestChars.Add((char)i);
            }

            mExcludedFirstChars.AddRange(new char[] { '"', '#', '\'', '+', ',', '-', '.', '[', '\\', ']', '{', '}', '\u007F' });
            mExcludedRestChars.AddRange(new char[] { '"', '#', '\'', ',', '.', '[', '\\', ']', '{', '}', '\u007F' });
            mWhiteSpaceCharacters = new char[] { '\r', '\n', ' ', '\t', ',' };
            mDelimiterCharacters = new char[] { '\r', '\n', ' ', '\t', ',', '[', ']', '{', '}' };
        }

        public VrmlParser()
        { }

        /// <summary>
        /// Top-level node statements in file order.
        /// </summary>
        List<VrmlNode> mNodes = new List<VrmlNode>();
        /// <summary>
        /// Maps DEF names to nodes; a repeated DEF overwrites the entry, so USE resolves to the
        /// most recent one.
        /// </summary>
        Dictionary<string, VrmlNode> mDefinedNodes = new Dictionary<string, VrmlNode>();

        /// <summary>
        /// A read-only view over the live list, so its contents change when ReadVrmlFile runs
        /// again.
        /// </summary>
        public ReadOnlyCollection<VrmlNode> Nodes
        {
            get
            { return mNodes.AsReadOnly(); }
        }

        /// <summary>
        /// Clears the results of any earlier read before parsing, so one parser instance can be
        /// reused for several files.
        /// </summary>
        public void ReadVrmlFile(string filename)
        {
            mNodes.Clear();
            mDefinedNodes.Clear();
            mCurrentLineNumber = 0;

            mStream = File.OpenText(filename);
            try
            {
                ParseHeader();
                // GoToNextLine leaves the buffer empty only at end of stream; a statement that
                // ends mid-line leaves text behind and the loop continues.
                while (mCurrentLine.Length != 0)
                    ParseStatement();
            }
            catch (VrmlParseException ex)
            {
                // Only VrmlParseException is wrapped; other exceptions propagate as they are, and
                // the finally block still closes the stream.
                throw new VrmlParseException(String.Format("Error parsing VRML file {0} on line {1} (\"{2}\")", filename, mCurrentLineNumber, mCurrentLine), ex);
            }
            finally
            {
                mStream.Close();
            }
        }

        #region Methods for parsing and extracting contents from VRML files

        /// <summary>
        /// The first line must start with the marker; Remove(0, 11) drops the 10-character marker
        /// and one separator, so "#VRML V2.0 utf8 x" leaves "utf8 x", the encoding becomes "utf8",
        /// and the rest of that line is discarded.
        /// </summary>
        void ParseHeader()
        {
            ++mCurrentLineNumber;
            mCurrentLine = mStream.ReadLine();

            if (!mCurrentLine.StartsWith("#VRML V2.0"))
                throw new VrmlParseException("Error parsing VRML header");

            mCurrentLine = mCurrentLine.Remove(0, 11);
            mEncoding = mCurrentLine.Substring(0, NextWordLength());

            GoToNextLine();
        }

        /// <summary>
        /// Reads lines until one is non-empty after trimming and does not start with '#'; if the
        /// stream ends first, the buffer stays empty, which callers treat as end of input.
        /// </summary>
        void GoToNextLine()
        {
            mCurrentLine = String.Empty;

            while (!mStream.EndOfStream)
            {
                ++mCurrentLineNumber;
                mCurrentLine = mStream.ReadLine();
                mCurrentLine = mCurrentLine.Trim();

                if (mCurrentLine.Length != 0 && mCurrentLine[0] != '#')
                    break;
                mCurrentLine = String.Empty;
            }
        }

        /// <summary>
        /// Returns the first length characters, then removes them and any following whitespace or
        /// commas. Example: "point [ 1, 2 ]" with length 5 returns "point" and leaves "[ 1, 2 ]".
        /// </summary>
        string ExtractSubstring(int length)
        {
            string result = mCurrentLine.Substring(0, length);
            mCurrentLine = mCurrentLine.Remove(0, length).TrimStart(mWhiteSpaceCharacters);

            // A '#' after a token starts a comment that runs to the end of the line, so the rest
            // of the line is dropped along with it.
            if (mCurrentLine.Length == 0 || mCurrentLine[0] == '#')
                GoToNextLine();

            return result;
        }

        /// <summary>
        /// Reads without consuming, so callers can test a token before committing to it.
        /// </summary>
        string PeekSubstring(int length)
        { return mCurrentLine.Substring(0, length); }

        /// <summary>
        /// Returns 0 when the buffer starts with a delimiter such as '[' or '}', and the whole
        /// length when no delimiter is left on the line.
        /// </summary>
        int NextWordLength()
        {
            int index = mCurrentLine.IndexOfAny(mDelimiterCharacters);
            if (index != -1)
                return index;
            else
                return mCurrentLine.Length;
        }

        string PeekNextWord()
        { return PeekSubstring(NextWordLength()); }

        /// <summary>
        /// Consumes only on an exact whole-word match, so "DEFINE" does not match "DEF" because the
        /// lengths differ.
        /// </summary>
        bool NextWordEquals(string word)
        {
            int length = NextWordLength();
            if (length == word.Length && PeekSubstring(length) == word)
            {
                ExtractSubstring(length);
                return true;
            }
            else
                return false;
        }

        string ExtractNextWord()
        { return ExtractSubstring(NextWordLength()); }

        #endregion

        /// <summary>
        /// Keywords are tried first and anything else is read as a node; only nodes are kept,
        /// appended to the top-level list.
        /// </summary>
        void ParseStatement()
        {
            if (NextWordEquals("PROTO"))
                ParseProto();
            else if (NextWordEquals("EXTERNPROTO"))
                ParseExternProto();
            else if (NextWordEquals("ROUTE"))
                ParseRouteStatement();
            else
                mNodes.Add(ParseNodeStatement());
        }

        /// <summary>
        /// USE hands back the stored instance itself, so one node object can appear at several
        /// places in the tree.
        /// </summary>
        VrmlNode ParseNodeStatement()
        {
            VrmlNode node;

            if (NextWordEquals("USE"))
            {
                // USE nodeNameId
                string nodeName = ParseNodeNameId();

                try
                { node = mDefinedNodes[nodeName]; }
                catch (KeyNotFoundException ex)
                { throw new VrmlParseException(string.Format("Node with name {0} not found", nodeName), ex); }
            }
            else if (NextWordEquals("DEF"))
            {
                // DEF nodeNameId node
                node = new VrmlNode();
                // The name is read before the node body.
                node.NodeName = ParseNodeNameId();
                ParseNode(node);
                // Registration happens after the body is parsed, so a USE of this name inside its
                // own body finds only an earlier DEF of the same name, or throws.
                mDefinedNodes[node.NodeName] = node;
            }
            else
            {
                // node
                node = new VrmlNode();
                ParseNode(node);
            }

            return node;
        }

        /// <summary>
        /// Like the DEF and plain branches of ParseNodeStatement, but without USE and without
        /// registering the name; ParseProtoBody discards the result.
        /// </summary>
        VrmlNode ParseRootNodeStatement()
        {
            VrmlNode node = new VrmlNode();

            if (NextWordEquals("DEF"))
            {
                node.NodeName = ParseNodeNameId();
                ParseNode(node);
            }
            else
                ParseNode(node);

            return node;
        }

        /// <summary>
        /// Consumes any run of PROTO and EXTERNPROTO statements and stops at the first other word
        /// without consuming it.
        /// </summary>
        void ParseProtoStatements()
        {
            while (true)
            {
                if (NextWordEquals("PROTO"))
                    ParseProto();
                else if (NextWordEquals("EXTERNPROTO"))
                    ParseExternProto();
                else break;
            }
        }

        /// <summary>
        /// Nothing about the prototype is recorded, so later instances of the new type parse as
        /// ordinary nodes carrying that type name.
        /// </summary>
        void ParseProto()
        {
            /* PROTO nodeTypeId [ interfaceDeclarations ] {
                protoBody
               }
             */

            ParseNodeTypeId();
            ParseInterfaceDeclarations();
            ParseProtoBody();
        }

        /// <summary>
        /// A body is optional nested prototypes, then exactly one root node, then further
        /// statements until the closing brace.
        /// </summary>
        void ParseProtoBody()
        {
            // {
            if (ExtractSubstring(1) != "{")
                throw new VrmlParseException("Error parsing proto body");

            ParseProtoStatements();
            ParseRootNodeStatement();

            while (true)
            {
                // }
                if (mCurrentLine[0] == '}')
                {
                    ExtractSubstring(1); // }
                    break;
                }

                // These go through ParseStatement, so node statements after the root node are
                // appended to the top-level Nodes list.
                ParseStatement();
            }
        }

        /// <summary>
        /// Loops over declarations until a closing bracket; the opening bracket must be the first
        /// character after the type id.
        /// </summary>
        void ParseInterfaceDeclarations()
        {
            // [
            if (ExtractSubstring(1) != "[")
                throw new VrmlParseException("Error parsing interface declarations");

            while (true)
            {
                // ]
                if (mCurrentLine[0] == ']')
                {
                    ExtractSubstring(1); // ]
                    break;
                }

                ParseInterfaceDeclaration();
            }
        }

        /// <summary>
        /// Values and ids are parsed only to move past them; nothing is kept.
        /// </summary>
        void ParseRestrictedInterfaceDeclaration()
        {
            /* restrictedInterfaceDeclaration:
             eventIn fieldType eventInId |
             eventOut fieldType eventOutId |
             field fieldType fieldId fieldValue
             */
            string w = ExtractNextWord();
            if (w == "eventIn")
            {
                ParseFieldType();
                ParseEventInId();
            }
            else if (w == "eventOut")
            {
                ParseFieldType();
                ParseEventOutId();
            }
            else if (w == "field")
            {
                ParseFieldType();
                ParseFieldId();
                ParseFieldValue();
            }
            else
                throw new VrmlParseException("Error parsing restricted interface declaration");
        }

        void ParseInterfaceDeclaration()
        {
            /* interfaceDeclaration:
            exposedField fieldType fieldId fieldValue |
            restrictedInterfaceDeclaration
             */

            if (NextWordEquals("exposedField"))
            {
                ParseFieldType();
                ParseFieldId();
                ParseFieldValue();
            }
            else
                ParseRestrictedInterfaceDeclaration();
        }

        /// <summary>
        /// ParseId stops at '.', so "ROUTE T.fraction_changed TO I.set_fraction" splits into "T",
        /// ".", "fraction_changed", "TO", "I", ".", "set_fraction"; all parts are discarded.
        /// </summary>
        void ParseRouteStatement()
        {
            /* ROUTE nodeNameId.eventOutId TO nodeNameId.eventInId
             */
            ParseNodeNameId();
            if (ExtractSubstring(1) != ".")
                throw new VrmlParseException("Error parsing route statement");
            ParseEventOutId();
            if (ExtractNextWord() != "TO")
                throw new VrmlParseException("Error parsing route statement");
            ParseNodeNameId();
            if (ExtractSubstring(1) != ".")
                throw new VrmlParseException("Error parsing route statement");
            ParseEventInId();
        }

        /// <summary>
        /// Script nodes use their own body grammar because they may declare eventIn, eventOut and
        /// field entries.
        /// </summary>
        void ParseNode(VrmlNode node)
        {
            /*
             node:
            nodeTypeId nodeBody |
            Script scriptBody
             */

            node.NodeType = ParseNodeTypeId();
            if (node.NodeType == "Script")
                ParseScriptBody(node);
            else
                ParseNodeBody(node);
        }

        /// <summary>
        /// Reads elements until a closing brace and keeps only real field assignments on the node.
        /// </summary>
        void ParseNodeBody(VrmlNode node)
        {
            // {
            if (ExtractSubstring(1) != "{")
                throw new VrmlParseException("Error parsing node body");

            // nodeBodyElements
            while (true)
            {
                // }
                if (mCurrentLine[0] == '}')
                {
                    ExtractSubstring(1); // }
                    break;
                }

                VrmlElement element = ParseNodeBodyElement();
                // PROTO, EXTERNPROTO and ROUTE entries come back with an empty FieldId and are
                // dropped here.
                if (element.FieldId != String.Empty)
                    node.Elements.Add(element);
            }
        }

        /// <summary>
        /// Declarations are consumed and discarded, so a Script node ends up with a type but no
        /// elements.
        /// </summary>
        void ParseScriptBody(VrmlNode node)
        {
            // {
            if (ExtractSubstring(1) != "{")
                throw new VrmlParseException("Error parsing script body");

            // scriptBodyElements
            while (true)
            {
                // }
                if (mCurrentLine[0] == '}')
                {
                    ExtractSubstring(1); // }
                    break;
                }

                ParseScriptBodyElement();
            }
        }

        void ParseScriptBodyElement()
        {
            /* scriptBodyElement:
              eventIn fieldType eventInId |
              eventIn fieldType eventInId IS eventInId |
              eventOut fieldType eventOutId |
              eventOut fieldType eventOutId IS eventOutId |
              field fieldType fieldId |
              field fieldType fieldId IS fieldId |
              nodeBodyElement
             */

            if (NextWordEquals("eventIn"))
            {
                ParseFieldType();
                ParseEventInId();
                // An IS clause binds to a prototype interface id; the bound id is read and
                // discarded.
                if (NextWordEquals("IS"))
                    ParseEventInId();
            }
            else if (NextWordEquals("eventOut"))
            {
                ParseFieldType();
                ParseEventOutId();
                if (NextWordEquals("IS"))
                    ParseEventOutId();
            }
            else if (NextWordEquals("field"))
            {
                ParseFieldType();
                ParseFieldId();
                if (NextWordEquals("IS"))
                    ParseFieldId();
                else
                    ParseFieldValue();
            }
            else
                ParseNodeBodyElement();
        }

        /// <summary>
        /// Returns an element with empty FieldId for PROTO, EXTERNPROTO and ROUTE; for "fieldId IS
        /// id" FieldId is set but FieldValue stays null.
        /// </summary>
        VrmlElement ParseNodeBodyElement()
        {
            /* nodebodyelement: 
                fieldId fieldValue |
                fieldId IS fieldId |
                routeStatement | 
                protoStatement
             */

            VrmlElement element = new VrmlElement();

            if (NextWordEquals("PROTO"))
                ParseProto();
            else if (NextWordEquals("EXTERNPROTO"))
                ParseExternProto();
            else if (NextWordEquals("ROUTE"))
                ParseRouteStatement();
            else
            {
                // Any id is accepted as a field name; there is no check against the node type's
                // fields.
                element.FieldId = ParseId();
                if (NextWordEquals("IS"))
                    ParseId();
                else
                    element.FieldValue = ParseFieldValue();
            }
            return element;
        }

        string ParseNodeNameId()
        { return ParseId(); }

        string ParseNodeTypeId()
        { return ParseId(); }

        string ParseFieldId()
        { return ParseId(); }

        string ParseEventInId()
        { return ParseId(); }

        string ParseEventOutId()
        { return ParseId(); }

        /// <summary>
        /// The first character is tested against the stricter table, then the id extends until a
        /// character from the second table. Example: "Shape{ geometry" returns "Shape" and leaves
        /// "{ geometry".
        /// </summary>
        string ParseId()
        {
            //id: Any character except an ISO-10646 space (0x20), tab (0x9), carriage return (0xD), linefeed (0xA), double quote ("), sharp (#), quote ('), comma ((0x2C), backslash (\), brackets ([ ]), braces ({ }), or control (0x00 - 0x1F, 0x7F)

            if (mExcludedFirstChars.Contains(mCurrentLine[0]))
                throw new VrmlParseException("Error parsing id");

            // at least one character
            int length = 1;
            for (; length < mCurrentLine.Length && !mExcludedRestChars.Contains(mCurrentLine[length]); ++length) ;

            return ExtractSubstring(length);
        }

        /// <summary>
        /// The type word is skipped without checking it; values are read from their text alone, not
        /// from the declared type.
        /// </summary>
        void ParseFieldType()
        {
            ExtractNextWord();
        }

        /// <summary>
        /// The order matters: brackets, quotes, NULL and TRUE/FALSE are tested before numbers, ints
        /// before floats, and a node statement is the fallback, so any other word is read as a node
        /// type, USE or DEF.
        /// </summary>
        VrmlFieldValue ParseFieldValue()
        {
            // fieldValue:
            // '"' sfStringValue '"' and multile sfStringValues |
            // '[' mfFieldValue ']' |
            // sfNodeValue
            // sfBoolValue
            // sfIntValue
            // sfFloatValue

            if (mCurrentLine[0] == '[')
                return ParseFieldValueArray();
            else if (mCurrentLine[0] == '"')
                return new VrmlFieldValue(ParseFieldStringValue());
            else if (NextWordEquals("NULL"))
                return new VrmlFieldValue(null);
            else if (TryParseBoolValue(out bool boolValue))
                return new VrmlFieldValue(boolValue);
            else if (TryParseInt32Value(out int intValue))
            {
                // read a series of ints or mixed ints and floats
                List<int> intResults = new List<int>();
                // Unbracketed vectors such as "translation 1 2 3" are written as bare numbers, so
                // every number that follows, even on later lines, is read into one list until a
                // word fails to parse.
                List<float> floatResults = new List<float>();

                intResults.Add(intValue);
                // Each int is also stored as a float, so the float list holds the whole sequence
                // if a float turns up later.
                floatResults.Add(intValue);

                // read in ints
                while (TryParseInt32Value(out intValue))
                {
                    intResults.Add(intValue);
                    floatResults.Add(intValue);
                }

                // read in floats
                while (TryParseFloatValue(out float floatValue))
                    floatResults.Add(floatValue);

                // The float list grows past the int list only if a non-integer was read. Example:
                // "0 1 0.5" gives ints [0, 1] and floats [0, 1, 0.5], so floats are returned;
                // after the first float, later integers are read as floats too.
                if (floatResults.Count > intResults.Count)
                    return new VrmlFieldValue(floatResults);
                else
                    return new VrmlFieldValue(intResults);
            }
            else if (TryParseFloatValue(out float floatValue))
            {
                List<float> floats = new List<float>();
                floats.Add(floatValue);
                while (TryParseFloatValue(out floatValue))
                    floats.Add(floatValue);
                return new VrmlFieldValue(floats);
            }
            else
                return new VrmlFieldValue(ParseNodeStatement());
        }


        /// <summary>
        /// Nothing is consumed when the next word is neither TRUE nor FALSE.
        /// </summary>
        bool TryParseBoolValue(out bool result)
        {
            if (NextWordEquals("TRUE"))
            {
                result = true;
                return true;
            }
            else if (NextWordEquals("FALSE"))
            {
                result = false;
                return true;
            }
            else
            {
                result = false;
                return false;
            }
        }

        /// <summary>
        /// Consumes the word only if the whole of it parses as an int, so "1.5" is left for the
        /// float parser; an empty buffer at end of input gives an empty word that fails, which ends
        /// the number loops.
        /// </summary>
        bool TryParseInt32Value(out int result)
        {
            string boolString = PeekNextWord();
            if (Int32.TryParse(boolString, out result))
            {
                ExtractSubstring(boolString.Length);
                return true;
            }
            else
                return false;
        }

        bool TryParseFloatValue(out float result)
        {
            string floatString = PeekNextWord();
            // Invariant culture with NumberStyles.Any accepts forms such as "-1", ".5" and "1e-3".
            if (Single.TryParse(floatString, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out result))
            {
                ExtractSubstring(floatString.Length);
                return true;
            }
            else
                return false;
        }


        string ParseFieldStringValue()
        {
            // " sfStringChar and multiple sfStringChars; only the quote is removed, so leading
            // spaces, commas or a sharp sign stay part of the string.
            if (PeekSubstring(1) != "\"")
                throw new VrmlParseException("Error parsing string");
            // The quote is removed by hand instead of through ExtractSubstring, which would trim
            // the text after it and could drop it as a comment.
            mCurrentLine = mCurrentLine.Remove(0, 1);

            int i = 0;
            string s = String.Empty;

            while (true)
            {
                // if no more chars in line, go to next one
                if (i == mCurrentLine.Length)
                {
                    mCurrentLine = String.Empty;

                    // Lines inside a string come straight from ReadLine, untrimmed and with no
                    // comment skipping; line breaks are not added to the result.
                    ++mCurrentLineNumber;
                    mCurrentLine = mStream.ReadLine();
                    i = 0;

                    // No line left to read means the string is unterminated.
                    if (mCurrentLine == null)
                        throw new VrmlParseException("Error parsing string");

                    continue;
                }

                if (mCurrentLine[i] == '"')
                    break;
                else if (mCurrentLine[i] == '\\')
                {
                    // A backslash makes the next character literal, so \" adds a quote instead of
                    // ending the string.
                    ++i;
                    s += mCurrentLine[i];
                }
                else
                    s += mCurrentLine[i];

                ++i;
            }

            // Consumes the string and its closing quote. Example: a\"b" next gives the string a"b,
            // i stops at 4, and ExtractSubstring(5) leaves "next".
            ExtractSubstring(i + 1);
            return s;
        }

        /// <summary>
        /// The kind of the first entry decides the list type: strings, numbers or nodes. An empty
        /// "[]" matches neither strings nor numbers and yields an empty List&lt;VrmlNode&gt;, so
        /// numeric getters throw InvalidCastException on it.
        /// </summary>
        VrmlFieldValue ParseFieldValueArray()
        {
            VrmlFieldValue result = new VrmlFieldValue();

            // [
            if (ExtractSubstring(1) != "[")
                throw new VrmlParseException("Error parsing field value array");

            if (mCurrentLine[0] == '"')
            {
                List<string> values = new List<string>();

                do
                { values.Add(ParseFieldStringValue()); }
                while (mCurrentLine[0] == '"');

                result.Value = values;
            }
            else if (TryParseInt32Value(out int intValue))
            {
                List<int> intResults = new List<int>();
                List<float> floatResults = new List<float>();

                intResults.Add(intValue);
                floatResults.Add(intValue);

                // read in ints
                while (TryParseInt32Value(out intValue))
                {
                    intResults.Add(intValue);
                    floatResults.Add(intValue);
                }

                // read in floats
                while (TryParseFloatValue(out float floatValue))
                    floatResults.Add(floatValue);

                if (floatResults.Count > intResults.Count)
                    result.Value = floatResults;
                else
                    result.Value = intResults;
            }
            else if (TryParseFloatValue(out float floatValue))
            {
                List<float> floats = new List<float>();
                floats.Add(floatValue);
                while (TryParseFloatValue(out floatValue))
                    floats.Add(floatValue);

                result.Value = floats;
            }
            else
            {
                // list of node statements
                List<VrmlNode> nodes = new List<VrmlNode>();
                // Node statements are read until the closing bracket; USE and DEF are allowed
                // inside the list.
                while (mCurrentLine[0] != ']')
                    nodes.Add(ParseNodeStatement());

                result.Value = nodes;
            }

            // ]
            if (mCurrentLine[0] != ']')
                throw new VrmlParseException("Error parsing field value array");

            ExtractSubstring(1);

            return result;
        }
    }

    /// <summary>
    /// One parsed node: its type id, its DEF name (empty when unnamed) and its stored field
    /// assignments in file order.
    /// </summary>
    public class VrmlNode
    {
        string mNodeName = String.Empty;
        string mNodeType = String.Empty;
        List<VrmlElement> mElements = new List<VrmlElement>();

        public string NodeName
        {
            get { return mNodeName; }
            set { mNodeName = value; }
        }

        public string NodeType
        {
            get { return mNodeType; }
            set { mNodeType = value; }
        }

        public List<VrmlElement> Elements
        {
            get { return mElements; }
            set { mElements = value; }
        }


        /// <summary>
        /// Returns null when the field is missing; SingleOrDefault throws InvalidOperationException
        /// if the same field id was assigned twice.
        /// </summary>
        public VrmlElement GetElement(string fieldId)
        {
            return mElements.SingleOrDefault(x => x.FieldId == fieldId);
        }

        /// <summary>
        /// Returns null when the field is missing or its value was NULL.
        /// </summary>
        public VrmlNode GetChildNode(string fieldId)
        {
            VrmlElement element = mElements.SingleOrDefault(x => x.FieldId == fieldId);
            if (element != null)
                return element.FieldValue.NodeValue;
            else
                return null;
        }

        /// <summary>
        /// A single node value comes back as a one-element list via NodeListValue; a NULL value
        /// throws InvalidCastException there.
        /// </summary>
        public List<VrmlNode> GetChildNodeList(string fieldId)
        {
            VrmlElement element = mElements.SingleOrDefault(x => x.FieldId == fieldId);
            if (element != null)
                return element.FieldValue.NodeListValue;
            else
                return null;
        }
    }

    /// <summary>
    /// An empty FieldId marks entries that ParseNodeBody drops.
    /// </summary>
    public class VrmlElement
    {
        string mFieldId = String.Empty;
        VrmlFieldValue mFieldValue;

        public string FieldId
        {
            get { return mFieldId; }
            set { mFieldId = value; }
        }

        public VrmlFieldValue FieldValue
        {
            get { return mFieldValue; }
            set { mFieldValue = value; }
        }
    }

    /// <summary>
    /// Holds one untyped parsed value: null, bool, string, List&lt;string&gt;, List&lt;int&gt;,
    /// List&lt;float&gt;, VrmlNode or List&lt;VrmlNode&gt;. The typed getters cast or convert it
    /// and throw when it holds another kind.
    /// </summary>
    public class VrmlFieldValue
    {
        object mValue;

        /// <summary>
        /// Write-only; reads go through the typed getters.
        /// </summary>
        public object Value { set { mValue = value; } }

        // lists
        public List<int> IntListValue
        { get { return (List<int>)mValue; } }

        /// <summary>
        /// A stored float list is returned itself, so edits reach the stored value; an int list is
        /// converted into a new list whose edits do not.
        /// </summary>
        public List<float> FloatListValue
        {
            get
            {
                if (mValue is List<float>)
                    return (List<float>)mValue;
                else if (mValue is List<int>)
                    return ((List<int>)mValue).Select(x => (float)x).ToList();
                else
                    throw new InvalidCastException();
            }
        }

        /// <summary>
        /// Always builds a new list, so edits never reach the stored value.
        /// </summary>
        public List<double> DoubleListValue
        {
            get
            {
                if (mValue is List<float>)
                    return ((List<float>)mValue).Select(x => (double)x).ToList();
                else if (mValue is List<int>)
                    return ((List<int>)mValue).Select(x => (double)x).ToList();
                else
                    throw new InvalidCastException();
            }
        }

        public List<VrmlNode> NodeListValue
        {
            get
            {
                if (mValue is List<VrmlNode>)
                    return (List<VrmlNode>)mValue;
                else if (mValue is VrmlNode)
                    return new List<VrmlNode>() { (VrmlNode)mValue };
                else
                    throw new InvalidCastException();
            }
        }

        /// <summary>
        /// Groups the numbers in pairs. Example: [1 2 3 4] gives (1, 2) and (3, 4).
        /// </summary>
        public List<Vector2> Vector2ListValue
        {
            get
            {
                List<double> values = DoubleListValue;
                List<Vector2> valueResults = new List<Vector2>(values.Count / 2);

                for (int i = 0; i < values.Count; i += 2)
                    valueResults.Add(new Vector2(values[i], values[i + 1]));

                return valueResults;
            }
        }

        /// <summary>
        /// Groups the numbers in threes. Example: [0 0 1 1 0 0] gives (0, 0, 1) and (1, 0, 0).
        /// </summary>
        public List<Vector3> Vector3ListValue
        {
            get
            {
                List<double> values = DoubleListValue;
                List<Vector3> valueResults = new List<Vector3>(values.Count / 3);

                for (int i = 0; i < values.Count; i += 3)
                    valueResults.Add(new Vector3(values[i], values[i + 1], values[i + 2]));

                return valueResults;
            }
        }

        /// <summary>
        /// Groups the numbers in fours, e.g. for rotation fields.
        /// </summary>
        public List<Vector4> Vector4ListValue
        {
            get
            {
                List<double> values = DoubleListValue;
                List<Vector4> valueResults = new List<Vector4>(values.Count / 4);

                for (int i = 0; i < values.Count; i += 4)
                    valueResults.Add(new Vector4(values[i], values[i + 1], values[i + 2], values[i + 3]));

                return valueResults;
            }
        }

        // single values
        public VrmlNode NodeValue
        { get { return (VrmlNode)mValue; } }

        /// <summary>
        /// A single quoted string is stored as a string; only bracketed strings give a
        /// List&lt;string&gt;.
        /// </summary>
        public string StringValue
        { get { return (string)mValue; } }

        /// <summary>
        /// Works only for bracketed string lists; a lone quoted string throws InvalidCastException
        /// here.
        /// </summary>
        public List<string> StringListValue
        { get { return (List<string>)mValue; } }

        /// <summary>
        /// Convert.ToBoolean returns a boxed bool as is and gives false for a null value.
        /// </summary>
        public bool BoolValue
        { get { return Convert.ToBoolean(mValue); } }

        /// <summary>
        /// Single() throws InvalidOperationException unless exactly one number was read, so "1 2"
        /// fails here.
        /// </summary>
        public float FloatValue
        { get { return FloatListValue.Single(); } }

        /// <summary>
        /// Casts directly, so a value read as floats throws InvalidCastException even when it holds
        /// one number.
        /// </summary>
        public int IntValue
        { get { return ((List<int>)mValue).Single(); } }

        public Vector2 Vector2Value
        { get { return new Vector2(DoubleListValue.ToArray()); } }

        public Vector3 Vector3Value
        { get { return new Vector3(DoubleListValue.ToArray()); } }

        public Vector4 Vector4Value
        { get { return new Vector4(DoubleListValue.ToArray()); } }

        /// <summary>
        /// Components are taken as 0 to 1 and scaled to bytes by truncation, and the three-argument
        /// FromArgb gives an opaque color. Example: (1, 0.5, 0) gives (255, 127, 0).
        /// </summary>
        public Color ColorValue
        {
            get
            {
                Vector3 v = Vector3Value;
                return Color.FromArgb((byte)(v.X * 255), (byte)(v.Y * 255), (byte)(v.Z * 255));
            }
        }


        /// <summary>
        /// Leaves the value null until Value is set, as ParseFieldValueArray does.
        /// </summary>
        public VrmlFieldValue() { }
        public VrmlFieldValue(object value)
        {
            mValue = value;
        }
    }
}
