/*
 * Read-only list of entities, where each entity is read back by index as an object array.
 */
namespace WELTERIA.Client.VFP
{
    public interface IVfpEntityList
    {
        int Count { get; }

        object[] GetEntity(int index);
    }
}
