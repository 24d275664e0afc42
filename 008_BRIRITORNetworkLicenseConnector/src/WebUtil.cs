/*
 * Posts form fields to a URL and returns the response body decoded as UTF-8. Before first use, it
 * registers a process-wide certificate callback that accepts a server only when TLS reports no
 * policy errors.
 */
using System.Text;
using System.Collections.Specialized;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace BRIRITOR.Network.LicenseConnector
{
    public static class WebUtil
    {
        static WebUtil()
        {
            // The static constructor runs once, so the callback is added a single time and applies
            // to every ServicePointManager connection in the process.
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
        }

        public static string PostData(string uri, NameValueCollection parameters)
        {
            using (WebClient webClient = new WebClient())
            {
                byte[] result = webClient.UploadValues(uri, parameters);
                return Encoding.UTF8.GetString(result);
            }
        }

        private static bool ValidateServerCertificate(object sender,
        X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

    }
}
