/*
 * Chainable setter for app info: it sets the name, adds app types and sets state from VFP data.
 */
namespace WELTERIA.Client.VFP
{
    public interface IVfpAppInfoSetter
    {
        IVfpLogger Log { get; }

        IVfpAppInfoSetter SetAppName(string appName);

        IVfpAppInfoSetter AddAppType(string appType);

        IVfpAppInfoSetter SetState(object vfpData);
    }
}
