using System.IO;
using System.Net;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace BRIRITOR.Common.RemotingLayer.ServerSinkProvider
{
    /// <summary>
    /// Puts the calling client's IP address in the call context under "ClientIPAddress" before the
    /// call goes on down the chain.
    /// </summary>
    public class ClientIpRetrievalServerSinkProvider : IServerChannelSinkProvider
    {
        private IServerChannelSinkProvider _nextProvider;

        public ClientIpRetrievalServerSinkProvider()
        {
        }

        public IServerChannelSinkProvider Next
        {
            get { return _nextProvider; }
            set { _nextProvider = value; }
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            IServerChannelSink next = null;
            if (_nextProvider != null)
                next = _nextProvider.CreateSink(channel);
            return new ClientIpRetrievalServerSink(next);
        }

        public void GetChannelData(IChannelDataStore channelData)
        {
        }

        private class ClientIpRetrievalServerSink : BaseChannelObjectWithProperties, IServerChannelSink
        {
            private IServerChannelSink _nextSink;

            public ClientIpRetrievalServerSink(IServerChannelSink next)
            {
                _nextSink = next;
            }

            public IServerChannelSink NextChannelSink
            {
                get { return _nextSink; }
            }

            public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage message, ITransportHeaders headers, Stream stream)
            {
                sinkStack.AsyncProcessResponse(message, headers, stream);
            }

            public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage message, ITransportHeaders headers)
            {
                return null;
            }

            public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream,
                out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                if (_nextSink != null)
                {
                    CallContext.SetData("ClientIPAddress", requestHeaders[CommonTransportKeys.IPAddress] as IPAddress);
                    return _nextSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
                }
                responseMsg = null;
                responseHeaders = null;
                responseStream = null;
                return ServerProcessing.Complete;
            }
        }
    }
}
