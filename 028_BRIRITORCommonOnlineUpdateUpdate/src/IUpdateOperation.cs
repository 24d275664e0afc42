using System.Collections.Specialized;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    public interface IUpdateOperation {
        string PostRequest(string url, NameValueCollection parameters);

        UpdateServerResponse PostRequest(string url, string postData);

        bool CheckInternetConnection();
    }
}
