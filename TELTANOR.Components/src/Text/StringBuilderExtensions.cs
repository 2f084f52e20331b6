/*
 * Adds an ordinal, character-by-character substring search to StringBuilder, with Contains and
 * StartsWith built on IndexOf.
 */
using System.Text;

namespace TELTANOR.Components.Text
{
    public static class StringBuilderExtensions
    {
        public static bool Contains(this StringBuilder stringBuilder, string value)
        {
            return stringBuilder.IndexOf(value) >= 0;
        }

        public static bool StartsWith(this StringBuilder stringBuilder, string value)
        {
            // Searches the whole builder for the first match, so a value missing at 0 costs a full
            // scan before returning false.
            return stringBuilder.IndexOf(value) == 0;
        }

        public static int IndexOf(this StringBuilder stringBuilder, string value)
        {
            return stringBuilder.IndexOf(value, 0);
        }

        /// <summary>
        /// An empty value returns startIndex unchanged, even past the end; a null value throws on
        /// value.Length.
        /// </summary>
        public static int IndexOf(this StringBuilder stringBuilder, string value, int startIndex)
        {
            int i;
            var iValueLength = value.Length;
            // Last start position that still leaves room for the whole value: "hello" with "llo"
            // gives 5 - 3 + 1 = 3, so j runs 0 to 2 and matches at 2.
            var iMaxSearchLength = stringBuilder.Length - iValueLength + 1;

            if (iValueLength == 0)
            {
                return startIndex;
            }

            for (var j = startIndex; j < iMaxSearchLength; j++)
            {
                if (stringBuilder[j] != value[0])
                {
                    continue;
                }

                for (i = 1; i < iValueLength; i++)
                {
                    if (stringBuilder[j + i] != value[i])
                    {
                        break;
                    }
                }

                // i reaches the value length only when the inner loop met no mismatch; a
                // one-character value skips that loop and matches here at once.
                if (i == iValueLength)
                {
                    return j;
                }
            }

            return -1;
        }
    }
}
