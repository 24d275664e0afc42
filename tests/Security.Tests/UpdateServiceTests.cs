using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using BRIRITOR.Common.OnlineUpdate.UpdateCore;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Microsoft.Win32;
using Xunit;

// The update clients (028's UpdateService, the updater 001) run in an application domain of their
// own: 028 registers a plain TCP channel for all tcp:// addresses, which must not meet the channels
// of other tests.
public class UpdateClient : MarshalByRefObject
{
    public string GetCatalog(string productCode, string versionMajor)
    {
        return UpdateService.GetCatalog("SN1", productCode, versionMajor, "0", "0", "0", null).ToJson().ToString();
    }

    // Reads a package through GetResource from a position, then drops the stream.
    public byte[] Read(string entryJson, long position, int count)
    {
        string request = new JsonObject { { "UpdateCatalog.Entry", JsonConvert.Import(entryJson) }, { "Sno", "SN1" } }.ToString();
        using (UpdateResource resource = UpdateService.GetResource(request))
        using (Stream stream = resource.OpenStream())
        {
            stream.ReadTimeout = 30000;
            stream.Position = position;
            MemoryStream buffer = new MemoryStream();
            byte[] chunk = new byte[0x8000];
            int read;
            while (buffer.Length < count && (read = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, count - buffer.Length))) > 0)
                buffer.Write(chunk, 0, read);
            return buffer.ToArray();
        }
    }

    // Runs the updater on this thread, answering its message boxes as a user would: [Yes] to
    // confirm a cancel, [Cancel]/[OK] to anything else. Gives its stdout and the boxes' captions.
    public int RunUpdater(string exe, string[] args, out string output, out string[] captions)
    {
        System.Collections.Generic.List<string> shown = new System.Collections.Generic.List<string>();
        System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
        answer.Tick += delegate
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm" && !form.InvokeRequired).ToList())
            {
                shown.Add(box.Text);
                box.DialogResult = box.Text == "Confirm Cancel Update" ? DialogResult.Yes : DialogResult.Cancel;
            }
        };
        TextWriter stdout = Console.Out;
        StringWriter writer = new StringWriter();
        Console.SetOut(writer);
        answer.Start();
        try
        {
            // ExecuteAssembly, unlike a plain call, makes the updater the entry assembly it reads.
            return AppDomain.CurrentDomain.ExecuteAssembly(exe, args);
        }
        finally
        {
            answer.Dispose();
            Console.SetOut(stdout);
            output = writer.ToString();
            captions = shown.ToArray();
        }
    }
}

// The update server stand-in and the update service (029, under mono-service) on free loopback
// ports, shared by the tests of the service and of the updater (001).
public class UpdateServiceFixture : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "updatesvc-" + Guid.NewGuid().ToString("N"));
    public string Packages { get { return Path.Combine(Dir, "packages"); } }
    public string Store { get { return Path.Combine(Dir, "store"); } }
    public readonly UpdateClient Client;
    private readonly UpdateServer.UpdateServer _server;
    private readonly Process _service;
    private readonly AppDomain _clientDomain;
    private readonly object _oldPort;
    private const string PortKey = @"SOFTWARE\Sage Software\Common";

    public UpdateServiceFixture()
    {
        Directory.CreateDirectory(Packages);
        int serverPort = FreePort();
        _server = new UpdateServer.UpdateServer(Packages, serverPort);

        // The service and its clients read the service port from HKLM.
        int servicePort = FreePort();
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PortKey))
        {
            _oldPort = key.GetValue("updateport");
            key.SetValue("updateport", servicePort);
            key.Flush();
        }

        // The service runs from a copy whose config points it at the stand-in.
        string bin = Path.Combine(Dir, "bin");
        Directory.CreateDirectory(bin);
        foreach (string file in new[] { "UpdateService.exe", "BRIRITOR.dll", "Jayrock.Json.dll", "Newtonsoft.Json.dll" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(bin, file));
        string url = "http://127.0.0.1:" + serverPort + "/updateapi/";
        File.WriteAllText(Path.Combine(bin, "UpdateService.exe.config"), "<configuration><appSettings>" +
            "<add key=\"UrlGetUpdateCatalog\" value=\"" + url + "get_update_catalog.php\" />" +
            "<add key=\"UrlGetUpdatePackage\" value=\"" + url + "get_update.php\" />" +
            "<add key=\"UrlLatencyTest\" value=\"" + url + "test_latency.php\" />" +
            "<add key=\"UpdatePackageStore\" value=\"" + Store + "\" />" +
            "<add key=\"LogFilepath\" value=\"" + Path.Combine(Dir, "UpdateService.log") + "\" />" +
            "</appSettings></configuration>");
        _service = Process.Start(new ProcessStartInfo("mono-service",
            "--no-daemon -l:" + Path.Combine(Dir, "service.lock") + " -d:" + bin + " " + Path.Combine(bin, "UpdateService.exe"))
            { UseShellExecute = false });
        _clientDomain = AppDomain.CreateDomain("UpdateClients", null,
            new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile });
        Client = (UpdateClient)_clientDomain.CreateInstanceAndUnwrap(typeof(UpdateClient).Assembly.FullName, typeof(UpdateClient).FullName);
        for (int i = 0; i < 150; i++)
        {
            try { using (new TcpClient("127.0.0.1", servicePort)) return; }
            catch (SocketException) { Thread.Sleep(200); }
        }
        throw new TimeoutException("The update service did not start.");
    }

    public void Dispose()
    {
        AppDomain.Unload(_clientDomain);
        Process.Start("kill", "-TERM " + _service.Id).WaitForExit();
        if (!_service.WaitForExit(20000))
            _service.Kill();
        _server.Dispose();
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PortKey))
        {
            if (_oldPort != null)
                key.SetValue("updateport", _oldPort);
            else
                key.DeleteValue("updateport", false);
        }
        Directory.Delete(Dir, true);
    }

    // A package of the stand-in, named <PRODUCT>_<version>; returns its MD5 as the catalog gives it.
    public string AddPackage(string updateId, byte[] content)
    {
        File.WriteAllBytes(Path.Combine(Packages, updateId + ".zip"), content);
        using (MD5 md5 = MD5.Create())
            return string.Concat(md5.ComputeHash(content).Select(b => b.ToString("x2")));
    }

    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

