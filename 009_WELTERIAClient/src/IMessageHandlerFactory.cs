/*
 * Builds a message handler from a log, the app configuration and an argument array.
 */
using WELTERIA.Core;
using WELTERIA.Core.Configuration;

namespace WELTERIA.Client
{
    public interface IMessageHandlerFactory
    {
        IMessageHandler Create(ILog log, AppConfig config, string[] args);
    }
}
