namespace WELTERIA.Client.VFP
{
    public interface IVfpObjectWriter : IVfpObject
    {
        IVfpObjectWriter SetObject(string key);

        IVfpListWriter SetList(string key);

        IVfpObjectWriter SetValue(string key, object value);

        IVfpEntityListWriter SetEntityList(string key, IVfpEntityMapper entityMapper);

        IVfpObjectWriter SetEntity(string key, object[] entityValues, IVfpEntityMapper entityMapper);
    }
}
