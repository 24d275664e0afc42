/*
 * Exposes a message's incoming attachments by index, counted by IncomingAttachmentCount, and
 * uploads outgoing ones from a stream together with their info.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIA.Client
{
    public interface IMessageAttachment
    {
        int IncomingAttachmentCount { get; }

        WELTERIA.Core.AttachmentInfo GetIncomingAttachmentInfo(int index);

        /// <summary>
        /// The info comes back through the out parameter, which is assigned before the task is
        /// returned.
        /// </summary>
        Task<Stream> ReadAttachmentAsync(int index, out WELTERIA.Core.AttachmentInfo attachmentInfo, CancellationToken cancellationToken = default);

        Task SendAttachmentAsync(Stream uploadStream, WELTERIA.Core.AttachmentInfo attachmentInfo, CancellationToken cancellationToken = default);
    }
}
