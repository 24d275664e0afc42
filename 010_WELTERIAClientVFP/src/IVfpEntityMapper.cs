/*
 * Converts positional value arrays into IVfpObject instances and back.
 */
namespace WELTERIA.Client.VFP
{
    public interface IVfpEntityMapper
    {
        IVfpObject MapToObj(object[] vfpValues);

        object[] MapFromObj(IVfpObject vfpObject);
    }
}
