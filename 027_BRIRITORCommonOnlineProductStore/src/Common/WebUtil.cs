using System;
using System.Collections.Specialized;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Jayrock.Json;

namespace BRIRITOR.Common.OnlineProductStore.Common {
    /// <summary>
    /// Defines common properties and methods used to communicate with webserver.
    /// </summary>
    public static class WebUtil {
        /// <summary>
        /// Static constructor.
        /// </summary>
        static WebUtil() {
            // Overrides the ServerCertificateValidationCallback to accept only certificates without policy errors.
            // Required trick from http://stackoverflow.com/questions/567905/how-to-validate-the-authentication-part-of-a-soap-web-reference-call-with-client
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
        }

        /// <summary>
        /// Posts the <paramref name="param"/> to the <paramref name="uri"/>, then returns the response.
        /// </summary>
        public static string PostData(string uri, NameValueCollection param) {
            using (WebClient client = new WebClient()) {
                // Any use of WebUtil first runs the static constructor, so the certificate check
                // is registered process-wide before this request. Fields are sent form-encoded,
                // and the reply is decoded as UTF-8 whatever charset the server declares.
                return Encoding.UTF8.GetString(client.UploadValues(uri, param));
            }
        }

        /// <summary>
        /// Creates a NameValueCollection containing some fields required for POST.
        /// </summary>
        public static NameValueCollection CreatePostParam() {
            NameValueCollection ret = new NameValueCollection();
            // Every request carries api_version. Callers add their own fields to this collection.
            ret["api_version"] = GlobalDefine.ApiVersion;
            return ret;
        }

        /// <summary>
        /// Gets a non-nullable <typeparamref name="T"/> element from the <paramref name="jsonObj"/>. Throws exception if the element is missing or invalid.
        /// </summary>
        public static T GetJsonElement<T>(JsonObject jsonObj, string key) {
            if (!jsonObj.Contains(key)) { throw new Exception(
                "Received incomplete response from server." + Environment.NewLine +
                string.Format("Missing '{0}' field.", key)
            ); }

            // A field that is present but null fails the "is" test and throws as an invalid type.
            // No conversion is done, so the stored runtime type must already be T.
            if (jsonObj[key] is T) {
                return (T)jsonObj[key];
            } else { throw new Exception(
                "Received corrupted response from server." + Environment.NewLine +
                string.Format("Invalid type for '{0}' field.", key)
            ); }
        }

        /// <summary>
        /// Gets a nullable <typeparamref name="T"/> element from the <paramref name="jsonObj"/>. Throws exception if the element is invalid.
        /// </summary>
        /// <param name="jsonObj">The <see cref="JsonObject"/>.</param>
        /// <param name="key">The key string.</param>
        /// <param name="keyMustExist">Throws exception when <paramref name="keyMustExist"/> is <c>true</c> but <paramref name="key"/> does not exist in <paramref name="jsonObj"/>.</param>
        public static T GetNullableJsonElement<T>(JsonObject jsonObj, string key, bool keyMustExist) where T : class {
            if (!jsonObj.Contains(key)) {
                if (keyMustExist) { throw new Exception(
                    "Received incomplete response from server." + Environment.NewLine +
                    string.Format("Missing '{0}' field.", key)
                ); } else { return null; }
            }

            // A null value and a missing key (when keyMustExist is false) both return null, so
            // callers cannot tell the two apart.
            if (jsonObj[key] == null || jsonObj[key] is T) {
                return (T)jsonObj[key];
            } else { throw new Exception(
                "Received corrupted response from server." + Environment.NewLine +
                string.Format("Invalid type for '{0}' field.", key)
            ); }
        }

        /// <summary>
        /// Returns <c>true</c> only when SSL certificate checking reports no policy errors.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            // Any policy error rejects the connection, including a name mismatch or a chain
            // failure. The callback is set on ServicePointManager, so it applies to every HTTPS
            // connection in the process.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
