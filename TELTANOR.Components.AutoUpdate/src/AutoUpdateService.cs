/*
 * Wraps a JSON REST client pointed at the update endpoint and asks it for the latest version of
 * the configured application component. Connection and timeout failures are turned into
 * AutoUpdateException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TELTANOR.Components.Rest;

namespace TELTANOR.Components.AutoUpdate
{
    public class AutoUpdateService : RestService<JsonRestClient>
    {
        public AutoUpdateService()
        {
            Url = AutoUpdateConfiguration.Current?.Url;
            if (string.IsNullOrEmpty(Url))
            {
                Url = "https://delivery.vendor.example/api/v2/AutoUpdate/LatestVersion";
            }
            RestClient.UseDnsFailover = true;
        }

        /// <summary>
        /// Hides the base Current so callers get the shared instance typed as AutoUpdateService.
        /// </summary>
        public static new AutoUpdateService Current => RestServiceFactory<AutoUpdateService, JsonRestClient>.Current;

        public async Task<AutoUpdateResponse> GetLatestVersion()
        {
            try
            {
                // Without a configured component id no request is sent and the result is null,
                // which the web client treats as no update.
                if (AutoUpdateConfiguration.Current is { ApplicationComponentId: not null })
                {
                    // The client's base address is already the service URL: only the query is added.
                    var url = string.Empty;
                    if (AutoUpdateConfiguration.Current?.ApplicationComponentId != null)
                    {
                        url = $"?ApplicationComponentId={AutoUpdateConfiguration.Current?.ApplicationComponentId}";
                    }
                    return await RestClient.Get<AutoUpdateResponse>(url).ConfigureAwait(false);
                }
                return null;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is System.OperationCanceledException)
            {
                // OperationCanceledException also covers HttpClient timeouts, which surface as
                // TaskCanceledException.
                throw new AutoUpdateException($"Unable to connect to the AutoUpdate service. Response from server: {ex.Message}", ex);
            }
        }
    }
}
