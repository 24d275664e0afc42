/*
 * Invokes a URL and reports success as a boolean.
 */
namespace WELTERIA.Client
{
    public interface IUrlLinkInvoker
    {
        bool InvokeUrl(string url);
    }
}
