/*
 * Builds a file name from text by keeping printable ASCII, dropping characters outside the allowed
 * set and trailing dots or whitespace, then trimming.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace TELTANOR.Components.Text
{
    public static class PathUtility
    {
        public static string EscapeFileName(string text)
        {
            if (text == null)
            {
                return null;
            }

            var allowedCharactersBuilder = new StringBuilder();
            for (var index = 0; index < text.Length; index++)
            {
                // Codes 32 to 126 are printable ASCII; tabs, newlines and all non-ASCII characters
                // are dropped here.
                if (text[index] >= 32 && text[index] <= 126)
                {
                    allowedCharactersBuilder.Append(text[index]);
                }
            }

            var allowedCharacters = allowedCharactersBuilder.ToString();
            // Example: "a/b.txt. " loses the slash and the whole trailing ". " run, giving
            // "ab.txt".
            var escapedName = Regex.Replace(allowedCharacters, @"([^\w\s-\._+@])|([\.\s]+?$)", string.Empty);

            return escapedName.Trim();
        }
    }
}
