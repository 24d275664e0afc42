/*
 * Hosts remoted singleton types on one TCP server channel through a static lifecycle.
 * EnableTcpChannel must run once while still in Init, then Open registers the channel and Close
 * unregisters it. Open and Close may alternate, and each reopen restarts listening explicitly. The
 * state and channel are static, so the whole process shares one host.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

using BRIRITOR.Common.RemotingLayer.ServerSinkProvider;

using BRIRITOR.Common.LicenseUtils;

namespace BRIRITOR.Common.RemotingLayer
{
	[System.Runtime.InteropServices.ComVisible(false)]
	[SecurityPermission(SecurityAction.Demand)]
	public static class ServiceHost
	{
		private enum State
		{
			Init,
			Opened,
			Closed
		}

		private static State _state = State.Init;
		private static TcpServerChannel _tcpServerChannel = null;

		public static void EnableTcpChannel(int portNumber)
		{
			Logger.LogInfo("RemotingLayer", "EnableTcpChannel(" + portNumber + ")... begin");

			// Enabling is refused once Open has run, even after Close, so the sink chain cannot
			// change over the host's lifetime.
			if (State.Init != _state)
			{
				throw (new System.InvalidOperationException("Tcp channel cannot be enabled after the ServiceHost has been opened/closed."));
			}

			if (null != _tcpServerChannel)
			{
				throw (new System.InvalidOperationException("Cannot enable tcp channel more than once."));
			}

			/// Prepare channel sinks from the head to tail (transport)...
			ClientIpRetrievalServerSinkProvider clientIpRetrievalSinkProvider = new ClientIpRetrievalServerSinkProvider();

			SecureTransferServerSinkProvider secureTransferSinkProvider = new ServerSinkProvider.SecureTransferServerSinkProvider();

			BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
			// The Low filter level limits which types the formatter will deserialize from incoming
			// requests.
			formatter.TypeFilterLevel = TypeFilterLevel.Low;

			secureTransferSinkProvider.Next = formatter;
			// Incoming messages pass client IP retrieval first, then the secure transfer sink,
			// then the binary formatter.
			clientIpRetrievalSinkProvider.Next = secureTransferSinkProvider;

			/// TCP Channel
			_tcpServerChannel = new TcpServerChannel("sage.tcp", portNumber, clientIpRetrievalSinkProvider);

			Logger.LogInfo("RemotingLayer", "EnableTcpChannel(" + portNumber + ")... endded");
		}

		public static void RegisterRemoteType(System.Type remoteType, string typeUri)
		{
			Logger.LogInfo("RemotingLayer", "RegisterRemoteType(" + typeUri + ")... begin");
			// Singleton mode makes one server instance serve every call to this URI.
			RemotingConfiguration.RegisterWellKnownServiceType(remoteType, typeUri, WellKnownObjectMode.Singleton);
			Logger.LogInfo("RemotingLayer", "RegisterRemoteType(" + typeUri + ")... endded");
		}

		public static void Open()
		{
			Logger.LogInfo("RemotingLayer", "RegisterChannel... begin");

			if ((State.Closed != _state) && (State.Init != _state))
			{
				throw (new System.InvalidOperationException("ServiceHost cannot be modified while it is in the Opened state."));
			}

			if (null == _tcpServerChannel)
			{
				throw (new System.InvalidOperationException("ServiceHost has zero registered channel. Use function EnableTcpChannel to enable channel before calling Open()."));
			}

			ChannelServices.RegisterChannel(_tcpServerChannel, false);

			// The first Open relies on the channel listening since it was constructed; after Close
			// has unregistered it, listening must be restarted here.
			if (State.Closed == _state)
			{
				_tcpServerChannel.StartListening(null);
			}

			_state = State.Opened;

			Logger.LogInfo("RemotingLayer", "RegisterChannel... endded");
		}

		public static void Close()
		{
			Logger.LogInfo("RemotingLayer", "UnregisterChannel... begin");

			// Close does nothing unless the host is Opened, so repeated calls are harmless.
			if (State.Opened == _state)
			{
				if (null != _tcpServerChannel)
				{
					ChannelServices.UnregisterChannel(_tcpServerChannel);
				}

				_state = State.Closed;
			}

			Logger.LogInfo("RemotingLayer", "UnregisterChannel... endded");
		}
	}
}
