/*
 * Wraps .NET Remoting setup over TCP. RegisterTcpChannel builds a server sink chain in which a
 * small sink copies the caller's IP address from the transport headers into the call context
 * before the binary formatter dispatches the call. Code running inside a remote method can then
 * read that address back with GetRemoteCallerIpAddress. ActivateRemoteObject builds the
 * client-side proxy from a host, port and object name, and GetCallContextId hands out an id that
 * stays fixed for the current call context.
 */
using System;
using System.Collections;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;

namespace BRIRITOR.Common.OnlineUpdate.UpdateCore
{
    public static class RemoteUtil
    {
        #region Public Static Methods
        /// <summary>
        /// Null arguments leave the channel's own defaults in place. Passing null for the client
        /// provider leaves the client sink chain at the channel's defaults, and the channel is
        /// registered with ensureSecurity set to false.
        /// </summary>
        public static TcpChannel RegisterTcpChannel(int? portNumber, int? timeout, bool? isSecured)
        {
            Hashtable prop = new Hashtable();
            if (portNumber != null)
                prop["port"] = portNumber.Value;
            if (timeout != null)
                prop["timeout"] = timeout.Value;

            BinaryServerFormatterSinkProvider providerRoot = new BinaryServerFormatterSinkProvider();
            // The IP sink comes first in the server chain, so the address is in the call context
            // before the formatter sink deserializes the request and invokes the target.
            IServerChannelSinkProvider providerClientIp = new ClientIpServerSinkProvider() { Next = providerRoot };

            TcpChannel channel = new TcpChannel(prop, null, providerClientIp);
            if (isSecured != null)
                SetIsSecured(channel, isSecured.Value);
            ChannelServices.RegisterChannel(channel, false);
            return channel;
        }
        // Kept apart so that the runtime resolves IsSecured only when a caller sets it: Mono's
        // TcpChannel has no such property, and naming it in RegisterTcpChannel fails that method.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetIsSecured(TcpChannel channel, bool isSecured)
        {
            channel.IsSecured = isSecured;
        }
        public static void UnregisterTcpChannel(TcpChannel tcpChannel)
        {
            ChannelServices.UnregisterChannel(tcpChannel);
        }
        public static RemoteObjectType ActivateRemoteObject<RemoteObjectType>(string serverHost, int serverPort, string remoteObjectName)
        {
            return (RemoteObjectType)Activator.GetObject(typeof(RemoteObjectType), string.Format("tcp://{0}:{1}/{2}.rem", serverHost, serverPort, remoteObjectName));
        }
        /// <summary>
        /// Returns null when no address was stored in this call context, for example outside a call
        /// that arrived over a channel from RegisterTcpChannel.
        /// </summary>
        public static IPAddress GetRemoteCallerIpAddress()
        {
            return CallContext.GetData("ClientIpAddress") as IPAddress;
        }
        /// <summary>
        /// The id is cached in the call context, so later calls in the same context return it
        /// unchanged. A new id is a GUID, a '-' and the counter as four hex digits, so counter 10
        /// gives the suffix 000A. After 65535 is used, the counter passes ushort.MaxValue and
        /// restarts at 0, so suffixes stay within 0000 to FFFF. The lock serialises the counter.
        /// </summary>
        public static string GetCallContextId()
        {
            lock (_callContextIdResourceLock)
            {
                string id = CallContext.GetData("CallContextId") as string;
                if (id == null)
                {
                    id = string.Format("{0}-{1:X4}", Guid.NewGuid(), _callContextRunningNumber++);
                    CallContext.SetData("CallContextId", id);
                    if (_callContextRunningNumber > ushort.MaxValue)
                        _callContextRunningNumber = 0;
                }
                return id;
            }
        }
        private static int _callContextRunningNumber = 0;
        private static object _callContextIdResourceLock = new object();
        #endregion

        #region Private Static Class
        private class ClientIpServerSinkProvider : IServerChannelSinkProvider
        {
            public ClientIpServerSinkProvider()
            {
            }
            /// <summary>
            /// Constructor with the signature used when a provider is created from remoting
            /// configuration. Both arguments are ignored.
            /// </summary>
            public ClientIpServerSinkProvider(IDictionary properties, ICollection providerData)
            {
            }
            public IServerChannelSinkProvider Next
            {
                get { return _nextProvider; }
                set { _nextProvider = value; }
            }
            /// <summary>
            /// Builds the rest of the chain first, then puts the IP sink in front of it.
            /// </summary>
            public IServerChannelSink CreateSink(IChannelReceiver channel)
            {
                IServerChannelSink next = null;
                if (_nextProvider != null)
                    next = _nextProvider.CreateSink(channel);
                return new ClientIpServerSink(next);
            }
            public void GetChannelData(IChannelDataStore channelData)
            {
            }
            
            private class ClientIpServerSink : BaseChannelObjectWithProperties, IServerChannelSink, IChannelSinkBase
            {
                public ClientIpServerSink(IServerChannelSink next)
                {
                    _nextSink = next;
                }
                public IServerChannelSink NextChannelSink
                {
                    get
                    {
                        return _nextSink;
                    }
                    set
                    {
                        _nextSink = value;
                    }
                }
                /// <summary>
                /// On the asynchronous response path the address from the headers is stored again
                /// before the response is passed on up the stack.
                /// </summary>
                public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage message, ITransportHeaders headers, System.IO.Stream stream)
                {
                    CallContext.SetData("ClientIpAddress", headers["__IPAddress"] as IPAddress);
                    sinkStack.AsyncProcessResponse(message, headers, stream);
                }
                /// <summary>
                /// Returning null means this sink supplies no response stream of its own.
                /// </summary>
                public System.IO.Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage message, ITransportHeaders headers)
                {
                    return null;
                }
                /// <summary>
                /// Stores the caller's address, then hands the request down unchanged. With no next
                /// sink, the request is reported complete with no response message, headers or
                /// stream.
                /// </summary>
                public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, System.IO.Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out System.IO.Stream responseStream)
                {
                    if (_nextSink != null)
                    {
                        CallContext.SetData("ClientIpAddress", requestHeaders["__IPAddress"] as IPAddress);
                        return _nextSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
                    }
                    responseMsg = null;
                    responseHeaders = null;
                    responseStream = null;
                    return ServerProcessing.Complete;
                }

                private IServerChannelSink _nextSink;
            }
            
            private IServerChannelSinkProvider _nextProvider;
        }
        #endregion
    }
}
