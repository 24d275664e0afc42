/*
 * Sends form values to a server over HTTP(S) and returns the reply as text. The static constructor
 * runs once before first use and changes process-wide settings: it adds a certificate check and
 * TLS 1.2 support that apply to every web request in the process.
 */
using System.Net;
using System.Collections.Specialized;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Xml.Serialization;

namespace BRIRITOR.Common.License
{
    public class CommunicanManager
    {
        /// <summary>
        /// Appending TLS 1.2 with a bitwise OR keeps any protocols already enabled instead of
        /// replacing them.
        /// </summary>
        static CommunicanManager()
        {
            // Validate SSL server certificates.
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;

            // Enable TLS 1.2 in addition to the configured protocols
            ServicePointManager.SecurityProtocol = ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// get info from a server
        /// </summary>
        /// <param name="URLToPost"></param>
        /// <param name="Param"></param>
        /// <returns></returns>
        public static string GetInfoFrom(string URLToPost, NameValueCollection Param)
        {
            using (WebClient client = new WebClient())
            {
                // UploadValues sends Param as a form-encoded POST and blocks until the whole reply
                // body has been read.
                byte[] response = client.UploadValues(URLToPost, Param);
                // The reply is always decoded as UTF-8, whatever charset the server declares.
                return Encoding.UTF8.GetString(response);
            }
        }
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // A certificate is accepted only when the platform reported no policy errors at all.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
