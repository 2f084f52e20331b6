namespace TELTANOR.Components.Telemetry
{
    /// <summary>
    /// A file sent with a <see cref="TelemetryReport"/>, such as a screenshot or a minidump.
    /// </summary>
    public class TelemetryAttachment
    {
        /// <summary>
        /// Gets or sets the kind of content, e.g. "image/png".
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the file's content; it is sent as base64.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
