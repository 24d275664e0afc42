/*
 * Sets up streamed uploads and downloads, either started asynchronously or bound to an existing
 * streaming id; uploads take a source stream and a flag for closing it automatically.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIA.Client
{
    public interface IStreamIO
    {
        Task<IStreamUpload> InitUploadAsync(Stream uploadStream, bool autoCloseStream, CancellationToken cancellationToken = default);

        IStreamUpload BindUploadStream(string streamingId, Stream uploadStream, bool autoCloseStream, CancellationToken cancellationToken = default);

        Task<IStreamDownload> InitDownloadAsync(CancellationToken cancellationToken = default);

        IStreamDownload BindDownloadStream(string streamingId, CancellationToken cancellationToken = default);
    }
}
