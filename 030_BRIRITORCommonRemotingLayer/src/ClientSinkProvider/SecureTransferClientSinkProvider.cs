/*
 * Wraps synchronous remoting calls in a symmetric-encryption session that each client sink
 * negotiates for itself. The provider builds the chain so that this sink sits in front of whatever
 * sink the Next provider creates. On each call the sink first makes sure it holds a Rijndael key.
 * If it has none, it sends a fresh RSA public key to the server and decrypts the returned key and
 * IV with the private half. The request body is then encrypted, tagged with the sink's client id
 * and message type, and passed on; the reply must echo that id and is decrypted, or on an
 * invalid-session reply the key is dropped and the call is repeated.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.IO;
using BRIRITOR.Common.RemotingLayer.ServerSinkProvider;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;

namespace BRIRITOR.Common.RemotingLayer.ClientSinkProvider
{
    public class SecureTransferClientSinkProvider : IClientChannelSinkProvider
    {
        /// <summary>
        /// Each created sink has its own client id and session key, and these fields carry the
        /// session from one call to the next.
        /// </summary>
        private class SecureTransferClientSink : BaseChannelSinkWithProperties, IClientChannelSink
        {
            private IClientChannelSink _nextSink;
            /// <summary>
            /// A new GUID per sink instance is sent with every request and compared with every
            /// reply header.
            /// </summary>
            private string _clientId = "";
            /// <summary>
            /// Null means no session is held; PrepareSharedKey sets it, and an invalid-session
            /// reply clears it.
            /// </summary>
            private SymmetricAlgorithm _symmetricCrypto = null;

            public SecureTransferClientSink(IClientChannelSink next)
            {
                _nextSink = next;
                _clientId = Guid.NewGuid().ToString();
            }

            /// <summary>
            /// Only the synchronous ProcessMessage path is supported, so asynchronous calls through
            /// this sink fail with NotSupportedException.
            /// </summary>
            public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
            {
                throw new NotSupportedException();
            }

            public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
            {
                throw new NotSupportedException();
            }

            public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
            {
                return _nextSink.GetRequestStream(msg, headers);
            }

            public IClientChannelSink NextChannelSink
            {
                get { return _nextSink; }
            }

            public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                // When the provider had no Next, the call ends with null headers and stream rather
                // than throwing.
                if (_nextSink == null)
                {
                    responseHeaders = null;
                    responseStream = null;
                    return;
                }

                // The start position is kept so the plain request can be read again after an
                // invalid-session reply, which requires a seekable request stream.
                long requestPosition = requestStream.Position;

                int tryCount = 0;
                do
                {

                    // A key is negotiated only when none is held, so the RSA exchange runs on the
                    // first call and again after each invalid-session reply.
                    PrepareSharedKey(msg);

                    byte[] requestCipher = SymmetricCryptoUtil.Encrypt(_symmetricCrypto, requestStream);
                    using (MemoryStream ms = new MemoryStream(requestCipher, 0, requestCipher.Length, false, true))
                    {
                        // The same request headers object is reused on a retry, and these two
                        // entries are overwritten each time.
                        requestHeaders[SecureTransferHeaders.ClientId] = _clientId;
                        requestHeaders[SecureTransferHeaders.MessageType] = ((int)SecureTransferMessage.EncryptedMessage).ToString();
                        _nextSink.ProcessMessage(msg, requestHeaders, ms, out responseHeaders, out responseStream);
                    }

                    // A reply without the header yields null, and Equals then returns false, so it
                    // is rejected too.
                    if (!_clientId.Equals((string)responseHeaders[SecureTransferHeaders.ClientId]))
                        throw new SecureRemotingException("Server is replying response targeted to another client");

                    // The type travels as the enum's integer text, and int.Parse throws if the
                    // header is missing or not numeric.
                    switch ((SecureTransferMessage)int.Parse((string)responseHeaders[SecureTransferHeaders.MessageType]))
                    {
                        case SecureTransferMessage.EncryptedMessage:
                            byte[] decryptedMessage = SymmetricCryptoUtil.Decrypt(_symmetricCrypto, responseStream);
                            responseStream.Dispose();
                            // Upper sinks receive a stream of plain bytes in place of the
                            // transport stream.
                            responseStream = new MemoryStream(decryptedMessage, false);
                            break;
                        case SecureTransferMessage.InvalidSession:
                            // tryCount is 0 and then 1 on the first two invalid-session replies,
                            // so the call is retried at most twice and a third such reply throws.
                            if (tryCount >= 2)
                                throw new SecureRemotingException("Server actively deny secure connection session");

                            responseStream.Dispose();
                            requestStream.Position = requestPosition;
                            // Clearing the key makes PrepareSharedKey negotiate again and keeps
                            // the do-while loop running.
                            _symmetricCrypto = null;
                            break;

                        default:
                            throw new SecureRemotingException("Invalid message type");
                    }
                    tryCount++;

                } while (_symmetricCrypto == null);
            }

            private void PrepareSharedKey(IMessage msg)
            {
                if (_symmetricCrypto != null)
                    return;

                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new SecureTransferBinder(typeof(SymmetricAlgorithmParams));

                Stream responseStream;
                ITransportHeaders responseHeaders;

                CspParameters cspParams = new CspParameters();
                cspParams.Flags = CspProviderFlags.UseMachineKeyStore;

                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ITransportHeaders requestHeaders = new TransportHeaders();
                        requestHeaders[SecureTransferHeaders.ClientId] = _clientId;
                        requestHeaders[SecureTransferHeaders.MessageType] = ((int)SecureTransferMessage.RequestSharedKey).ToString();

                        // Passing false exports only the public part, so the server can encrypt to
                        // this sink while the private key stays in rsa.
                        RSAParameters rsaKey = rsa.ExportParameters(false);
                        bf.Serialize(ms, rsaKey);
                        ms.Position = 0;
                        _nextSink.ProcessMessage(msg, requestHeaders, ms, out responseHeaders, out responseStream);
                    }

                    using (responseStream)
                    {
                        // The key reply must echo both this sink's id and the RequestSharedKey
                        // type, or no key is accepted.
                        if (_clientId.Equals((string)responseHeaders[SecureTransferHeaders.ClientId]) == false)
                            throw new SecureRemotingException("Failed to get shared key from server");

                        if (int.Parse((string)responseHeaders[SecureTransferHeaders.MessageType]) != (int)SecureTransferMessage.RequestSharedKey)
                            throw new SecureRemotingException("Failed to get shared key from server");

                        using (MemoryStream sharedKeyStream = new MemoryStream())
                        {
                            using (BinaryReader sr = new BinaryReader(responseStream))
                            {
                                // The body layout is an Int32 chunk count, then for each chunk an
                                // Int32 length and that many RSA ciphertext bytes. For example,
                                // count 2 with lengths 128 and 128 gives two PKCS#1 v1.5
                                // decryptions whose plain bytes are appended in order.
                                int encBufCnt = sr.ReadInt32();
                                for (int i = 0; i < encBufCnt; i++)
                                {
                                    int bufLen = sr.ReadInt32();
                                    byte[] encBuf = rsa.Decrypt(sr.ReadBytes(bufLen), false);

                                    sharedKeyStream.Write(encBuf, 0, encBuf.Length);
                                }
                                sharedKeyStream.Position = 0;
                            }

                            // The joined plaintext is a binary-serialized
                            // SymmetricAlgorithmParams, read through the formatter whose binder
                            // was built with that type.
                            SymmetricAlgorithmParams symParams = (SymmetricAlgorithmParams)bf.Deserialize(sharedKeyStream);

                            // The key and IV stay on this instance for later calls until an
                            // invalid-session reply clears them.
                            _symmetricCrypto = Rijndael.Create();
                            _symmetricCrypto.Key = symParams.Key;
                            _symmetricCrypto.IV = symParams.IV;
                        }
                    }
                }
            }

            private MemoryStream RsaDecrypt(RSACryptoServiceProvider rsa, Stream stream)
            {
                MemoryStream outStream = new MemoryStream();

                using (BinaryReader sr = new BinaryReader(stream))
                {
                    int encBufCnt = sr.ReadInt32();
                    for (int i = 0; i < encBufCnt; i++)
                    {
                        int bufLen = sr.ReadInt32();

                        byte[] encBuf = rsa.Decrypt(sr.ReadBytes(bufLen), false);
                        outStream.Write(encBuf, 0, encBuf.Length);
                    }
                }

                return outStream;
            }
        }

        /// <summary>
        /// The rest of the chain is built first so this sink wraps the next provider's sink;
        /// without Next the sink gets null and forwards nothing.
        /// </summary>
        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
        {
            IClientChannelSink nextSink = null;

            if (Next != null)
            {
                nextSink = Next.CreateSink(channel, url, remoteChannelData);
            }

            return new SecureTransferClientSink(nextSink);
        }

        public IClientChannelSinkProvider Next
        {
            get;
            set;
        }
    }
}
