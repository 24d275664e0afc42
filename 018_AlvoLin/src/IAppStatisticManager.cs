using System;
using System.Runtime.InteropServices;

namespace AlvoLin
{
    /// <summary>
    /// What COM clients reach of AppStatisticManager (through AppStatsMgrFactory.Create).
    /// </summary>
    [ComVisible(true)]
    [Guid("3F0C55E2-9B7A-4C1E-A7B4-2C8D9E51F3A6")]
    public interface IAppStatisticManager
    {
        string Sno { get; set; }
        string ProductCode { get; set; }
        string ProductVersion { get; set; }
        string ApplicationId { get; set; }
        void RecordDuration(int actionId, string screenId, string menuId, string sessionId, int startStop, string message);
        void RecordAction(int actionId, string screenId, string menuId, string sessionId, string message);
        void ForceSubmit();
        bool WaitWriteComplete(int millisecondsTimeout);
        void Dispose();
    }

    [ComVisible(true)]
    [Guid("B8E2A4D1-5C36-4F0B-9E7A-61D4C2F8A093")]
    public interface IAppStatsMgrFactory
    {
        IAppStatisticManager Create(string workingFolder);
    }
}
