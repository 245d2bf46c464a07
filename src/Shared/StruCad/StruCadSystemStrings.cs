/*
 * Keeps the user-facing captions and the one-letter clash symbols as public static fields. They
 * are not const or readonly, so any code can reassign one at run time, and every later reader of
 * that field then sees the new text.
 */
namespace TALLENEX.Shared.StruCad
{
    /// <summary>
    /// Captions shown to the user, and the clash symbols .bsw files store.
    /// </summary>
    public static class StruCadSystemStrings
    {
        public static string AttachingCamFilesCaption = "Attaching CAM files";
        public static string AttachingDrawingsCaption = "Attaching drawings";
        public static string DefaultCaption = "Default";
        public static string DrillingHolesCaption = "Drilling holes";
        public static string ExportingStruWalkerCaption = "Exporting from bim-review";
        public static string ExtractingGeometryCaption = "Extracting geometry";
        public static string ExtractingMaterialDataCaption = "Extracting material data";
        /// <summary>
        /// A composite format template: string.Format must fill {0} and {1}, in that order, to give
        /// the entity count text.
        /// </summary>
        public static string FetchingEntityMaterialDataCaption = "Fetching material data for entity {0} of {1}";
        public static string ImportCompleteCaption = "Import complete";
        public static string InvalidMBSXMLFileCaption = "The file is not a valid MBS XML file.";
        /// <summary>
        /// A format template with two arguments: {0} is the file's version and {1} the newest
        /// version that can be read.
        /// </summary>
        public static string InvalidMBSXMLFileVersionCaption = "The MBS XML file version {0} is newer than version {1}, the newest bim-review reads.";
        public static string LayerCaption = "Layer";
        public static string ParsingVRMLFileCaption = "Parsing VRML file";
        public static string ProcessingAttributesCaption = "Processing attributes";
        public static string ReadingBswFileCaption = "Reading BSW file";
        public static string ReadingIModelFileCaption = "Reading iModel file";
        public static string SavingCaption = "Saving";
        public static string StringCaption = "String";

        /// <summary>
        /// The four clash symbols are distinct single letters. A changed letter would no longer
        /// match the letters that existing files already hold.
        /// </summary>
        public static string HardClashSymbol = "H";
        public static string SoftClashSymbol = "S";
        public static string FlyingFittingSymbol = "F";
        public static string MemberClashSymbol = "M";
    }
}
