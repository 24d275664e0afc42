using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using BRIRITOR.Common.OnlineUpdate.UpdateCore;
using Jayrock.Json;
using Microsoft.Win32;
using Xunit;

// The update server stand-in and the update service (029, under mono-service) on free loopback
// ports, shared by the tests of the service and of the updater (001).
public class UpdateServiceFixture : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "updatesvc-" + Guid.NewGuid().ToString("N"));
    public string Packages { get { return Path.Combine(Dir, "packages"); } }
    public string Store { get { return Path.Combine(Dir, "store"); } }
    private readonly UpdateServer.UpdateServer _server;
    private readonly Process _service;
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
        for (int i = 0; i < 150; i++)
        {
            try { using (new TcpClient("127.0.0.1", servicePort)) return; }
            catch (SocketException) { Thread.Sleep(200); }
        }
        throw new TimeoutException("The update service did not start.");
    }

    public void Dispose()
    {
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

[CollectionDefinition("UpdateService")]
public class UpdateServiceCollection : ICollectionFixture<UpdateServiceFixture> { }

[Collection("UpdateService")]
public class UpdateServiceTests
{
    private readonly UpdateServiceFixture _f;

    public UpdateServiceTests(UpdateServiceFixture fixture) { _f = fixture; }

    private static string Request(JsonObject entry)
    {
        return new JsonObject { { "UpdateCatalog.Entry", entry }, { "Sno", "SN1" } }.ToString();
    }

    private static byte[] ReadAll(Stream stream, int count)
    {
        MemoryStream buffer = new MemoryStream();
        byte[] chunk = new byte[0x8000];
        int read;
        while (buffer.Length < count && (read = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, count - buffer.Length))) > 0)
            buffer.Write(chunk, 0, read);
        return buffer.ToArray();
    }

    [Fact]
    public void CatalogComesFromTheServerThroughTheService()
    {
        string checksum = _f.AddPackage("CAT_2.1.0.5", new byte[] { 1, 2, 3 });
        _f.AddPackage("CAT_2.0.0.0", new byte[] { 4 });

        UpdateCatalog catalog = UpdateService.GetCatalog("SN1", "CAT", "2", "0", "0", "0", null);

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
        UpdateCatalog.Entry entry = UpdateService.GetCatalog("SN1", "RES", "1", "0", "0", "0", null)["RES_1.0.0.1"];

        byte[] head;
        using (UpdateResource resource = UpdateService.GetResource(Request(entry.ToJson())))
        using (Stream stream = resource.OpenStream())
            head = ReadAll(stream, 100000);
        // The server's copy changes: a second download would no longer match the checksum.
        File.WriteAllBytes(Path.Combine(_f.Packages, "RES_1.0.0.1.zip"), new byte[10]);

        byte[] tail;
        using (UpdateResource resource = UpdateService.GetResource(Request(entry.ToJson())))
        using (Stream stream = resource.OpenStream())
        {
            stream.ReadTimeout = 30000;
            stream.Position = head.Length;
            tail = ReadAll(stream, int.MaxValue);
        }

        Assert.Equal(content, head.Concat(tail).ToArray());
        Assert.Equal(content, File.ReadAllBytes(Path.Combine(_f.Store, "RES_1.0.0.1.zip")));
    }

    [Fact]
    public void PackageNotMatchingItsChecksumIsRefused()
    {
        _f.AddPackage("BAD_1.0.0.1", new byte[] { 9, 9, 9 });
        JsonObject entry = UpdateService.GetCatalog("SN1", "BAD", "1", "0", "0", "0", null)["BAD_1.0.0.1"].ToJson();
        entry["checksum"] = new string('0', 32);

        using (UpdateResource resource = UpdateService.GetResource(Request(entry)))
            Assert.ThrowsAny<Exception>(() => resource.OpenStream());
        Assert.False(File.Exists(Path.Combine(_f.Store, "BAD_1.0.0.1.zip")));
    }
}
