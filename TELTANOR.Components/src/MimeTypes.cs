/*
 * Groups media type strings as constants in nested static classes keyed by top-level type, so
 * callers write MimeTypes.Application.Json instead of repeating literals. The application group
 * splits further into current XML-based document formats, older binary ones and specialized
 * template, macro and add-in variants. Being const, each value is copied into calling assemblies
 * at compile time, so a changed value reaches them only after they are rebuilt.
 */
using System.Diagnostics.CodeAnalysis;

namespace TELTANOR.Components
{
    /// <summary>
    /// https://www.iana.org/assignments/media-types/media-types.xhtml
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class MimeTypes
    {
        /// <summary>
        /// General application types plus the XML-based word-processing, spreadsheet and
        /// presentation package formats.
        /// </summary>
        public static class Application
        {
            public const string Json = "application/json";
            public const string Xml = "application/xml";
            public const string WordOpenXmlDocument = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            public const string ExcelOpenXmlSpreadsheet = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            public const string PowerPointXmlPresentation = "application/vnd.openxmlformats-officedocument.presentationml.presentation";
            public const string FormUrlEncoded = "application/x-www-form-urlencoded";
            public const string OneNote = "application/msonenote";

            /// <summary>
            /// Older binary document and database formats, kept apart from their XML-based
            /// successors.
            /// </summary>
            public static class Legacy
            {
                public const string WordDocument = "application/msword";
                public const string ExcelSpreadsheet = "application/vnd.ms-excel";
                public const string PowerPointPresentation = "application/vnd.ms-powerpoint";
                public const string AccessDatabase = "application/vnd.ms-access";
            }

            /// <summary>
            /// Template, macro-enabled, add-in, binary-workbook and slideshow variants; entries
            /// named with Macro use the macroEnabled subtypes, the rest use openxmlformats
            /// subtypes.
            /// </summary>
            public static class Specialized
            {
                public const string WordOpenXmlTemplate = "application/vnd.openxmlformats-officedocument.wordprocessingml.template";
                public const string WordOpenXmlMacroDocument = "application/vnd.ms-word.document.macroEnabled.12";
                public const string WordOpenXmlMacroDocumentTemplate = "application/vnd.ms-word.template.macroEnabled.12";
                public const string ExcelOpenXmlSpreadsheetTemplate = "application/vnd.openxmlformats-officedocument.spreadsheetml.template";
                public const string ExcelOpenXmlMacroSpreadsheet = "application/vnd.ms-excel.sheet.macroEnabled.12";
                public const string ExcelOpenXmlMacroSpreadsheetTemplate = "application/vnd.ms-excel.template.macroEnabled.12";
                public const string ExcelOpenXmlMacroAddIn = "application/vnd.ms-excel.addin.macroEnabled.12";
                public const string ExcelOpenXmlMacroBinarySpreadsheet = "application/vnd.ms-excel.sheet.binary.macroEnabled.12";
                public const string PowerPointXmlMacroPresentation = "application/vnd.ms-powerpoint.presentation.macroEnabled.12";
                public const string PowerPointXmlPresentationTemplate = "application/vnd.openxmlformats-officedocument.presentationml.template";
                public const string PowerPointXmlMacroPresentationTemplate = "application/vnd.ms-powerpoint.template.macroEnabled.12";
                public const string PowerPointXmlMacroAddIn = "application/vnd.ms-powerpoint.addin.macroEnabled.12";
                public const string PowerPointXmlSlideshow = "application/vnd.openxmlformats-officedocument.presentationml.slideshow";
                public const string PowerPointXmlMacroSlideshow = "application/vnd.ms-powerpoint.slideshow.macroEnabled.12";
            }
        }

        /// <summary>
        /// Image types; there are two icon entries, an x- subtype and a vendor subtype, and callers
        /// pick whichever the receiving side expects.
        /// </summary>
        public static class Image
        {
            public const string Png = "image/png";
            public const string Bmp = "image/bmp";
            public const string Icon = "image/x-icon";
            public const string MicrosoftIcon = "image/vnd.microsoft.icon";
            public const string WebP = "image/webp";
        }

        /// <summary>
        /// Text types: comma-separated values and two vCard spellings.
        /// </summary>
        public static class Text
        {
            public const string Csv = "text/csv";
            public const string VCard = "text/vcard";
            public const string VCard4 = "text/x-vcard";
        }
    }
}
