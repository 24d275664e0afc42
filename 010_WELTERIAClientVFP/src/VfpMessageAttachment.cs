/*
 * Attachment type with a parameterless constructor and no members of its own.
 */
namespace WELTERIA.Client.VFP
{
    internal class VfpMessageAttachment : IVfpMessageAttachment
    {
        public VfpMessageAttachment() { }
    }
}
