/*
 * Wraps a message context for VFP, building the request and response adapters once at construction
 * and the stream IO adapter on first use.
 */
namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// This class is just an adapter for VFP, using it in the managed code!
    /// </summary>
    internal class VfpMessageContext : IVfpMessageContext
    {
        private readonly IMessageContext _context;
        private readonly VfpMessageRequest _vfpRequest;
        private readonly VfpMessageResponse _vfpResponse;

        /// <summary>
        /// Holds whatever the last With* call on the response stored; it is null until one is made.
        /// </summary>
        internal object ResponseData => _vfpResponse.Data;

        public string InvocationId => _context.InvocationId;

        public IVfpMessageRequest Request => _vfpRequest;

        public IVfpMessasgeResponse Response => _vfpResponse;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public IVfpStreamIO StreamIO => _streamIO ?? (_streamIO = new VfpStreamIO(_context.StreamIO));
        private IVfpStreamIO _streamIO = null;

        public VfpMessageContext(IMessageContext context)
        {
            _context = context;
            _vfpRequest = new VfpMessageRequest(_context.Request);
            _vfpResponse = new VfpMessageResponse(_context.Response);
        }

        public IVfpEntityMapper CreateMapper(object[,] fieldStructure) => new VfpEntityMapper(fieldStructure);

        /// <summary>
        /// Starts the timeout extension and returns without awaiting its task.
        /// </summary>
        public void RequestTimeoutExtension() => _context.RequestTimeoutExtensionAsync();
    }
}
