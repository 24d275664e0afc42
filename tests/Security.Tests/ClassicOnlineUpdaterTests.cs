using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Xunit;

// The updater (001) run through its entry point against the update service and its stand-in server.
[Collection("UpdateService")]
public class ClassicOnlineUpdaterTests : IDisposable
{
    private readonly UpdateServiceFixture _f;
    private readonly string _target = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
    private static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClassicOnlineUpdater.exe");

    public ClassicOnlineUpdaterTests(UpdateServiceFixture fixture)
    {
        _f = fixture;
        Directory.CreateDirectory(_target);
        File.WriteAllText(Path.Combine(_target, "readme.txt"), "old");
    }

    public void Dispose()
    {
        Directory.Delete(_target, true);
        File.Delete(Path.ChangeExtension(Exe, ".log"));
    }

    private void AddPackage(string updateId, Dictionary<string, string> files)
    {
        MemoryStream zipBytes = new MemoryStream();
        using (ZipFile zip = new ZipFile())
        {
            foreach (KeyValuePair<string, string> file in files)
                zip.AddEntry(file.Key, Encoding.UTF8.GetBytes(file.Value));
            zip.Save(zipBytes);
        }
        _f.AddPackage(updateId, zipBytes.ToArray());
    }

    private int RunUpdater(string productCode, out string output, out string[] captions)
    {
        return _f.Client.RunUpdater(Exe, new[] {
            "Sno=SN1", "ProductCode=" + productCode, "VersionMajor=1", "VersionMinor=0", "VersionBuild=0", "VersionRevision=0",
            "UpdateRootPath=" + _target }, out output, out captions);
    }

    [Fact]
    public void UpdateBringsAPackageThroughTheServiceToTheTargetFolder()
    {
        AddPackage("APP_1.0.0.1", new Dictionary<string, string> { { "readme.txt", "new" }, { "bin/tool.txt", "tool" } });

        int exitCode = RunUpdater("APP", out string output, out string[] captions);

        Assert.Equal(0, exitCode);
        Assert.Equal(new[] {
            "{\"Type\":\"CheckResult\",\"Value\":{\"UpdateCount\":1}}",
            "{\"Type\":\"DownloadResult\",\"Value\":{\"Result\":\"OK\"}}",
            "{\"Type\":\"UpdateResult\",\"Value\":{\"Result\":\"OK\",\"ErrorCode\":0}}" },
            output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        Assert.Equal(new[] { "Update Completed" }, captions);
        Assert.Equal("new", File.ReadAllText(Path.Combine(_target, "readme.txt")));
        Assert.Equal("tool", File.ReadAllText(Path.Combine(_target, "bin", "tool.txt")));
        Assert.Empty(Directory.GetFiles(Path.Combine(_target, "_update_packages_")));
    }

    [Fact]
    public void UpdateIsRolledBackWhenAStepFails()
    {
        // The custom task after the files are applied can't be started: the user cancels at the prompt.
        AddPackage("ROLL_1.0.0.1", new Dictionary<string, string> {
            { "readme.txt", "new" }, { "bin/tool.txt", "tool" }, { "TEMPORARY/UpdateCustomTask3.exe", "not a program" } });

        int exitCode = RunUpdater("ROLL", out string output, out string[] captions);

        Assert.Equal(0, exitCode);
        Assert.EndsWith("{\"Type\":\"UpdateResult\",\"Value\":{\"Result\":\"Cancel\",\"ErrorCode\":0}}" + Environment.NewLine, output);
        Assert.Equal(new[] { "Update Error", "Confirm Cancel Update" }, captions);
        Assert.Equal("old", File.ReadAllText(Path.Combine(_target, "readme.txt")));
        Assert.False(File.Exists(Path.Combine(_target, "bin", "tool.txt")));
    }

    [Fact]
    public void MissingSerialNumberIsAnsweredWithAnErrorAndItsExitCode()
    {
        Process updater = Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\" ProductCode=APP") { UseShellExecute = false, RedirectStandardOutput = true });
        string output = updater.StandardOutput.ReadToEnd();
        updater.WaitForExit();

        Assert.Equal("{\"Type\":\"Error\",\"Value\":{\"Error\":-100,\"Message\":\"Missing 'SNO' argument.\"}}", output.Trim());
        Assert.Equal((int)ClassicOnlineUpdater.ProcessErrorCode.MissingArgument & 0xFF, updater.ExitCode);
    }
}
