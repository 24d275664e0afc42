/*
 * Sends a typed message with an optional payload that defaults to null.
 */
using System;
using System.Threading.Tasks;

namespace WELTERIA.Client.IO.Pipes
{
    public interface IPipeChannel
    {
        Task SendMessageAsync(String messageType, Object messagePayload = null);
    }
}
