namespace WELTERIA.Client.VFP
{
    public interface IVfpStreamDownload
    {
        string StreamingId { get; }

        object DownloadedContent { get; }

        bool IsDownloadCompleted { get; }

        bool IsCancelled { get; }

        string Error { get; }

        void Cancel();
    }
}
