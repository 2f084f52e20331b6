using System;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;

namespace TELTANOR.Components.Telemetry
{
    /// <summary>
    /// A report of a problem: the exception, the product and machine it happened on, and the
    /// user's feedback and attachments. Its text (<see cref="ToString"/>) goes into logs and
    /// e-mails; <see cref="TelemetryService"/> sends it to the vendor.
    /// </summary>
    public class TelemetryReport
    {
        /// <summary>
        /// Creates a report of the exception, dated now.
        /// </summary>
        /// <param name="severity">How serious the problem is.</param>
        /// <param name="captureExtended">True to include the system and process details.</param>
        /// <param name="exception">The exception, or null.</param>
        /// <param name="isHandled">True when the program caught the exception and carries on.</param>
        public TelemetryReport(TelemetryReportSeverity severity, bool captureExtended, Exception exception, bool isHandled)
        {
            Severity = severity;
            Exception = exception;
            IsHandled = isHandled;
            Date = DateTime.UtcNow;
            ProductName = AppInformation.ProductName;
            ProductVersion = AppInformation.Version;
            Process = new ProcessTelemetryCollector(captureExtended);
        }

        public TelemetryReportSeverity Severity { get; }
        public bool IsHandled { get; }
        public DateTime Date { get; }
        public string ProductName { get; }
        public Version ProductVersion { get; }
        public ProcessTelemetryCollector Process { get; }

        /// <summary>
        /// Gets the exception reported; it is sent as its type, message and text.
        /// </summary>
        [JsonIgnore]
        public Exception Exception { get; }

        public string ExceptionType => Exception?.GetType().FullName;
        public string ExceptionMessage => Exception?.Message;

        /// <summary>
        /// Gets the exception's text: type, message and stack trace of it and of its inner exceptions.
        /// </summary>
        public string ExceptionText => Exception?.ToString();

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Description { get; set; }
        public bool SendNotifications { get; set; }
        public TelemetryAttachment[] Attachments { get; set; }

        /// <summary>
        /// Returns the report as readable text.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            text.AppendLine("Severity: " + Severity);
            text.AppendLine("Date: " + Date.ToString("u", CultureInfo.InvariantCulture));
            text.AppendLine("Product: " + ProductName + " " + ProductVersion);
            text.AppendLine("Handled: " + (IsHandled ? "Yes" : "No"));
            text.AppendLine("Computer: " + Process.ComputerName);
            if (Process.ProcessId != null)
            {
                text.AppendLine("Operating system: " + Process.OperatingSystem);
                text.AppendLine("CLR version: " + Process.ClrVersion + (Process.Is64BitProcess == true ? " (64-bit)" : " (32-bit)"));
                text.AppendLine("User: " + Process.UserName);
                text.AppendLine("Process: " + Process.ProcessName + " (" + Process.ProcessId + "), started "
                    + Process.StartTime?.ToString("u", CultureInfo.InvariantCulture) + ", working set " + Process.WorkingSet + " bytes");
            }
            if (FirstName != null || LastName != null || Email != null || Description != null)
            {
                text.AppendLine("Name: " + FirstName + " " + LastName);
                text.AppendLine("E-mail: " + Email);
                text.AppendLine("Description: " + Description);
            }
            if (Attachments != null)
            {
                foreach (var attachment in Attachments)
                    text.AppendLine("Attachment: " + attachment.FileName + " (" + attachment.ContentType + ", " + attachment.Data?.Length + " bytes)");
            }
            if (Exception != null)
            {
                text.AppendLine();
                text.AppendLine(ExceptionText);
            }
            return text.ToString();
        }
    }
}
