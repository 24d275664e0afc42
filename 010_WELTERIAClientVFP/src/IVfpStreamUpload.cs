namespace WELTERIA.Client.VFP
{
    public interface IVfpStreamUpload
    {
        string StreamingId { get; }

        bool IsUploadCompleted { get; }

        bool IsCancelled { get; }

        string Error { get; }

        void Cancel();
    }
}
