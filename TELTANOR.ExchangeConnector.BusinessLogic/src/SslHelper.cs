/*
 * Chooses the SSL/TLS protocols for connections. When ForceTls12 is set, only TLS 1.2 is returned.
 * Otherwise the framework's own default is read from a non-public static property of
 * ServicePointManager by reflection.
 */
using System.Net;
using System.Reflection;
using System.Security.Authentication;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    internal static class SslHelper
    {
        public static SslProtocols DefaultSslProtocols
        {
            get
            {
                if (Settings.AppSettings.ForceTls12)
                {
                    return SslProtocols.Tls12;
                }
                
                // GetProperty returns null when the running framework has no such non-public
                // property.
                PropertyInfo property = typeof(ServicePointManager).GetProperty("DefaultSslProtocols", BindingFlags.Static | BindingFlags.NonPublic);
                if (property != null)
                {
                    SslProtocols value = (SslProtocols)property.GetValue(null);
                    return value;
                }
                else
                {
                    // Fallback used when the property is absent: TLS 1.0, 1.1 and 1.2 combined.
                    return SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
                }
            }
        }
    }
}
