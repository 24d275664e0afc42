/*
 * Chainable setter for one app context: it adds context types and sets VFP data.
 */
namespace WELTERIA.Client.VFP
{
    public interface IVfpAppContextSetter
    {
        IVfpLogger Log { get; }

        IVfpAppContextSetter AddContextType(string contextType);

        IVfpAppContextSetter SetData(object vfpData);
    }
}
