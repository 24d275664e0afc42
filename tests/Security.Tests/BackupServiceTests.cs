using System;
using System.IO;
using System.Xml;
using BRIRITOR.SelriLix;
using BRIRITOR.SelriLix.BRIRITORLogger;
using Xunit;

public class BackupServiceTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "selrilix-" + Guid.NewGuid().ToString("N"));
    private readonly string _config = "BackupService-" + Guid.NewGuid().ToString("N") + ".config";
    private string ConfigFullPath { get { return Path.Combine(Path.GetDirectoryName(ServiceLogger.LogFolder), _config); } }
    private string Dest { get { return Path.Combine(_dir, "dest"); } }
    private string Jobs { get { return Path.Combine(_dir, "Jobs.xml"); } }

    public BackupServiceTests() { Directory.CreateDirectory(_dir); }

    public void Dispose()
    {
        Directory.Delete(_dir, true);
        File.Delete(ConfigFullPath);
    }

    // Jobs.xml -> ConfigFile (next to the service) -> backup xml, as the service reads them.
    private void WriteJob(string lastRun, int frequency, string source)
    {
        File.WriteAllText(Path.Combine(_dir, "Backup.xml"), "<BackupDatabases><Backup><Name>Docs</Name><Path>" + source +
            "</Path><DestinationPath>" + Dest + "</DestinationPath><Time>00:00</Time></Backup></BackupDatabases>");
        File.WriteAllText(ConfigFullPath, "<configuration><appSettings><add key=\"BackupService\" value=\"" +
            Path.Combine(_dir, "Backup.xml") + "\" /></appSettings></configuration>");
        string[] dateTime = lastRun.Split(' ');
        File.WriteAllText(Jobs, "<Jobs><Job><Name>Nightly</Name><Class>BRIRITOR.SelriLix.BackupService.BackupServiceJob</Class><ConfigFile>" +
            _config + "</ConfigFile><Date>" + dateTime[0] + "</Date><Time>" + dateTime[1] + "</Time><Frequency>" + frequency + "</Frequency></Job></Jobs>");
    }

    private string JobDate()
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(Jobs);
        return doc.SelectSingleNode("/Jobs/Job/Date").InnerText + " " + doc.SelectSingleNode("/Jobs/Job/Time").InnerText;
    }

    private string Today { get { return DateTime.Now.ToString("yyyyMMdd"); } }

    private string MakeSource()
    {
        string source = Path.Combine(_dir, "src");
        Directory.CreateDirectory(Path.Combine(source, "sub", "deeper"));
        File.WriteAllText(Path.Combine(source, "sub", "deeper", "c.txt"), "deep");
        return source;
    }

    [Fact]
    public void DueJobCopiesNestedSourceAndWritesDateBack()
    {
        WriteJob("01/01/2000 00:00", 1, MakeSource());

        SelriLixService.RunDueJobs(Jobs);

        Assert.Equal("deep", File.ReadAllText(Path.Combine(Dest, "Nightly", Today + "Docs", "sub", "deeper", "c.txt")));
        Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), JobDate().Split(' ')[0]);
    }

    [Fact]
    public void JobRunAfterTodaysTimeDoesNothing()
    {
        string lastRun = DateTime.Now.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        WriteJob(lastRun, 0, MakeSource());

        SelriLixService.RunDueJobs(Jobs);

        Assert.False(Directory.Exists(Path.Combine(Dest, "Nightly")));
        Assert.Equal(lastRun, JobDate());
    }

    [Fact]
    public void OldBackupsAndLogsArePruned()
    {
        string oldBackup = Path.Combine(Dest, "Nightly", "20000101Docs", "sub");
        Directory.CreateDirectory(oldBackup);
        File.WriteAllText(Path.Combine(oldBackup, "x.txt"), "old");
        Directory.CreateDirectory(ServiceLogger.LogFolder);
        string oldLog = Path.Combine(ServiceLogger.LogFolder, "ActivityLog_20000101.log");
        File.WriteAllText(oldLog, "old");
        File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-10));
        WriteJob("01/01/2000 00:00", 1, MakeSource());

        SelriLixService.RunDueJobs(Jobs);

        Assert.False(Directory.Exists(Path.Combine(Dest, "Nightly", "20000101Docs")));
        Assert.False(File.Exists(oldLog));
        Assert.True(Directory.Exists(Path.Combine(Dest, "Nightly", Today + "Docs")));
    }

    [Fact]
    public void PruningGoesOnPastABackupWithoutAJobFolder()
    {
        string oldBackup = Path.Combine(Dest, "Nightly", "20000101Docs");
        Directory.CreateDirectory(oldBackup);
        string lastRun = DateTime.Now.AddMinutes(-2).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        WriteJob(lastRun, 1, MakeSource());
        // Both backups are done for today; the first one has never written to its destination.
        string time = lastRun.Split(' ')[1];
        File.WriteAllText(Path.Combine(_dir, "Backup.xml"), "<BackupDatabases><Backup><Name>Other</Name><Path>" + MakeSource() + "</Path><DestinationPath>" +
            Path.Combine(_dir, "elsewhere") + "</DestinationPath><Time>" + time + "</Time></Backup><Backup><Name>Docs</Name><Path>" + MakeSource() +
            "</Path><DestinationPath>" + Dest + "</DestinationPath><Time>" + time + "</Time></Backup></BackupDatabases>");

        SelriLixService.RunDueJobs(Jobs);

        Assert.False(Directory.Exists(oldBackup));
    }

    [Fact]
    public void MissingSourceIsLoggedAsError()
    {
        string missing = Path.Combine(_dir, "missing");
        WriteJob("01/01/2000 00:00", 1, missing);

        SelriLixService.RunDueJobs(Jobs);

        string log = File.ReadAllText(Path.Combine(ServiceLogger.LogFolder, "ErrorLog_" + Today + ".log"));
        Assert.Contains("Error moving file", log);
        Assert.Contains(missing, log);
        Assert.Equal("01/01/2000 00:00", JobDate());
    }
}
