/*
 * Converts strings to int, decimal, DateTime, Guid and bool without letting bad input throw to the
 * caller. Each method returns its replacement value, or null in the nullable variants, when the
 * string is null or empty or when conversion throws one of the exceptions it catches. Convert is
 * given the caller's provider, and a null provider means the current culture. Whitespace-only
 * strings are not empty, so they reach Convert and come back as the replacement through
 * FormatException.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace TELTANOR.Components.Text
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class SafeConvert
    {
        /// <summary>
        /// Example: ToInt32("12x", 0) returns 0 via FormatException, and ToInt32("3000000000", -1)
        /// returns -1 via OverflowException.
        /// </summary>
        public static int ToInt32(string value, int replacementValue, IFormatProvider formatProvider = null)
        {
            try
            {
                // The empty check runs first, so Convert never sees null; Convert.ToInt32 would
                // return 0 for null, which callers could not tell from a real zero.
                return string.IsNullOrEmpty(value)
                    ? replacementValue
                    : Convert.ToInt32(value, formatProvider);
            }
            catch (FormatException)
            {
                return replacementValue;
            }
            catch (OverflowException)
            {
                return replacementValue;
            }
        }

        /// <summary>
        /// Same rules as ToInt32, but failure yields null, so a missing or invalid value stays
        /// distinct from zero.
        /// </summary>
        public static int? ToNullableInt32(string value, IFormatProvider formatProvider = null)
        {
            try
            {
                return string.IsNullOrEmpty(value)
                    ? (int?)null
                    : Convert.ToInt32(value, formatProvider);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// A number above decimal.MaxValue, such as one with 30 integer digits, overflows and
        /// returns replacementValue.
        /// </summary>
        public static decimal ToDecimal(string value, decimal replacementValue, IFormatProvider formatProvider = null)
        {
            try
            {
                return string.IsNullOrEmpty(value)
                    ? replacementValue
                    : Convert.ToDecimal(value, formatProvider);
            }
            catch (FormatException)
            {
                return replacementValue;
            }
            catch (OverflowException)
            {
                return replacementValue;
            }
        }

        /// <summary>
        /// Nullable twin of ToDecimal: null for null, empty, malformed or out-of-range text.
        /// </summary>
        public static decimal? ToNullableDecimal(string value, IFormatProvider formatProvider = null)
        {
            try
            {
                return string.IsNullOrEmpty(value)
                    ? (decimal?)null
                    : Convert.ToDecimal(value, formatProvider);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// Parsing follows the provider's date patterns, so day and month order depends on the
        /// culture passed in.
        /// </summary>
        public static DateTime ToDateTime(string value, DateTime replacementValue, IFormatProvider formatProvider = null)
        {
            try
            {
                return string.IsNullOrEmpty(value)
                    ? replacementValue
                    : Convert.ToDateTime(value, formatProvider);
            }
            catch (FormatException)
            {
                return replacementValue;
            }
            catch (OverflowException)
            {
                return replacementValue;
            }
        }

        /// <summary>
        /// Only FormatException is caught here, so an exception of any other type from
        /// Convert.ToDateTime reaches the caller.
        /// </summary>
        public static DateTime? ToNullableDateTime(string value, IFormatProvider formatProvider = null)
        {
            try
            {
                return string.IsNullOrEmpty(value)
                    ? (DateTime?)null
                    : Convert.ToDateTime(value, formatProvider);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Guid parsing takes no provider; text in none of the accepted Guid layouts throws
        /// FormatException and yields replacementValue.
        /// </summary>
        public static Guid ToGuid(string value, Guid replacementValue)
        {
            try
            {
                return string.IsNullOrEmpty(value)
                    ? replacementValue
                    : new Guid(value);
            }
            catch (FormatException)
            {
                return replacementValue;
            }
            catch (OverflowException)
            {
                return replacementValue;
            }
        }

        /// <summary>
        /// Nullable twin of ToGuid: null for null, empty or malformed text.
        /// </summary>
        public static Guid? ToNullableGuid(string value)
        {
            try
            {
                return string.IsNullOrEmpty(value)
                    ? (Guid?)null
                    : new Guid(value);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "True" or "False", ignoring case and surrounding
        /// whitespace, so "1" or "yes" throws FormatException and returns replacementValue.
        /// </summary>
        public static bool ToBoolean(string value, bool replacementValue, IFormatProvider formatProvider = null)
        {
            try
            {
                return string.IsNullOrEmpty(value)
                    ? replacementValue
                    : Convert.ToBoolean(value, formatProvider);
            }
            catch (FormatException)
            {
                return replacementValue;
            }
        }

        /// <summary>
        /// Nullable twin of ToBoolean; as there, only FormatException is caught.
        /// </summary>
        public static bool? ToNullableBoolean(string value, IFormatProvider formatProvider = null)
        {
            try
            {
                return string.IsNullOrEmpty(value)
                    ? (bool?)null
                    : Convert.ToBoolean(value, formatProvider);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
