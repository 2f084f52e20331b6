using System;
using System.Threading;

namespace TELTANOR.Components.Telemetry
{
    /// <summary>
    /// Decides which exceptions are worth a telemetry report.
    /// </summary>
    public static class TelemetryFilter
    {
        /// <summary>
        /// Returns true when the exception should be reported. Nothing (null) and the aborts of
        /// threads being shut down are not reported.
        /// </summary>
        /// <param name="exception">The exception, or null.</param>
        public static bool FilterException(Exception exception)
        {
            return exception != null && !(exception is ThreadAbortException);
        }
    }
}
