/*
 * Carries one invocation's state: its id, the request, a settable response, attachment and stream
 * access, and a timeout-extension request.
 */
namespace WELTERIA.Client
{
    public interface IMessageContext
    {
        string InvocationId { get; }

        WELTERIA.Core.MessageRequest Request { get; }

        WELTERIA.Core.MessageResponse Response { get; set; }

        IMessageAttachment Attachment { get; }

        IStreamIO StreamIO { get; }

        void RequestTimeoutExtensionAsync();
    }
}
