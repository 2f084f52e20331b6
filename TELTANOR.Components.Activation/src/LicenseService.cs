/*
 * Client for the remote license actions, shared as a single instance that RestServiceFactory
 * supplies through Current. The private constructor sets the base address and turns on DNS
 * failover for the client. Each method posts an anonymous object built from its arguments to the
 * action that shares its name and returns the typed reply. Credential requests from the client are
 * surfaced through CredentialsRequired.
 */
using System.Threading.Tasks;

using TELTANOR.Components.Rest;

namespace TELTANOR.Components.Activation
{
    public class LicenseService : RestService<JsonRestClient>
    {
        private LicenseService()
        {
            // Base address for the action names used by the methods below.
            Url = "https://delivery.vendor.example/api/v2.0/License/";
            RestClient.UseDnsFailover = true;
        }

        public static LicenseService Current
        {
            get { return RestServiceFactory<LicenseService, JsonRestClient>.Current; }
        }

        /// <summary>
        /// Handlers are attached directly to the client's event, so removing one needs the same
        /// delegate instance that was added.
        /// </summary>
        public event System.EventHandler<CredentialsEventArgs> CredentialsRequired
        {
            add { RestClient.CredentialsRequired += value; }
            remove { RestClient.CredentialsRequired -= value; }
        }

        public async Task<bool> Validate(string requestCode, string activationCode, string computerName, string dnsDomainName, System.Version productVersion)
        {
            // ConfigureAwait(false) lets the continuation run off the caller's synchronization
            // context, so a UI thread blocking on the task does not deadlock.
            return await RestClient.Post<bool>("Validate", new {
                RequestCode = requestCode,
                ActivationCode = activationCode,
                ComputerName = computerName,
                DnsDomainName = dnsDomainName,
                ProductVersion = productVersion
            }).ConfigureAwait(false);
        }

        public async Task<bool> ValidateTrial(string computerName, string dnsDomainName, string productCode, System.Version productVersion)
        {
            // Unlike Validate, this sends the product code in place of the request and activation
            // codes.
            return await RestClient.Post<bool>("ValidateTrial", new {
                ComputerName = computerName,
                DnsDomainName = dnsDomainName,
                ProductCode = productCode,
                ProductVersion = productVersion
            }).ConfigureAwait(false);
        }

        public async Task<LicenseTransferResult> Transfer(string email, string password, string requestCode, string activationCode, string challenge)
        {
            // Sends the same fields as CompleteTransfer; only the action name differs.
            return await RestClient.Post<LicenseTransferResult>("Transfer", new {
                Email = email,
                Password = password,
                RequestCode = requestCode,
                ActivationCode = activationCode,
                Challenge = challenge
            }).ConfigureAwait(false);
        }

        public async Task<LicenseTransferResult> CompleteTransfer(string email, string password, string requestCode, string activationCode, string challenge)
        {
            return await RestClient.Post<LicenseTransferResult>("CompleteTransfer", new {
                Email = email,
                Password = password,
                RequestCode = requestCode,
                ActivationCode = activationCode,
                Challenge = challenge
            }).ConfigureAwait(false);
        }
    }
}
