/*
 * Names time interval units with explicit, widely spaced values; it has no Flags attribute.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace TELTANOR.Components
{
    [PublicAPI]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public enum TimeIntervalType
    {
        Days = 1,
        Weeks = 1000,
        Months = 100000,
        Years = 10000000
    }
}
