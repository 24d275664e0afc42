/*
 * Entity list that can also append entities given as object arrays, returning a writer so calls
 * can be chained.
 */
namespace WELTERIA.Client.VFP
{
    public interface IVfpEntityListWriter : IVfpEntityList
    {
        IVfpEntityListWriter AddEntity(object[] entityValues);
    }
}
