/*
 * Holds the error report and the feedback the user enters in the report dialog; derived properties
 * split the name and tell the handler whether any feedback was given.
 */
namespace TELTANOR.Components.Telemetry.Windows.ViewModels
{
    public class ErrorReportViewModel
    {
        public TelemetryReport TelemetryReport { get; set; }
        /// <summary>
        /// Reading this before TelemetryReport is set throws a NullReferenceException.
        /// </summary>
        public string ErrorReportDetails { get { return TelemetryReport.ToString(); } }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool IncludeScreenshot { get; set; } = true;
        public bool SendNotifications { get; set; } = true;
        public bool HasFeedback { get { return !string.IsNullOrEmpty(Name) || !string.IsNullOrEmpty(Email) || !string.IsNullOrEmpty(Description); } }
        /// <summary>
        /// The first name is the text before the first space, trimmed, so "first middle last" gives
        /// "first"; a leading space puts the index at 0, so the whole trimmed name is returned.
        /// </summary>
        public string FirstName {
            get {
                if (!string.IsNullOrEmpty(Name)) {
                    int i = Name.IndexOf(' ');
                    if (i > 0) {
                        return Name.Substring(0, i).Trim();
                    }
                    else {
                        return Name.Trim();
                    }
                }
                else {
                    return null;
                }
            }
        }
        /// <summary>
        /// The last name is everything after the first space, trimmed, so "first middle last" gives
        /// "middle last"; with no space past index 0 it is null.
        /// </summary>
        public string LastName {
            get {
                if (!string.IsNullOrEmpty(Name)) {
                    int i = Name.IndexOf(' ');
                    if (i > 0) {
                        return Name.Substring(i + 1, Name.Length - i - 1).Trim();
                    }
                    else {
                        return null;
                    }
                }
                else {
                    return null;
                }
            }
        }
    }
}
