/*
 * Pairs a streaming id with the task that tracks its upload.
 */
using System.Threading.Tasks;

namespace WELTERIA.Client
{
    public interface IStreamUpload
    {
        string StreamingId { get; }

        Task UploadTask { get; }
    }
}
