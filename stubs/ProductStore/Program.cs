// Stand-in for the licence store's web service, for 027's purchase pages (not the real store).
// The pages post to https://license.store.example/storeapi/… and https://license.example/storeapi/…;
// a program points them here through its proxy setting (app.config <defaultProxy>, or
// WebRequest.DefaultWebProxy): this process is that HTTP proxy on 127.0.0.1 and answers the
// tunnelled HTTPS itself with a self-signed certificate for both names, made on the first start
// and kept next to this program (ProductStore.pfx); the pages check it, so a program trusts its
// public part once: cert-sync --user ProductStore.crt.
// It computes the order summary from the posted fields, registers customers whose e-mail was
// confirmed (the confirmation "e-mail" is a line on standard output), and answers every payment
// as unpaid (declined).
// Usage: dotnet ProductStore.dll [port]   (0 or none: a free port; the port is printed first)
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

var pfxPath = Path.Combine(AppContext.BaseDirectory, "ProductStore.pfx");
if (!File.Exists(pfxPath))
{
    using var rsa = RSA.Create(2048);
    // A subject of its own (OU), so that Mono's store doesn't take it for an earlier one.
    var request = new CertificateRequest("CN=license.store.example, OU=" + Guid.NewGuid().ToString("N"), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    var names = new SubjectAlternativeNameBuilder();
    names.AddDnsName("license.store.example");
    names.AddDnsName("license.example");
    request.CertificateExtensions.Add(names.Build());
    using var created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
    File.WriteAllBytes(pfxPath, created.Export(X509ContentType.Pfx));
    File.WriteAllText(Path.ChangeExtension(pfxPath, ".crt"), created.ExportCertificatePem());
}
var certificate = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, null);
var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 0);
listener.Start();
Console.WriteLine("PORT " + ((IPEndPoint)listener.LocalEndpoint).Port);
Console.Out.Flush();

var store = new Store();

while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(async () =>
    {
        try { using (client) await Serve(client.GetStream()); }
        catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
    });
}

async Task Serve(Stream stream)
{
    var (head, body) = await ReadRequest(stream);
    if (head[0].StartsWith("CONNECT "))
    {
        await Write(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
        var ssl = new SslStream(stream);
        await ssl.AuthenticateAsServerAsync(certificate);
        stream = ssl;
        (head, body) = await ReadRequest(stream);
    }
    var path = new Uri(new Uri("http://local/"), head[0].Split(' ')[1]).AbsolutePath;
    var fields = ParseForm(body);
    var json = store.Answer(path.Substring(path.LastIndexOf('/') + 1), fields);
    var status = json == null ? "404 Not Found" : "200 OK";
    var bytes = Encoding.UTF8.GetBytes(json ?? "");
    await Write(stream, $"HTTP/1.1 {status}\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n");
    await stream.WriteAsync(bytes);
    await stream.FlushAsync();
}

static async Task<(string[] head, string body)> ReadRequest(Stream stream)
{
    var buffer = new List<byte>();
    var one = new byte[1];
    while (!(buffer.Count >= 4 && buffer[^4] == '\r' && buffer[^3] == '\n' && buffer[^2] == '\r' && buffer[^1] == '\n'))
    {
        if (await stream.ReadAsync(one) == 0) throw new IOException("connection closed");
        buffer.Add(one[0]);
    }
    var head = Encoding.ASCII.GetString(buffer.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
    var length = head.Where(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
        .Select(h => int.Parse(h.Substring(15).Trim())).FirstOrDefault();
    if (head.Any(h => h.StartsWith("Expect: 100-continue", StringComparison.OrdinalIgnoreCase)))
        await Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
    var body = new byte[length];
    for (int read = 0; read < length;)
    {
        int n = await stream.ReadAsync(body.AsMemory(read));
        if (n == 0) throw new IOException("connection closed");
        read += n;
    }
    return (head, Encoding.UTF8.GetString(body));
}

static Task Write(Stream stream, string text) => stream.WriteAsync(Encoding.ASCII.GetBytes(text)).AsTask();

static Dictionary<string, string> ParseForm(string body) =>
    body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
        .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");

class Store
{
    readonly ConcurrentDictionary<string, string> _codes = new();
    readonly ConcurrentDictionary<string, bool> _confirmed = new();
    int _customers;

    static string Error(string message) => new JsonObject { ["result"] = -1, ["message"] = message }.ToJsonString();

    public string Answer(string script, Dictionary<string, string> f)
    {
        switch (script)
        {
            case "payment_calculate_summary.php": return Summary(f);
            case "payment_without_payment.php":
            case "payment_with_payment.php":
                return Error("Payment declined: the order has not been paid.");
            case "request_email_verification.php":
                if (!f.TryGetValue("email", out var email) || email == "") return Error("Missing 'email' field.");
                var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
                _codes[email] = code;
                Console.WriteLine($"MAIL {email} confirmation code {code}");
                return new JsonObject { ["result"] = 0 }.ToJsonString();
            case "verify_email.php":
                if (f.TryGetValue("email", out email) && _codes.TryGetValue(email, out code) && f.GetValueOrDefault("code") == code)
                {
                    _confirmed[email] = true;
                    return new JsonObject { ["result"] = 0 }.ToJsonString();
                }
                return Error("Invalid confirmation code.");
            case "online_register_customer.php":
                if (!f.TryGetValue("email", out email) || !_confirmed.ContainsKey(email)) return Error("The e-mail address has not been confirmed.");
                foreach (var key in new[] { "company_name", "company_no", "address", "city", "postcode", "state", "country", "salutation", "last_name", "first_name" })
                    if (string.IsNullOrEmpty(f.GetValueOrDefault(key))) return Error($"Missing '{key}' field.");
                var id = "C" + Interlocked.Increment(ref _customers).ToString("D5");
                Console.WriteLine($"CUSTOMER {id} {email} {f["company_name"]}");
                return new JsonObject
                {
                    ["result"] = 0,
                    ["customer_info"] = new JsonObject { ["company_id"] = id, ["email"] = email, ["name"] = f["company_name"] }
                }.ToJsonString();
        }
        return null;
    }

    // The order is one product line: product_code, quantity and unit_price as posted.
    static string Summary(Dictionary<string, string> f)
    {
        if (!f.TryGetValue("product_code", out var product) || !int.TryParse(f.GetValueOrDefault("quantity"), out var quantity)
            || !decimal.TryParse(f.GetValueOrDefault("unit_price"), NumberStyles.Number, CultureInfo.InvariantCulture, out var price))
            return Error("The order needs product_code, quantity and unit_price.");
        var total = quantity * price;
        string money(decimal d) => "MYR " + d.ToString("0.00", CultureInfo.InvariantCulture);
        return new JsonObject
        {
            ["result"] = 0,
            ["page_title"] = "Selection Summary",
            ["payment_amount"] = total > 0 ? money(total) : "",
            ["grouped_table_info"] = new JsonObject
            {
                ["table_groups"] = new JsonArray(new JsonObject
                {
                    ["title"] = "Order",
                    ["items"] = new JsonArray(
                        new JsonObject { ["values"] = new JsonArray("Product", "Quantity", "Unit Price", "Amount") },
                        new JsonObject { ["values"] = new JsonArray(product, quantity.ToString(), money(price), money(total)) })
                }),
                ["footer_lines"] = new JsonArray(new JsonObject
                {
                    ["label"] = "Total", ["value"] = money(total),
                    ["label_width"] = -70, ["value_width"] = -30, ["height"] = 20, ["border"] = true
                })
            }
        }.ToJsonString();
    }
}
