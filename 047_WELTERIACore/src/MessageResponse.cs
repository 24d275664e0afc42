using WELTERIA.Core.Text.Json;

namespace WELTERIA.Core
{
    /// <summary>
    /// The answer to a request; it is a failure when it carries a fail reason header.
    /// </summary>
    public class MessageResponse
    {
        public MessageHeaders Headers { get; set; } = new MessageHeaders();

        public IJsonValue Content { get; set; }

        public bool IsFailure() => Headers?.GetFailReason() != null;
    }
}
