namespace WELTERIA.Core
{
    /// <summary>
    /// Names the streaming session an attachment's bytes travel through.
    /// </summary>
    public class AttachmentInfo
    {
        public string StreamingId { get; set; }
    }
}
