namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// A JSON object as VFP code reads it: values by field name.
    /// </summary>
    public interface IVfpObject
    {
        string[] Keys { get; }

        bool ContainsKey(string key);

        object GetData(string key);

        IVfpObject GetObject(string key);

        IVfpList GetList(string key);

        string GetString(string key);

        decimal? GetNumber(string key);

        bool? GetBoolean(string key);

        IVfpEntityList GetEntityList(string key, IVfpEntityMapper entityMapper);

        object[] GetEntity(string key, IVfpEntityMapper entityMapper);

        string ToJsonString();
    }
}
