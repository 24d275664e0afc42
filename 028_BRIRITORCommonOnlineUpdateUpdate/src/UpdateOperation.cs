using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    public static class UpdateOperation
    {
        private static object _resLock = new object();

        private static IUpdateOperation _instance = null;

        private static string _serverHost = string.Empty;

        private static IUpdateOperation Instance {
            get {
                lock (_resLock) {
                    if (_instance == null) {
                        _instance = GetRemoteUpdateOperation(_serverHost);
                    }

                    return _instance;
                }
            }
        }

        public static string ServerHost {
            get { return _serverHost; }
            set {
                if (_serverHost != value) {
                    lock (_resLock) {
                        _serverHost = value;
                        _instance = null;
                    }
                }
            }
        }

        public static int ServerPort {
            get {
                try {
                    using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Sage Software\Common")) {
                        try {
                            int port = (int)Convert.ChangeType(key.GetValue("updateport"), typeof(int));
                            if (port > 0)
                                return port;
                        } catch {
                        }
                    }
                } catch {
                }

                return 8903;
            }
        }

        public static void Initialize() {
            // Register TCP Channel
            RemoteUtil.RegisterTcpChannel(null, 60000, null);
        }

        public static void Initialize(string serverHost) {
            Initialize();

            ServerHost = serverHost;
        }

        public static IUpdateOperation GetRemoteUpdateOperation(string serverHost) {
            if (string.IsNullOrEmpty(serverHost)) {
                serverHost = "127.0.0.1";
            }

            return RemoteUtil.ActivateRemoteObject<IUpdateOperation>(serverHost, ServerPort, "SageBRIRITORUpdateOperation");
        }

        public static string PostRequest(string url, NameValueCollection parameters) {
            try {
                return Instance.PostRequest(url, parameters);
            } catch (SocketException) {
                return new Implementation().PostRequest(url, parameters);
            }
        }

        public static UpdateServerResponse PostRequest(string url, string postData) {
            try {
                return Instance.PostRequest(url, postData);
            } catch (SocketException) {
                return new Implementation().PostRequest(url, postData);
            }
        }

        public static bool CheckInternetConnection() {
            try {
                return Instance.CheckInternetConnection();
            } catch (SocketException) {
                return new Implementation().CheckInternetConnection();
            }
        }

        public class Implementation : MarshalByRefObject, IUpdateOperation
        {
            static Implementation() {
                // Install a certificate validation callback.
                ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
            }

            private static WebResponse PostWebRequest(string requestUriString) {
                WebRequest request = WebRequest.Create(requestUriString);
                return request.GetResponse();
            }

            private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
                // Accept only certificates that passed standard validation.
                return sslPolicyErrors == SslPolicyErrors.None;
            }

            public string PostRequest(string url, NameValueCollection parameters) {
                try {
                    Log.Verbose("[UpdateOperation][{0}] Receive POST request from {1} to '{2}'. Parameters: {3}",
                        RemoteUtil.GetCallContextId(),
                        DispGetCallerIpText(),
                        url,
                        DispGetCommaSeparatedParameterText(parameters));

                    using (WebClient client = new WebClient()) {
                        string result = Encoding.UTF8.GetString(client.UploadValues(url, parameters));

                        Log.Verbose("[UpdateOperation][{0}] Return POST result to {1}. Result: {2}",
                            RemoteUtil.GetCallContextId(),
                            DispGetCallerIpText(),
                            result);

                        return result;
                    }
                } catch (Exception ex) {
                    Log.Verbose("[UpdateOperation][{0}] Failed serving POST request from {1}: {2}",
                            RemoteUtil.GetCallContextId(),
                            DispGetCallerIpText(),
                            ex);

                    throw;
                }
            }

            public UpdateServerResponse PostRequest(string url, string postData) {
                try {
                    Log.Verbose("[UpdateOperation][{0}] Receive POST request from {1} to '{2}'. Post Data: {3}",
                        RemoteUtil.GetCallContextId(),
                        DispGetCallerIpText(),
                        url,
                        postData);

                    WebRequest webRequest = WebRequest.Create(url);
                    webRequest.Method = "POST";

                    byte[] postBytes = Encoding.UTF8.GetBytes(postData);
                    webRequest.ContentType = "application/x-www-form-urlencoded";
                    webRequest.ContentLength = postBytes.Length;

                    using (Stream requestStream = webRequest.GetRequestStream()) {
                        requestStream.Write(postBytes, 0, postBytes.Length);
                    }

                    Log.Verbose("[UpdateOperation][{0}] Return POST response stream to {1}.",
                        RemoteUtil.GetCallContextId(),
                        DispGetCallerIpText());

                    return new UpdateServerResponse(webRequest.GetResponse());
                } catch (Exception ex) {
                    Log.Verbose("[UpdateOperation][{0}] Failed serving POST request from {1}: {2}",
                            RemoteUtil.GetCallContextId(),
                            DispGetCallerIpText(),
                            ex);

                    throw;
                }
            }

            public bool CheckInternetConnection() {
                try {
                    string url = ConfigurationManager.AppSettings["UrlInternetTest"];
                    if (string.IsNullOrEmpty(url)) {
                        url = "https://update.example";
                    }

                    Log.Verbose("[UpdateOperation][{0}] Receive internet connectivity check request from {1}.",
                        RemoteUtil.GetCallContextId(),
                        DispGetCallerIpText());

                    using (PostWebRequest(url)) {
                        Log.Verbose("[UpdateOperation][{0}] Internet connectivity check: OK",
                            RemoteUtil.GetCallContextId());

                        return true;
                    }
                } catch (Exception ex) {
                    Log.Verbose("[UpdateOperation][{0}] Internet connectivity check: Fail. Error: {1}",
                        RemoteUtil.GetCallContextId(),
                        ex);

                    return false;
                }
            }

            private static string DispGetCallerIpText() {
                var ipAddress = RemoteUtil.GetRemoteCallerIpAddress();

                return ipAddress != null
                    ? string.Format("'{0}'", ipAddress.ToString())
                    : "local caller";
            }

            private static string DispGetCommaSeparatedParameterText(NameValueCollection parameters) {
                if (parameters.Count > 0) {
                    StringBuilder buff = new StringBuilder();

                    foreach (var key in parameters.AllKeys) {
                        if (buff.Length > 0) {
                            buff.Append(", ");
                        }

                        buff.Append(key);
                        buff.Append('=');
                        buff.Append(parameters[key]);
                    }

                    return buff.ToString();
                } else {
                    return "[NONE]";
                }
            }

        }
    }
}
