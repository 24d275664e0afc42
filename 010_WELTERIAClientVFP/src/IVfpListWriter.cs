/*
 * Writable IVfpList: Set methods write at a given index and Add methods append. The object, list
 * and entity-list variants return a writer for the new child, while the value and entity variants
 * return a list writer for chaining.
 */
namespace WELTERIA.Client.VFP
{
    public interface IVfpListWriter : IVfpList
    {
        IVfpObjectWriter SetObject(int index);

        IVfpListWriter SetList(int index);

        IVfpListWriter SetValue(int index, object value);

        IVfpEntityListWriter SetEntityList(int index, IVfpEntityMapper entityMapper);

        IVfpListWriter SetEntity(int index, object[] entityValues, IVfpEntityMapper entityMapper);


        IVfpObjectWriter AddObject();

        IVfpListWriter AddList();

        IVfpListWriter AddValue(object value);

        IVfpEntityListWriter AddEntityList(IVfpEntityMapper entityMapper);

        IVfpListWriter AddEntity(object[] entityValues, IVfpEntityMapper entityMapper);
    }
}
