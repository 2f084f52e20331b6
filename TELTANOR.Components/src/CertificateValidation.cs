using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace TELTANOR.Components {
    /// <summary>
    /// Certificate validation utility methods.
    /// </summary>
    public static class CertificateValidation {
        /// <summary>
        /// Causes the client to ignore any certificate errors and continue with the request.
        /// </summary>
        public static void IgnoreSslTrust() {
            // This sets the process-wide ServicePointManager callback and replaces any earlier
            // one. It applies to every later connection made through ServicePointManager in the
            // application domain.
            ServicePointManager.ServerCertificateValidationCallback = RemoteCertificateValidationCallback;
        }

        /// <summary>
        /// Accepts all certificates.
        /// </summary>
        public static bool RemoteCertificateValidationCallback(
            object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors) {
            // All certificates are accepted.
            return true;
        }
    }
}
