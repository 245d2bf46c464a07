namespace TALLENEX.Applications.StruWalker.Controls
{
    public partial class VrmlParser
    {
        void ParseExternProto()
        {
            /* EXTERNPROTO nodeTypeId [ externInterfaceDeclarations ] URLList
               externInterfaceDeclaration:
                eventIn fieldType eventInId |
                eventOut fieldType eventOutId |
                field fieldType fieldId |
                exposedField fieldType fieldId
             */

            ParseNodeTypeId();

            // [
            if (ExtractSubstring(1) != "[")
                throw new VrmlParseException("Error parsing extern interface declarations");

            while (mCurrentLine[0] != ']')
            {
                // Each declaration is a kind word, a field type and an id; any other first word
                // stops parsing with a VrmlParseException.
                string w = ExtractNextWord();
                if (w != "eventIn" && w != "eventOut" && w != "field" && w != "exposedField")
                    throw new VrmlParseException("Error parsing extern interface declaration");
                ParseFieldType();
                ParseId();
            }
            ExtractSubstring(1); // ]

            // URLList: one string or a bracketed list of strings; the prototype is not fetched.
            ParseFieldValue();
        }
    }
}
