/*
 * Adds app contexts by id, name and type, and exposes a logger and a requestor context.
 */
namespace WELTERIA.Client.VFP
{
    public interface IVfpAppContextListSetter
    {
        IVfpLogger Log { get; }

        object RequestorContext { get; }

        IVfpAppContextSetter AddAppContext(string contextId, string contextName, string contextType);
    }
}
