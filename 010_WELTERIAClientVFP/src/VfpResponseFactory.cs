/*
 * Creates entity mappers and new, empty VfpObject and VfpList writers.
 */
namespace WELTERIA.Client.VFP
{
    public class VfpResponseFactory : IVfpResponseFactory
    {
        public IVfpEntityMapper CreateMapper(object[,] fieldStructure) => new VfpEntityMapper(fieldStructure);

        public IVfpObjectWriter CreateObject() => new VfpObject();

        public IVfpListWriter CreateList() => new VfpList();
    }
}
