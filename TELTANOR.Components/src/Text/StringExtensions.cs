/*
 * Small string helpers: contains with a chosen comparison, enum parsing, an end-position check,
 * title casing and a null-or-empty test over many strings.
 */
using System.Globalization;

using JetBrains.Annotations;

namespace TELTANOR.Components.Text
{
    [PublicAPI]
    public static class StringExtensions
    {
        public static bool Contains(this string input, string value, System.StringComparison comparisonType)
        {
            return input.IndexOf(value, comparisonType) >= 0;
        }

        /// <summary>
        /// Parses the name or number of a member of the enum T.
        /// </summary>
        public static T Parse<T>(this string input, bool ignoreCase = false) where T : struct
        {
            return (T)System.Enum.Parse(typeof(T), input, ignoreCase);
        }

        /// <summary>
        /// True when a match of the given length found at indexOfValue ends exactly at the end:
        /// "report.pdf" with 6 and 4 gives 10 - 4 = 6, so true.
        /// </summary>
        public static bool EndsWith(this string input, int indexOfValue, int lengthOfValue)
        {
            return indexOfValue == input.Length - lengthOfValue;
        }

        public static string ToTitleCase(this string input)
        {
            // TextInfo.ToTitleCase leaves all-uppercase words as they are, so fully uppercase
            // input is lowercased first: "JOHN SMITH" becomes "John Smith".
            var upperCaseInput = input.ToUpper();
            return upperCaseInput == input
                ? CultureInfo.CurrentCulture.TextInfo.ToTitleCase(input.ToLower())
                : CultureInfo.CurrentCulture.TextInfo.ToTitleCase(input);
        }

        /// <summary>
        /// Called with no arguments, the array is empty and the method returns true.
        /// </summary>
        public static bool AreAllNullOrEmpty(params string[] values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
