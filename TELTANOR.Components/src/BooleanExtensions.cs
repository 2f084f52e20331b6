using System;

namespace TELTANOR.Components {
    /// <summary>
    /// Extension methods for working with the <see cref="System.Boolean"/> type.
    /// </summary>
    public static class BooleanExtensions {
        /// <summary>
        /// Obtains the lower case copy of the <see cref="Boolean.ToString"/> return string.
        /// </summary>
        /// <param name="boolValue">The boolean value to check.</param>
        /// <returns>The result of the conversion.</returns>
        public static string ToLowerString(this bool boolValue) {
            // Boolean.ToString returns "True" or "False", so the result is always "true" or
            // "false".
            return boolValue.ToString().ToLower();
        }
    }
}
