// Stand-in for the maker's feedback and product-statistics web endpoints, which can't be had:
// a plain HTTP server on 127.0.0.1 that takes the form POSTs of 008 ConnectedFeedbackForm
// (.../product_feedback_submit.php) and 018 AppStatisticManager (.../product_statistic_submit.php),
// checks their fields, keeps what arrives (printing each answer), and answers the JSON {"result", "message"} they read.
// A missing field is answered with result -1 (the client retries), an entry_list that is no JSON
// array with -100 (the client drops the batch), each with the reason.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace ConnectorServer
{
    public class ConnectorServer : IDisposable
    {
        private static readonly string[] FeedbackFields = { "app_id", "product_version", "product_code", "sno", "email", "description", "feedback_type" };
        private static readonly string[] StatisticFields = { "api_version", "submission_id", "app_id", "product_version", "product_code", "sno", "entry_list" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly Thread _thread;

        /// <summary>Every post, with the address it was posted to as "path" and the answer's "result".</summary>
        public List<NameValueCollection> Received { get; } = new List<NameValueCollection>();

        public ConnectorServer(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch { return; }
                using (HttpListenerResponse response = context.Response)
                {
                    string reply = Answer(context.Request);
                    if (reply == null)
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    byte[] body = Encoding.UTF8.GetBytes(reply);
                    response.ContentType = "application/json";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        private string Answer(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            string[] required = path.EndsWith("/product_feedback_submit.php") ? FeedbackFields
                : path.EndsWith("/product_statistic_submit.php") ? StatisticFields : null;
            if (required == null || request.HttpMethod != "POST")
                return null;

            NameValueCollection form;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            int result = 1;
            string message = required == FeedbackFields ? "Feedback received." : null;
            foreach (string field in required)
                if (string.IsNullOrEmpty(form[field]))
                {
                    result = -1;
                    message = "Missing field '" + field + "'.";
                    break;
                }
            if (message == null)
            {
                object[] entries;
                try { entries = new JavaScriptSerializer().DeserializeObject(form["entry_list"]) as object[]; }
                catch (ArgumentException) { entries = null; }
                result = entries == null ? -100 : 1;
                message = entries == null ? "entry_list is not a JSON array." : entries.Length + " entries received.";
            }
            form["path"] = path;
            form["result"] = result.ToString();
            lock (Received)
                Received.Add(form);
            Console.WriteLine("{0} {1}: {2} {3}", DateTime.Now, path, result, message);
            return new JavaScriptSerializer().Serialize(new Dictionary<string, object> { { "result", result }, { "message", message } });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>ConnectorServer.exe [port]: serves on 127.0.0.1 (port 8089 unless given) until stopped with kill.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8089;
            using (new ConnectorServer(port))
            {
                Console.WriteLine("Listening on http://127.0.0.1:{0}/ (stop it with kill)", port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
