using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Jayrock.Json;
using BRIRITOR.Common.OnlineUpdate.UpdateCore;

namespace ClassicOnlineUpdater
{
    /// <summary>
    /// Gets the catalog for the given product version from the update service on Host, downloads
    /// its packages and applies them. Each step answers on stdout (Util.SendMessage); the exit code
    /// is the ProcessErrorCode of the run.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Logger.AddLogger("File", new FileLogger(Path.ChangeExtension(Assembly.GetEntryAssembly().Location, ".log")));
            try
            {
                UpdaterContext context = new UpdaterContext(args);
                Application.EnableVisualStyles();

                context.UpdateCatalog = OnlineUpdater.GetCatalog(context.Host, context.Sno, context.ProductCode, context.VersionMajor, context.VersionMinor, context.VersionBuild, context.VersionRevision, context.HotfixNumber, false);
                JsonObject checkResult = new JsonObject();
                checkResult["UpdateCount"] = context.UpdateCatalog.EntryCount;
                Util.SendMessage(Util.ReturnMessageType.CheckResult, checkResult);
                if (context.UpdateCatalog.EntryCount == 0)
                {
                    return (int)ProcessErrorCode.None;
                }

                using (UpdateDownloader downloader = new UpdateDownloader(context.Host, context.Sno, context.UpdateCatalog, context.UpdatePackagePath, context.DeprecatedFolderPath))
                {
                    DialogResult downloadResult = downloader.ShowDialog();
                    JsonObject jsonDownloadResult = new JsonObject();
                    jsonDownloadResult["Result"] = downloadResult.ToString();
                    Util.SendMessage(Util.ReturnMessageType.DownloadResult, jsonDownloadResult);
                    if (downloadResult != DialogResult.OK)
                    {
                        return (int)ProcessErrorCode.None;
                    }
                }

                using (UpdateExecutor executor = new UpdateExecutor(context))
                {
                    DialogResult updateResult = executor.ShowDialog();
                    JsonObject jsonUpdateResult = new JsonObject();
                    jsonUpdateResult["Result"] = updateResult.ToString();
                    jsonUpdateResult["ErrorCode"] = (int)executor.ErrorCode;
                    Util.SendMessage(Util.ReturnMessageType.UpdateResult, jsonUpdateResult);
                    return (int)executor.ErrorCode;
                }
            }
            catch (ProcessErrorException ex)
            {
                Logger.LogError(ex.ToString());
                Util.SendErrorMessage((int)ex.ErrorCode, ex.Message);
                return (int)ex.ErrorCode;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
                Util.SendExceptionMessage(ex);
                return (int)ProcessErrorCode.Exception;
            }
        }
    }
}
