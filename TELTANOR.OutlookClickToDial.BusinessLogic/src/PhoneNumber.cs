namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
    using System;
    using System.Text.RegularExpressions;
    using System.Text;

    /// <summary>
    /// A class which holds the actual type and number of a phone number contained in a Contact's phone numbes.
    /// </summary>
    public class PhoneNumber
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PhoneNumber"/> class.
        /// </summary>
        /// <param name="type">The type of the phone number.</param>
        /// <param name="number">The phone number.</param>
        public PhoneNumber(string type, string number)
        {
            Type = type;
            Number = number;
        }

        /// <summary>
        /// Gets the type of the phone number.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets the actual phone number.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Extracts the numbers from a given string of text.
        /// </summary>
        /// <param name="text">The text containing numbers and symbols.</param>
        /// <returns>
        /// A string which contains just the numbers in the given text or null if no numbers are found.
        /// </returns>
        public static string ExtractNumbers(string text)
        {
            // Null and empty input both return null rather than an empty string.
            if (!string.IsNullOrEmpty(text))
            {
                // Each match is a run of digits and plus signs. For example, "+1 (425) 555-0100"
                // gives the runs "+1", "425", "555" and "0100".
                var matches = Regex.Matches(text, @"(\d|\+)+", RegexOptions.Singleline);
                if (matches.Count > 0)
                {
                    var result = new StringBuilder();
                    foreach (Match match in matches)
                    {
                        // The runs are joined with single spaces, so the example above gives "+1
                        // 425 555 0100".
                        if (result.Length > 0)
                        {
                            result.Append(" ");
                        }

                        result.Append(match.Value);
                    }

                    return result.ToString();
                }
            }

            return null;
        }
    }
}
