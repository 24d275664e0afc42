/*
 * Result codes for a downloader: no error, a download already running, or reuse refused.
 */
using System.Net.Sockets;

namespace ClassicOnlineUpdater
{
    public enum FileDownloaderError
    {
        NoError,
        DownloadInProgress,
        ReuseNotAllowed
    }
}
