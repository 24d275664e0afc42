/*
 * Handler contract: Init receives a registrar, and ProcessMessageAsync handles each message
 * context.
 */
using System.Threading.Tasks;

namespace WELTERIA.Client
{
    public interface IMessageHandler
    {
        void Init(IMessageHandlerRegistrar registrar);

        Task ProcessMessageAsync(IMessageContext context);
    }
}
