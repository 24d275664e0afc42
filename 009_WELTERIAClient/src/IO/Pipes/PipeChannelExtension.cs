/*
 * Relays a MessageResponse over a pipe channel as an object with Status and Content, and logs
 * failures to an optional log.
 */
using WELTERIA.Core;
using System;
using System.Threading.Tasks;

namespace WELTERIA.Client.IO.Pipes
{
    public static class PipeChannelExtension
    {
        public static async Task SendMessageResponseAsync(this IPipeChannel pipeChannel, string messageType, MessageResponse messageResponse, ILog log = null)
        {
            // On failure, Status is the fail reason from the headers; on success, Status is "Ok".
            // Content passes through unchanged in both cases.
            if (messageResponse.IsFailure())
            {
                log?.Error("Failed to invoke " + messageType + ": [" + (messageResponse.Headers.GetFailReason()) + "] " + messageResponse.Headers.GetFailMessage());
                // Content is logged only when present, at debug level; every log call tolerates a
                // null log.
                if(messageResponse.Content != null) { log?.Debug(messageResponse.Content.ToString()); }
                await pipeChannel.SendMessageAsync(messageType, new
                {
                    Status = messageResponse.Headers.GetFailReason(),
                    Content = messageResponse.Content,
                });
            }
            else
            {
                await pipeChannel.SendMessageAsync(messageType, new
                {
                    Status = "Ok",
                    Content = messageResponse.Content,
                });
            }
        }
    }
}
