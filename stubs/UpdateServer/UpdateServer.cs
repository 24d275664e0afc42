// Stand-in for the maker's update server, which can't be had: a plain HTTP server on 127.0.0.1
// that serves the update packages found in a folder. Packages are named
// <PRODUCTCODE>_<major>.<minor>.<sr>.<build>.zip; the update id is the file name without ".zip".
//   POST .../get_update_catalog.php  (product_code, ver_major, ver_minor, ver_sr, ver_build, SNO)
//        -> {"result":0,"catalog":[...]} with the product's packages newer than the posted version
//   POST .../get_update.php          (update_id, SNO) -> the package's bytes
//   any .../test_latency.php         -> {"result":0}
// Usage: mono UpdateServer.exe <packages folder> [port, default 8904]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace UpdateServer
{
    public class UpdateServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _packagesFolder;

        public UpdateServer(string packagesFolder, int port)
        {
            _packagesFolder = Path.GetFullPath(packagesFolder);
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : 8904;
            using (new UpdateServer(args[0], port))
            {
                Console.WriteLine("Update server stand-in on http://127.0.0.1:{0}/ serving {1}", port, Path.GetFullPath(args[0]));
                Thread.Sleep(Timeout.Infinite);
            }
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            try
            {
                NameValueCollection form;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                string script = Path.GetFileName(context.Request.Url.AbsolutePath);
                if (script == "get_update_catalog.php")
                    Reply(context, JsonConvert.SerializeObject(new { result = 0, catalog = GetCatalog(form) }));
                else if (script == "get_update.php")
                    ReplyPackage(context, form["update_id"]);
                else if (script == "test_latency.php")
                    Reply(context, "{\"result\":0}");
                else
                    Reply(context, 404, "Not found");
            }
            catch (Exception ex)
            {
                try { Reply(context, 500, ex.Message); } catch { }
            }
        }

        List<Dictionary<string, object>> GetCatalog(NameValueCollection form)
        {
            var posted = new Version(int.Parse(form["ver_major"]), int.Parse(form["ver_minor"]), int.Parse(form["ver_sr"]), int.Parse(form["ver_build"]));
            var catalog = new List<Dictionary<string, object>>();
            foreach (string filepath in Directory.GetFiles(_packagesFolder, "*.zip"))
            {
                string updateId = Path.GetFileNameWithoutExtension(filepath);
                int separator = updateId.LastIndexOf('_');
                Version version;
                if (separator < 0 || !Version.TryParse(updateId.Substring(separator + 1), out version) || version.Revision < 0)
                    continue;
                string productCode = updateId.Substring(0, separator);
                if (!productCode.Equals(form["product_code"], StringComparison.OrdinalIgnoreCase) || version <= posted)
                    continue;
                var file = new FileInfo(filepath);
                catalog.Add(new Dictionary<string, object> {
                    { "product_code", productCode }, { "product_name", productCode }, { "update_id", updateId },
                    { "ver_major", version.Major }, { "ver_minor", version.Minor }, { "ver_sr", version.Build }, { "ver_build", version.Revision },
                    { "hotfix_number", 0 }, { "title", "Update " + version }, { "description", updateId },
                    { "checksum", GetChecksum(filepath) }, { "category_name", "Update" }, { "patch_size", file.Length },
                    { "release_note_filepath", null }, { "release_date", file.LastWriteTime.ToString("yyyy-MM-dd") } });
            }
            return catalog;
        }

        void ReplyPackage(HttpListenerContext context, string updateId)
        {
            string filepath = Path.Combine(_packagesFolder, Path.GetFileName(updateId ?? "") + ".zip");
            if (!File.Exists(filepath))
            {
                Reply(context, 404, "No such package");
                return;
            }
            context.Response.ContentType = "application/zip";
            using (var stream = File.OpenRead(filepath))
            {
                context.Response.ContentLength64 = stream.Length;
                stream.CopyTo(context.Response.OutputStream);
            }
            context.Response.Close();
        }

        static void Reply(HttpListenerContext context, string json)
        {
            context.Response.ContentType = "application/json";
            Reply(context, 200, json);
        }

        static void Reply(HttpListenerContext context, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static string GetChecksum(string filepath)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filepath))
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