// Run alone, after the parallel tests: the updater's WinForms dialogs meet no other test's.
[CollectionDefinition("UpdateService", DisableParallelization = true)]
public class UpdateServiceCollection : ICollectionFixture<UpdateServiceFixture> { }

[Collection("UpdateService")]
public class UpdateServiceTests
{
    private readonly UpdateServiceFixture _f;

    public UpdateServiceTests(UpdateServiceFixture fixture) { _f = fixture; }

    [Fact]
    public void CatalogComesFromTheServerThroughTheService()
    {
        string checksum = _f.AddPackage("CAT_2.1.0.5", new byte[] { 1, 2, 3 });
        _f.AddPackage("CAT_2.0.0.0", new byte[] { 4 });

        UpdateCatalog catalog = new UpdateCatalog(_f.Client.GetCatalog("CAT", "2"));

        Assert.Equal(1, catalog.EntryCount);
        Assert.Equal(checksum, catalog["CAT_2.1.0.5"].Checksum);
        Assert.Equal(3, catalog["CAT_2.1.0.5"].DownloadSize);
    }

    [Fact]
    public void PackageIsFetchedOnceServedAndResumedAfterACut()
    {
        byte[] content = new byte[300000];
        new Random(7).NextBytes(content);
        _f.AddPackage("RES_1.0.0.1", content);
        string entry = new UpdateCatalog(_f.Client.GetCatalog("RES", "1"))["RES_1.0.0.1"].ToJson().ToString();

        byte[] head = _f.Client.Read(entry, 0, 100000);
        // The server's copy changes: a second download would no longer match the checksum.
        File.WriteAllBytes(Path.Combine(_f.Packages, "RES_1.0.0.1.zip"), new byte[10]);
        byte[] tail = _f.Client.Read(entry, head.Length, int.MaxValue);

        Assert.Equal(content, head.Concat(tail).ToArray());
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(_f.Store, "RES_1.0.0.1.zip")));
    }

    [Fact]
    public void PackageNotMatchingItsChecksumIsRefused()
    {
        _f.AddPackage("BAD_1.0.0.1", new byte[] { 9, 9, 9 });
        JsonObject entry = new UpdateCatalog(_f.Client.GetCatalog("BAD", "1"))["BAD_1.0.0.1"].ToJson();
        entry["checksum"] = new string('0', 32);

        Assert.ThrowsAny<Exception>(() => _f.Client.Read(entry.ToString(), 0, 1));
        Assert.False(File.Exists(Path.Combine(_f.Store, "BAD_1.0.0.1.zip")));
    }
}
