using WELTERIA.Core.Configuration;

namespace WELTERIA.Core.Message
{
    public static class AppConfigMessageExtension
    {
        /// <summary>
        /// Where the message handlers are loaded from, e.g. "Handlers.dll > Ns.Type > arg | Apps.imadef".
        /// </summary>
        public const string MessageHandlerSourceKey = "WELTERIA.MessageHandlerSource";

        public static string GetMessageHandlerSourceOrDefault(this AppConfig config, string defaultValue) =>
            config.GetExpandedValueOrDefault(MessageHandlerSourceKey, defaultValue);
    }
}
