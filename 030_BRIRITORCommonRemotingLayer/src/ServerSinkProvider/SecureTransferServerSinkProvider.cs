/*
 * Wraps a .NET Remoting server channel in a sink that sets up one shared symmetric key per client
 * ID and then decrypts requests and encrypts responses with it. A client first sends a
 * RequestSharedKey message carrying its RSA public key, and the sink answers with a new Rijndael
 * key and IV encrypted under that key. Later EncryptedMessage requests are decrypted, passed to
 * the next sink, and their replies encrypted, all keyed by the client ID header. A dictionary of
 * sessions is shared between the request path and a one-minute timer that drops idle sessions, and
 * both paths lock that dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Remoting.Channels;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.IO;
using System.Timers;
using BRIRITOR.Common.LicenseUtils;

namespace BRIRITOR.Common.RemotingLayer.ServerSinkProvider
{
    /// <summary>
    /// Transport header names that client and server both read; MessageType carries a
    /// SecureTransferMessage value written as its decimal integer string.
    /// </summary>
    public static class SecureTransferHeaders
    {
        public const string MessageType = "SecureTransferMessageType";
        public const string ClientId = "SecureTransferClientId";
    }

    /// <summary>
    /// Message kinds placed in the MessageType header; in this code InvalidSession is only ever
    /// sent by the server, and a request carrying it falls to the default branch and throws.
    /// </summary>
    public enum SecureTransferMessage
    {
        RequestSharedKey = 0,
        EncryptedMessage = 1,
        InvalidSession = 2
    }

    /// <summary>
    /// Restricts BinaryFormatter deserialization to a fixed set of types, matched by full type name
    /// alone with the assembly name ignored; any other name throws a SerializationException.
    /// </summary>
    internal sealed class SecureTransferBinder : SerializationBinder
    {
        private readonly Type[] _allowedTypes;

        public SecureTransferBinder(params Type[] allowedTypes)
        {
            _allowedTypes = allowedTypes;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type allowedType in _allowedTypes)
            {
                if (allowedType.FullName == typeName)
                    return allowedType;
            }

            throw new SerializationException("Type not allowed: " + typeName);
        }
    }

    public class SecureTransferServerSinkProvider : IServerChannelSinkProvider
    {
        private class SecureTransferServerSink : BaseChannelSinkWithProperties, IServerChannelSink
        {
            /// <summary>
            /// Per-client session state; SymAlgo keeps the same key and IV for every message from
            /// that client until the session is replaced or swept.
            /// </summary>
            private class ConnectionSession
            {
                public SymmetricAlgorithm SymAlgo;
                public DateTime LastAccessTime;

                /// <summary>
                /// Copies the current key and IV into the object that is serialized and sent to the
                /// client in the key exchange.
                /// </summary>
                public SymmetricAlgorithmParams GetSymmetricAlgorithmParams()
                {
                    return new SymmetricAlgorithmParams()
                    {
                        IV = SymAlgo.IV,
                        Key = SymAlgo.Key
                    };
                }
            }

            /// <summary>
            /// Placeholder reply used when the next sink is not called; it has no properties.
            /// </summary>
            private class EmptyMessage : IMessage
            {
                public System.Collections.IDictionary Properties
                {
                    get { return null; }
                }
            }

            private IServerChannelSink _nextSink;
            private Timer _clientSessionSweeperTimer;
            /// <summary>
            /// Sessions keyed by client ID, read and written under a lock on this dictionary by the
            /// request handlers and the sweeper.
            /// </summary>
            private Dictionary<string, ConnectionSession> _clientSessionMap = new Dictionary<string, ConnectionSession>();

            public SecureTransferServerSink(IServerChannelSink next)
            {
                _nextSink = next;

                // Each sink builds its own System.Timers.Timer that fires every 60 seconds on a
                // thread-pool thread to expire sessions.
                _clientSessionSweeperTimer = new Timer();
                _clientSessionSweeperTimer.Elapsed += EventClientSessionSweeper;
                _clientSessionSweeperTimer.Interval = 60000;

                _clientSessionSweeperTimer.Start();
            }

            /// <summary>
            /// Passes asynchronous responses on unchanged, without encrypting them.
            /// </summary>
            public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, System.IO.Stream stream)
            {
                sinkStack.AsyncProcessResponse(msg, headers, stream);
            }

            /// <summary>
            /// Returns null, so this sink supplies no response stream of its own.
            /// </summary>
            public System.IO.Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
            {
                return null;
            }

            public IServerChannelSink NextChannelSink
            {
                get { return _nextSink; }
            }

            public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                ServerProcessing serverProcessing = ServerProcessing.Complete;

                // With no next sink there is nothing to forward to, so every message gets Complete
                // with null outputs.
                if (_nextSink == null)
                {
                    responseMsg = null;
                    responseHeaders = null;
                    responseStream = null;
                    return serverProcessing;
                }

                string clientId = (string)requestHeaders[SecureTransferHeaders.ClientId];

                Logger.LogInfo("RemotingLayer.ServerSink", "Process message from client [" + clientId + "]");

                // A missing or empty client ID header is rejected before any session lookup; the
                // sink stack has not been pushed yet, so nothing needs popping.
                if (string.IsNullOrEmpty(clientId))
                    throw new SecureRemotingException("Invalid client ID format.");

                // Pushed before dispatch and popped in the finally below, so the stack is balanced
                // whether a handler returns or throws.
                sinkStack.Push(this, null);
                try
                {
                    // int.Parse throws if the header is absent or not numeric, and the cast
                    // accepts any integer, so values other than 0 and 1 reach the default branch.
                    switch ((SecureTransferMessage)int.Parse((string)requestHeaders[SecureTransferHeaders.MessageType]))
                    {
                        case SecureTransferMessage.RequestSharedKey:
                            Logger.LogInfo("RemotingLayer.ServerSink", "Processing [" + clientId + "]: Requesting shared key");
                            serverProcessing = HandleRequestSharedKey(clientId, sinkStack, requestMsg, requestHeaders, requestStream,
                                                                      out responseMsg, out responseHeaders, out responseStream);
                            break;
                        case SecureTransferMessage.EncryptedMessage:
                            Logger.LogInfo("RemotingLayer.ServerSink", "Processing [" + clientId + "]: Receiving request");
                            serverProcessing = HandleEncryptedMessage(clientId, sinkStack, requestMsg, requestHeaders, requestStream,
                                                                      out responseMsg, out responseHeaders, out responseStream);
                            break;
                        default:
                            Logger.LogError("RemotingLayer.ServerSink", "Client [" + clientId + "]: Invalid message type");
                            throw new SecureRemotingException("Invalid message type");
                    }
                }
                finally
                {
                    sinkStack.Pop(this);
                }

                return serverProcessing;
            }

            /// <summary>
            /// Answers a key request on its own without calling the next sink; the whole exchange
            /// runs under the session lock.
            /// </summary>
            private ServerProcessing HandleRequestSharedKey(string clientId, IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream,
                out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                lock (_clientSessionMap)
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    // The request stream may only deserialize to RSAParameters; serializing the
                    // reply is not affected by the binder.
                    bf.Binder = new SecureTransferBinder(typeof(RSAParameters));

                    // Encrypts the shared key using RSA public key before sending to client

                    Logger.LogInfo("RemotingLayer.ServerSink", "Processing [" + clientId + "]: Generating shared key");

                    byte[] sharedKeyCipher;
                    // Rijndael.Create generates a fresh random key and IV for this session.
                    ConnectionSession connSession = new ConnectionSession()
                    {
                        SymAlgo = Rijndael.Create(),
                        LastAccessTime = DateTime.Now
                    };

                    CspParameters cspParams = new CspParameters();
                    // Uses the machine key store rather than the user profile; the container key
                    // is then replaced by the imported client public key.
                    cspParams.Flags = CspProviderFlags.UseMachineKeyStore;

                    using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams))
                    {
                        RSAParameters rsaKey = (RSAParameters)bf.Deserialize(requestStream);
                        rsa.ImportParameters(rsaKey);

                        using (MemoryStream ms = new MemoryStream())
                        {
                            bf.Serialize(ms, connSession.GetSymmetricAlgorithmParams());
                            ms.Position = 0;

                            List<byte[]> encBufList = new List<byte[]>();

                            while (ms.Position < ms.Length)
                            {
                                // Chunks are sized for PKCS#1 v1.5 padding, which takes 11 bytes
                                // per block: a 2048-bit client key has a 256-byte modulus, giving
                                // 245-byte chunks. A new buffer is zero-filled, so a short final
                                // read leaves trailing zeros in the last chunk.
                                byte[] buffer = new byte[rsaKey.Modulus.Length - 11];

                                ms.Read(buffer, 0, buffer.Length);

                                encBufList.Add(rsa.Encrypt(buffer, false));
                            }

                            // Reply layout is an Int32 block count, then for each block an Int32
                            // length followed by the RSA ciphertext bytes.
                            using (BinaryWriter sw = new BinaryWriter(new MemoryStream()))
                            {
                                sw.Write(encBufList.Count);
                                foreach (byte[] item in encBufList)
                                {
                                    sw.Write(item.Length);
                                    sw.Write(item);
                                }
                                sharedKeyCipher = ((MemoryStream)sw.BaseStream).ToArray();
                            }
                        }
                    }

                    Logger.LogInfo("RemotingLayer.ServerSink", "Processing [" + clientId + "]: Shared key generated");

                    responseMsg = new EmptyMessage();
                    responseHeaders = new TransportHeaders();
                    responseHeaders[SecureTransferHeaders.ClientId] = clientId;
                    responseHeaders[SecureTransferHeaders.MessageType] = ((int)SecureTransferMessage.RequestSharedKey).ToString();
                    // Read-only stream over the ciphertext; the final true makes its buffer
                    // publicly visible.
                    responseStream = new MemoryStream(sharedKeyCipher, 0, sharedKeyCipher.Length, false, true);

                    // Stored only after every step above succeeded, and any existing session for
                    // this client ID is replaced by the new key.
                    _clientSessionMap[clientId] = connSession;

                    Logger.LogInfo("RemotingLayer.ServerSink", "Processing [" + clientId + "]: Added shared key session");

                    // Return without calling next sink
                    return ServerProcessing.Complete;
                }
            }

            /// <summary>
            /// Handles a request under an existing session; the lock is held while the next sink
            /// runs, so encrypted requests are processed one at a time.
            /// </summary>
            private ServerProcessing HandleEncryptedMessage(string clientId, IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream,
                out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                lock (_clientSessionMap)
                {
                    ServerProcessing serverProcessing = ServerProcessing.Complete;

                    if (_clientSessionMap.ContainsKey(clientId))
                    {
                        Logger.LogInfo("RemotingLayer.ServerSink", "Processing [" + clientId + "]: Processing request from client");

                        ConnectionSession connSession = _clientSessionMap[clientId];
                        // Refreshing the access time keeps the sweeper from expiring a session
                        // that is in use.
                        connSession.LastAccessTime = DateTime.Now;

                        // Decrypts the message with session key before processing
                        using (MemoryStream ms = new MemoryStream(SymmetricCryptoUtil.Decrypt(connSession.SymAlgo, requestStream), false))
                        {
                            // The next sink reads the decrypted plaintext in place of the original
                            // stream, with the original message and headers.
                            serverProcessing = _nextSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, ms, 
                                                                        out responseMsg, out responseHeaders, out responseStream);
                        }

                        // A one-way or asynchronous call leaves no response stream here to encrypt
                        if (serverProcessing != ServerProcessing.Complete)
                            return serverProcessing;

                        // Encrypts the response message before returning to client
                        byte[] messageCipher = SymmetricCryptoUtil.Encrypt(connSession.SymAlgo, responseStream);
                        // The plaintext response is no longer needed once encrypted.
                        responseStream.Dispose();

                        // The client ID and message type are written onto the headers returned by
                        // the next sink, replacing any values already there.
                        responseHeaders[SecureTransferHeaders.ClientId] = clientId;
                        responseHeaders[SecureTransferHeaders.MessageType] = ((int)SecureTransferMessage.EncryptedMessage).ToString();
                        responseStream = new MemoryStream(messageCipher, 0, messageCipher.Length, false, true);

                        Logger.LogInfo("RemotingLayer.ServerSink", "Processing [" + clientId + "]: Returning response to client");
                    }
                    else
                    {
                        // An unknown client ID, including one whose session the sweeper removed,
                        // gets an InvalidSession reply with an empty body rather than an
                        // exception.
                        Logger.LogInfo("RemotingLayer.ServerSink", "Processing [" + clientId + "]: Invalid shared key session");

                        responseMsg = new EmptyMessage();
                        responseHeaders = new TransportHeaders();
                        responseHeaders[SecureTransferHeaders.ClientId] = clientId;
                        responseHeaders[SecureTransferHeaders.MessageType] = ((int)SecureTransferMessage.InvalidSession).ToString();
                        responseStream = new MemoryStream(new byte[0], 0, 0, false, true);
                    }

                    return serverProcessing;
                }
            }

            /// <summary>
            /// The timer is disabled for the run so Elapsed events cannot overlap, and it is
            /// re-enabled after the lock is released.
            /// </summary>
            private void EventClientSessionSweeper(object sender, ElapsedEventArgs e)
            {
                _clientSessionSweeperTimer.Enabled = false;

                lock (_clientSessionMap)
                {
                    // With more than 1000 sessions every session is dropped at once, so those
                    // clients receive InvalidSession on their next encrypted request.
                    if (_clientSessionMap.Count > 1000)
                    {
                        _clientSessionMap.Clear();
                    }
                    else
                    {
                        DateTime now = DateTime.Now;

                        // Expired IDs are collected first because removing entries while
                        // enumerating the dictionary would throw.
                        List<string> clientTimeoutList = new List<string>();
                        foreach (string clientId in _clientSessionMap.Keys)
                        {
                            // A session is removed once it has been idle for more than 10 minutes:
                            // one last used 11 minutes ago goes, one used 9 minutes ago stays.
                            if (_clientSessionMap[clientId].LastAccessTime.AddMinutes(10) < now)
                            {
                                clientTimeoutList.Add(clientId);
                            }
                        }

                        foreach (string clientId in clientTimeoutList)
                        {
                            Logger.LogInfo("RemotingLayer.ServerSink", "Removing shared key session for client [" + clientId + "]");
                            _clientSessionMap.Remove(clientId);
                        }
                    }
                }

                _clientSessionSweeperTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Builds the rest of the chain first and wraps it; each call yields a new sink with its
        /// own session map and timer.
        /// </summary>
        public IServerChannelSink CreateSink(System.Runtime.Remoting.Channels.IChannelReceiver channel)
        {
            IServerChannelSink nextSink = null;

            if (Next != null)
            {
                nextSink = Next.CreateSink(channel);
            }

            return new SecureTransferServerSink(nextSink);
        }

        /// <summary>
        /// Adds no channel data.
        /// </summary>
        public void GetChannelData(System.Runtime.Remoting.Channels.IChannelDataStore channelData)
        {
        }

        /// <summary>
        /// The next provider in the chain; when it is null, CreateSink builds a sink with no next
        /// sink.
        /// </summary>
        public IServerChannelSinkProvider Next
        {
            get;
            set;
        }
    }
}
