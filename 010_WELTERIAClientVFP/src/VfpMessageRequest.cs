using WELTERIA.Core;

namespace WELTERIA.Client.VFP
{
    /// <summary>
    /// This class is just an adapter for VFP, using it in the managed code!
    /// </summary>
    internal class VfpMessageRequest : IVfpMessageRequest
    {
        private readonly MessageRequest _request;

        public string SourceNodeId => _request.SourceNodeId;

        public string TargetNodeId => _request.TargetNodeId;

        public IVfpMessageHeaders Headers { get; }

        public object Content { get; }

        public VfpMessageRequest(MessageRequest request)
        {
            _request = request;
            this.Headers = new VfpMessageHeader(_request.Headers);
            this.Content = VfpDataMapper.MapFrom(_request.Content);
        }
    }
}
