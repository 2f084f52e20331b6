/*
 * Points a JSON REST client at the user-licence endpoint with DNS failover, and hands credential
 * requests from that client straight to subscribers of this service.
 */
using TELTANOR.Components.Rest;

namespace TELTANOR.Components.Activation
{
    public class UserLicenseService : RestService<JsonRestClient>
    {
        /// <summary>
        /// Private, so callers obtain the service through Current.
        /// </summary>
        private UserLicenseService()
        {
            Url = "https://delivery.vendor.example/api/v2.0/UserLicense/";
            RestClient.UseDnsFailover = true;
        }

        public static UserLicenseService Current
        {
            get { return RestServiceFactory<UserLicenseService, JsonRestClient>.Current; }
        }

        public event System.EventHandler<CredentialsEventArgs> CredentialsRequired
        {
            add { RestClient.CredentialsRequired += value; }
            remove { RestClient.CredentialsRequired -= value; }
        }
    }
}
