/*
 * Data for the closing window; Title and Description are recomputed from Restart and ProductName
 * on every read, and nothing raises change notifications.
 */
namespace TELTANOR.Components.Telemetry.Windows.ViewModels
{
    public class ClosingViewModel
    {
        public TelemetryReport TelemetryReport { get; set; }
        public string ProductName { get; set; }
        public bool Restart { get; set; }
        public string Title { get { if (Restart) return "Restarting..."; else return "Closing..."; } }
        public string Description { get { if (Restart) return ProductName + " is restarting, please wait..."; else return ProductName + " is closing, please wait..."; } }
    }
}
