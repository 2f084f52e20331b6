/*
 * Escapes the five XML special characters in text with their predefined entities.
 */
using JetBrains.Annotations;

namespace TELTANOR.Components.Text
{
    public static class XmlConvertExtensions
    {
        public static string EncodeText([NotNull] string text)
        {
            // & goes first so the entities added by later steps are not escaped a second time.
            return text
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("'", "&apos;")
                .Replace("\"", "&quot;");
        }
    }
}
