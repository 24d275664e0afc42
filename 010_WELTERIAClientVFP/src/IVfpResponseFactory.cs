namespace WELTERIA.Client.VFP
{
    public interface IVfpResponseFactory
    {
        IVfpEntityMapper CreateMapper(object[,] fieldStructure);

        IVfpObjectWriter CreateObject();

        IVfpListWriter CreateList();
    }
}
