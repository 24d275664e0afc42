/*
 * Builds a module by registering actions against a message service and an action builder.
 */
namespace WELTERIA.Client
{
    public interface IMessageServiceModuleBuilder
    {
        void BuildModule(IMessageService messageService, IMessageServiceActionBuilder actionBuilder);
    }
}
