/*
 * Gives each message handler an identifier: an AppMessageHandler reports its AppId, and every
 * other handler falls back to its runtime type's full name.
 */
namespace WELTERIA.Client
{
    using WELTERIA.Client.MessageHandlers;
    using WELTERIA.Core.Message;
    using WELTERIA.Core.Text.Json;

    public static class MessageHandlerExtension
    {
        public static string GetMessageHandlerId(this IMessageHandler messageHandler)
        {
            if (messageHandler is AppMessageHandler appMessageHandler)
            {
                return appMessageHandler.AppId;
            }

            return messageHandler.GetType().FullName;
        }
    }
}
