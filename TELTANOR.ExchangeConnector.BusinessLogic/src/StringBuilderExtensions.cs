/*
 * Ordinal, character-by-character substring search over a StringBuilder, so text can be searched
 * without first converting it to a string. StartsWith and Contains are both built on IndexOf.
 */
using System.Text;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public static class StringBuilderExtensions
    {
        public static bool StartsWith(this StringBuilder stringBuilder, string value)
        {
            // This searches the whole builder and then checks whether the first match is at
            // position 0.
            return (IndexOf(stringBuilder, value) == 0);
        }

        public static bool Contains(this StringBuilder stringBuilder, string value)
        {
            return (IndexOf(stringBuilder, value) >= 0);
        }

        public static int IndexOf(this StringBuilder stringBuilder, string value)
        {
            return IndexOf(stringBuilder, value, 0);
        }

        public static int IndexOf(this StringBuilder stringBuilder, string value, int startIndex)
        {
            int index;
            int length = value.Length;
            // This is one past the last start position where value still fits. For example, a
            // builder "abcde" (length 5) and value "de" (length 2) give 4, so i runs from 0 to 3.
            int maxSearchLength = (stringBuilder.Length - length) + 1;

            // An empty value matches at startIndex straight away.
            if (length == 0) return startIndex;

            for (int i = startIndex; i < maxSearchLength; ++i)
            {
                // Only positions whose first character matches are extended. The inner loop stops
                // at the first mismatch, and a match is returned only if all length characters
                // agree.
                if (stringBuilder[i] == value[0])
                {
                    index = 1;
                    while ((index < length) && (stringBuilder[i + index] == value[index]))
                        ++index;

                    if (index == length) return i;
                }
            }

            return -1;
        }
    }
}
