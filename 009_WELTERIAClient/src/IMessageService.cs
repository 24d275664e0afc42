/*
 * Sends a message request to get its response, and pings, returning a nullable TimeSpan.
 */
using WELTERIA.Core;
using System;
using System.Threading.Tasks;

namespace WELTERIA.Client
{
    public interface IMessageService
    {
        Task<MessageResponse> ClientSendMessageAsync(MessageRequest request);

        Task<TimeSpan?> PingAsync();
    }
}
