namespace TELTANOR.Components.Telemetry
{
    /// <summary>
    /// How serious the problem of a <see cref="TelemetryReport"/> is.
    /// </summary>
    public enum TelemetryReportSeverity
    {
        Alert,
        Error,
        FatalError,
        Fatal,
        Critical,
        Full
    }
}
