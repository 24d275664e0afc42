/*
 * Read access to an indexed VFP list: raw items, typed reads for objects, sublists, strings,
 * nullable numbers and booleans, entity views through a mapper, and JSON output.
 */
namespace WELTERIA.Client.VFP
{
    public interface IVfpList
    {
        int Count { get; }

        object GetData(int index);

        IVfpObject GetObject(int index);

        IVfpList GetList(int index);

        string GetString(int index);

        decimal? GetNumber(int index);

        bool? GetBoolean(int index);

        IVfpEntityList GetEntityList(int index, IVfpEntityMapper entityMapper);

        object[] GetEntity(int index, IVfpEntityMapper entityMapper);

        string ToJsonString();
    }
}
