using WELTERIA.Core.Text.Json;

namespace WELTERIA.Core
{
    /// <summary>
    /// A message to a node; a new request is an RPC call until its headers say otherwise.
    /// </summary>
    public class MessageRequest
    {
        public string SourceNodeId { get; set; }

        public string TargetNodeId { get; set; }

        public MessageHeaders Headers { get; set; } = new MessageHeaders { [MessageHeaders.MessageTypeKey] = new JsonString("RPC") };

        public IJsonValue Content { get; set; }
    }
}
