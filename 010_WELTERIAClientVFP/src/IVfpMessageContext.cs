/*
 * Per-message context for VFP: invocation id, request, response, stream IO, creation of entity
 * mappers, and a request to extend the timeout.
 */
namespace WELTERIA.Client.VFP
{
    public interface IVfpMessageContext
    {
        string InvocationId { get; }

        IVfpMessageRequest Request { get; }

        IVfpMessasgeResponse Response { get; }

        IVfpStreamIO StreamIO { get; }

        IVfpEntityMapper CreateMapper(object[,] fieldStructure);

        void RequestTimeoutExtension();
    }
}
