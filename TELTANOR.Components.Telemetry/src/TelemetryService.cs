using System;
using System.Diagnostics;
using System.Threading.Tasks;
using TELTANOR.Components.Rest;
using TELTANOR.Components.Telemetry.Configuration;

namespace TELTANOR.Components.Telemetry
{
    /// <summary>
    /// Sends telemetry reports as JSON to the vendor's telemetry server, whose address is the
    /// url of the <see cref="TelemetrySection"/>.
    /// </summary>
    public class TelemetryService : RestService<JsonRestClient>
    {
        private TelemetryService()
        {
            Url = TelemetrySection.Current.Url;
            if (string.IsNullOrEmpty(Url))
            {
                Url = "https://delivery.vendor.example/api/v2/Telemetry/";
            }
        }

        public static TelemetryService Current => RestServiceFactory<TelemetryService, JsonRestClient>.Current;

        /// <summary>
        /// Sends the report and waits until it is sent. Reports are sent from error handlers, so a
        /// report that cannot be sent is only traced, never thrown.
        /// </summary>
        /// <param name="report">The report.</param>
        public void Submit(TelemetryReport report)
        {
            SubmitAsync(report).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sends the report. A report that cannot be sent is only traced, never thrown.
        /// </summary>
        /// <param name="report">The report.</param>
        public async Task SubmitAsync(TelemetryReport report)
        {
            try
            {
                await RestClient.Post(string.Empty, RestClient.Serialize(report)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("The telemetry report could not be sent to {0}: {1}", Url, ex.Message);
            }
        }
    }
}
