/*
 * Hands out remoting proxies that share one TCP client channel. On first use, if no channel is
 * registered yet, it creates and registers that channel. Later calls reuse it, so the timeout and
 * sink chain take effect only when the channel is first built.
 */
using System;
using System.Collections;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using BRIRITOR.Common.RemotingLayer.ClientSinkProvider;

namespace BRIRITOR.Common.RemotingLayer
{

	[System.Runtime.InteropServices.ComVisible(false)]
	[SecurityPermission(SecurityAction.Demand)]
	public static class ChannelFactory
	{
		private static TcpClientChannel _tcpChannel = null;

		public static TChannel CreateChannel<TChannel>(string typeUrl) where TChannel : class
		{
			return ChannelFactory.CreateChannel<TChannel>(typeUrl, 90000);
		}

		public static TChannel CreateChannel<TChannel>(string typeUrl, uint timeout) where TChannel : class
		{
			if (null == _tcpChannel)
			{
				// An already registered TcpClientChannel, registered by any code in the process,
				// is adopted instead of creating another.
				foreach (IChannel chnl in ChannelServices.RegisteredChannels)
				{
					if (chnl is TcpClientChannel)
					{
						_tcpChannel = chnl as TcpClientChannel;
						break;
					}
				}

				if (null == _tcpChannel)
				{
					/// New channel connection
					/// Prepare channel sinks from the head to tail (transport)...
					BinaryClientFormatterSinkProvider formatter = new BinaryClientFormatterSinkProvider();

					SecureTransferClientSinkProvider secureTransferSinkProvider = new SecureTransferClientSinkProvider();
					// Outgoing messages are serialized by the binary formatter and then passed to
					// the secure transfer sink before reaching the transport.
					formatter.Next = secureTransferSinkProvider;

					/// TCP Channel
					Hashtable prop = new Hashtable();
					prop["name"] = "sage.tcp";
					prop["timeout"] = timeout;

					_tcpChannel = new TcpClientChannel(prop, formatter);
					ChannelServices.RegisterChannel(_tcpChannel, false);
				}
			}

			return Activator.GetObject(typeof(TChannel), typeUrl) as TChannel;
		}
	}
}
