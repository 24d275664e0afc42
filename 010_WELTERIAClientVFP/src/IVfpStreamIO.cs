namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// Uploads and downloads for VFP code: Init… opens a new streaming session, Bind… uses a
    /// given streaming id.
    /// </summary>
    public interface IVfpStreamIO
    {
        IVfpStreamUpload InitUploadAsFile(string filepath);

        IVfpStreamUpload InitUploadAsString(string content);

        IVfpStreamUpload InitUploadAsByteArray(byte[] bytes);

        IVfpStreamUpload InitUploadAsBase64String(string base64);

        IVfpStreamUpload BindUploadAsFile(string streamingId, string filepath);

        IVfpStreamUpload BindUploadAsString(string streamingId, string content);

        IVfpStreamUpload BindUploadAsByteArray(string streamingId, byte[] bytes);

        IVfpStreamUpload BindUploadAsBase64String(string streamingId, string base64);

        IVfpStreamDownload InitDownloadAsFile(string filepath);

        IVfpStreamDownload InitDownloadAsString();

        IVfpStreamDownload InitDownloadAsByteArray();

        IVfpStreamDownload InitDownloadAsBase64String();

        IVfpStreamDownload BindDownloadAsFile(string streamingId, string filepath);

        IVfpStreamDownload BindDownloadAsString(string streamingId);

        IVfpStreamDownload BindDownloadAsByteArray(string streamingId);

        IVfpStreamDownload BindDownloadAsBase64String(string streamingId);
    }
}
