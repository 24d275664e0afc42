namespace WELTERIA.Client.VFP
{
    public interface IVfpMessageHeaders
    {
        string[] Keys { get; }

        string AppId { get; }

        string AppContextId { get; }

        object AppContext { get; }

        object UserInfo { get; }

        object GetObject(string key);

        void SetObject(string key, object vfpData);

        string Get(string key);

        void Set(string key, string value);
    }
}
