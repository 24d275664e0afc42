namespace WELTERIA.Client.VFP
{
    public interface IVfpMessageAttachment
    {
    }
}
