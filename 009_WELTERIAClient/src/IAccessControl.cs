/*
 * Declares one asynchronous call that yields an access token string.
 */
using System.Threading.Tasks;

namespace WELTERIA.Client
{
    public interface IAccessControl
    {
        Task<string> GetAccessTokenAsync();
    }
}
