/*
 * Accepts registration of a client application's info, which handlers receive in Init.
 */
using WELTERIA.Core;

namespace WELTERIA.Client
{
    public interface IMessageHandlerRegistrar
    {
        void RegisterApplication(ClientAppInfo appInfo);
    }
}
