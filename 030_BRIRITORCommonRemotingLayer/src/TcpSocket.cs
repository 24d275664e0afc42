/*
 * Wraps a TCP client socket for COM callers, with an asynchronous, state-driven connect. Connect
 * starts a DNS lookup, its callback opens a socket to the first IPv4 address, and the connect
 * callback marks the socket Connected. SendData and GetData then do blocking, timed transfers of
 * encoded text. Close either waits out a pending lookup or connect, or starts a graceful
 * disconnect. Connect, Close and the callbacks run under a lock on the instance, and socket
 * failures are caught and recorded in state, errorCode and errorMessage rather than thrown.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace BRIRITOR.Common.RemotingLayer
{

	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("707DCBCD-AB56-4baf-B889-0C4737194F9F")]
	[System.Runtime.InteropServices.ProgId("BRIRITOR.Common.RemotingLayer.TcpSocket")]
	public class TcpSocket : IDisposable
	{
		/// <summary>
		/// Level bits chosen from the constructor's logType string; Log writes a message only when
		/// that message's level bit is set.
		/// </summary>
		[Flags]
		private enum LogFlag
		{
			None = 0,
			Info = 1,
			Warning = 2,
			Error = 4,
		}

		public enum EncodingType
		{
			ASCII,
			Unicode,
			UTF32,
			UTF8,
			UTF7
		}

		public enum SocketState
		{
			Closed,
			Open,
			Listening,
			ConnectionPending,
			ResolvingHost,
			HostResolved,
			Connecting,
			Connected,
			Closing,
			Error
		}

		private string _remoteIp = "0.0.0.0";
		private string _remoteHost = "";
		private int _remotePort = 80;

		private System.Net.Sockets.Socket _socket = null;
		/// <summary>
		/// Pending DNS or connect operation. Each callback acts only if its result still matches
		/// this field, so clearing the field makes a late callback do nothing.
		/// </summary>
		private System.IAsyncResult _asyncResult = null;

		private LogFlag _logFlag = LogFlag.None;
		/// <summary>
		/// Null disables logging entirely.
		/// </summary>
		private string _logFilepath = null;

		private EncodingType _dataEncoding = EncodingType.UTF8;

		/// <summary>
		/// The SocketException error code, or -1 for any other exception; reset to 0 by Connect.
		/// </summary>
		private int _errorCode = 0;
		private string _errorMessage = "";

		/// <summary>
		/// Error and HostResolved are left only through Close, since Connect acts only from Closed.
		/// </summary>
		private SocketState _state = SocketState.Closed;

		/// <summary>
		/// Timeouts in milliseconds, applied to the socket before each receive or send.
		/// </summary>
		private int _receiveTimeout = 5000;
		private int _sendTimeout = 5000;

		public string remoteHost { set { _remoteHost = value; } get { return _remoteHost; } }

		public int remotePort { set { _remotePort = value; } get { return _remotePort; } }

		public EncodingType dataEncoding { set { _dataEncoding = value; } get { return _dataEncoding; } }

		public int errorCode { get { return _errorCode; } }

		public string errorMessage { get { return _errorMessage; } }

		public SocketState state { get { return _state; } }

		public int receiveTimeout { set { _receiveTimeout = value; } get { return _receiveTimeout; } }

		public int sendTimeout { set { _sendTimeout = value; } get { return _sendTimeout; } }

		public TcpSocket()
		{

		}

		/// <summary>
		/// The log file is overwritten with a header line; if that write fails, logging is turned
		/// off. logType is split on ',', '|' or '+' and matched case-insensitively, and unknown
		/// tokens are ignored. For example, "Info|error" enables Info and Error, while null or no
		/// match falls back to Error alone.
		/// </summary>
		public TcpSocket(string logFilepath, string logType)
		{
			#region Log
			if (!string.IsNullOrEmpty(logFilepath))
			{
				_logFilepath = logFilepath;

				try
				{
					File.WriteAllText(_logFilepath, string.Format("===== TcpSocket Log ({0}) =====", DateTime.Now) + Environment.NewLine, Encoding.Unicode);
				}
				catch
				{
					_logFilepath = null;
				}
			}

			if (null != _logFilepath)
			{
				if (null != logType)
				{
					foreach (string token in logType.Split(',', '|', '+'))
					{
						if (token.Trim().Equals("info", StringComparison.CurrentCultureIgnoreCase))
						{
							_logFlag |= LogFlag.Info;
						}
						else if (token.Trim().Equals("warning", StringComparison.CurrentCultureIgnoreCase))
						{
							_logFlag |= LogFlag.Warning;
						}
						else if (token.Trim().Equals("error", StringComparison.CurrentCultureIgnoreCase))
						{
							_logFlag |= LogFlag.Error;
						}
					}
				}

				/// If user does not specify enough flags, set it to default flag...
				if (_logFlag == LogFlag.None)
				{
					_logFlag = LogFlag.Error;
				}
			}
			#endregion
		}

		public void Close()
		{
			Log(LogFlag.Info, "Called - Close()");

			lock (this)
			{
				try
				{
					#region Close working socket (ResolvingHost or Connecting)
					// EndGetHostEntry and EndConnect block until the pending operation finishes.
					// Clearing _asyncResult in finally then makes the matching callback ignore its
					// result.
					if (_state == SocketState.ResolvingHost)
					{
						/// Wait for callback then close
						Log(LogFlag.Info, "Abort ResolvingHost");
						System.Net.Dns.EndGetHostEntry(_asyncResult);
					}
					else if (_state == SocketState.Connecting)
					{
						/// Wait for callback then close
						Log(LogFlag.Info, "Abort Connecting");
						_socket.EndConnect(_asyncResult);
					}
					#endregion
				}
				catch (System.Net.Sockets.SocketException soex)
				{
					HandleSocketException(soex, "Exception thrown while trying to close socket.");
				}
				catch (System.Exception ex)
				{
					HandleGeneralException(ex, "Exception thrown while trying to close socket.");
				}
				finally
				{
					_asyncResult = null;
				}

				#region Close socket
				// A Connected socket gets a graceful shutdown and stays Closing until the
				// disconnect callback; any other state, including Error, closes at once.
				if (_state != SocketState.Closing && _state != SocketState.Closed)
				{
					CloseSocket();
				}
				#endregion
			}
		}

		public void Connect()
		{
			Log(LogFlag.Info, "Called - Connect()");

			lock (this)
			{
				#region Resolve remote host name
				// Connect is ignored in every state except Closed, including Error, so a failed
				// socket must be closed before retrying.
				if (_state == SocketState.Closed)
				{
					try
					{
						Log(LogFlag.Info, "Socket [ResolvingHost...]");

						_errorCode = 0;
						_errorMessage = "";
						_remoteIp = "0.0.0.0";

						_state = SocketState.ResolvingHost;
						// Returns immediately; progress continues in CallbackGetHostEntry, so
						// callers poll state to learn when the socket is Connected.
						_asyncResult = System.Net.Dns.BeginGetHostEntry(_remoteHost, new AsyncCallback(CallbackGetHostEntry), null);
					}
					catch (System.Net.Sockets.SocketException soex)
					{
						HandleSocketException(soex, "Exception thrown while trying to open socket connection.");
					}
					catch (System.Exception ex)
					{
						HandleGeneralException(ex, "Exception thrown while trying to open socket connection.");
					}
				}
				#endregion
			}
		}

		public void Error(out int errCode, out string errDescription)
		{
			errCode = _errorCode;
			errDescription = _errorMessage;
		}

		public string GetData()
		{
			Log(LogFlag.Info, "Called - GetData()");

			string rc = null;

			// Returns null when not Connected or when the receive fails; check state or errorCode
			// to tell the two apart.
			if (_state == SocketState.Connected)
			{
				try
				{
					Log(LogFlag.Info, "Socket [GetData] (Timeout=" + _receiveTimeout + "ms)");

					// A single Receive returns whatever has arrived, up to the receive buffer
					// size, so a long message may need several GetData calls; a count of 0 yields
					// an empty string.
					byte[] buff = new byte[_socket.ReceiveBufferSize];
					_socket.ReceiveTimeout = _receiveTimeout;
					int count = _socket.Receive(buff);
					rc = DecodeString(buff, count);

					Log(LogFlag.Info, "Data received (" + count + "bytes)");
				}
				catch (System.Net.Sockets.SocketException soex)
				{
					HandleSocketException(soex, "Exception thrown while trying to get data from socket.");
				}
				catch (System.Exception ex)
				{
					HandleGeneralException(ex, "Exception thrown while trying to get data from socket.");
				}
			}

			return rc;
		}

		public void SendData(string data)
		{
			Log(LogFlag.Info, "Called - SendData()");

			// Data is dropped without notice unless the socket is Connected; a failed send sets
			// state to Error.
			if (_state == SocketState.Connected)
			{
				try
				{
					Log(LogFlag.Info, "Socket [SendData] (Timeout=" + _sendTimeout + "ms)");

					byte[] buff = EncodeString(data);
					_socket.SendTimeout = _sendTimeout;
					_socket.Send(buff);

					Log(LogFlag.Info, "Data sent (" + buff.Length + "bytes)");
				}
				catch (System.Net.Sockets.SocketException soex)
				{
					HandleSocketException(soex, "Exception thrown while trying to send data through socket.");
				}
				catch (System.Exception ex)
				{
					HandleGeneralException(ex, "Exception thrown while trying to send data through socket.");
				}
			}
		}

		private void CallbackGetHostEntry(System.IAsyncResult result)
		{
			Log(LogFlag.Info, "Host Name Resolved");

			lock (this)
			{
				try
				{
					// A result that no longer matches _asyncResult belongs to a lookup that Close
					// already abandoned, so it is ignored.
					if (_asyncResult == result)
					{
						System.Net.IPHostEntry ipHostEntry = System.Net.Dns.EndGetHostEntry(result);
						_asyncResult = null;

						// Only the first IPv4 address is tried, because the socket is created for
						// InterNetwork; IPv6 entries are skipped.
						foreach (System.Net.IPAddress ipAddress in ipHostEntry.AddressList)
						{
							if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
							{
								_remoteIp = ipAddress.ToString();

								Log(LogFlag.Info, "Host: " + ipHostEntry.HostName + "(" + _remoteIp + ")");

								if (_state != SocketState.Closing && _state != SocketState.Closed)
								{
									Log(LogFlag.Info, "Socket [Connecting...]");

									_state = SocketState.Connecting;
									_socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
									_asyncResult = _socket.BeginConnect(new System.Net.IPEndPoint(ipAddress, _remotePort), new AsyncCallback(CallbackConnect), null);
								}

								return;
							}
						}

						// Reached only when no IPv4 address was found; HostResolved is a dead end,
						// so Close is needed before Connect can retry.
						_state = SocketState.HostResolved;

						Log(LogFlag.Info, "Socket [HostResolved]");
					}
				}
				catch (System.Net.Sockets.SocketException soex)
				{
					HandleSocketException(soex, "Exception thrown while trying to resolve host name.");
				}
				catch (System.Exception ex)
				{
					HandleGeneralException(ex, "Exception thrown while trying to resolve host name.");
				}
			}
		}

		private void CallbackConnect(System.IAsyncResult result)
		{
			Log(LogFlag.Info, "Socket Connection Established");

			lock (this)
			{
				try
				{
					if (_asyncResult == result)
					{
						// EndConnect throws if the connection failed, which moves the state to
						// Error instead of Connected.
						_socket.EndConnect(result);
						_asyncResult = null;

						_state = SocketState.Connected;

						Log(LogFlag.Info, "Socket [Connected]");
					}
				}
				catch (System.Net.Sockets.SocketException soex)
				{
					HandleSocketException(soex, "Exception thrown while establishing connection to host.");
				}
				catch (System.Exception ex)
				{
					HandleGeneralException(ex, "Exception thrown while establishing connection to host.");
				}
			}
		}

		/// <summary>
		/// Finishes the graceful close begun by CloseSocket, releasing the socket and returning to
		/// Closed so that Connect can be called again.
		/// </summary>
		private void CallbackDisconnect(System.IAsyncResult result)
		{
			Log(LogFlag.Info, "Socket Disconnected");

			lock (this)
			{
				try
				{
					_socket.EndDisconnect(result);
					_socket.Close();
					_socket = null;

					_state = SocketState.Closed;

					Log(LogFlag.Info, "Socket [Closed]");
				}
				catch (System.Net.Sockets.SocketException soex)
				{
					HandleSocketException(soex, "Exception thrown while trying to disconnect from host.");
				}
				catch (System.Exception ex)
				{
					HandleGeneralException(ex, "Exception thrown while trying to disconnect from host.");
				}
			}
		}

		private void CloseSocket()
		{
			try
			{
				// Only a Connected socket gets Shutdown and an asynchronous disconnect; any other
				// socket is closed immediately.
				if (null != _socket && _state == SocketState.Connected)
				{
					Log(LogFlag.Info, "Socket [Closing...]");

					_state = SocketState.Closing;
					_socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
					_socket.BeginDisconnect(false, new AsyncCallback(CallbackDisconnect), null);
				}
				else
				{
					if (null != _socket)
					{
						_socket.Close();
						_socket = null;
					}

					_state = SocketState.Closed;

					Log(LogFlag.Info, "Socket [Closed]");
				}
			}
			catch (System.Net.Sockets.SocketException soex)
			{
				HandleSocketException(soex, "Exception thrown while trying to close socket.");
			}
			catch (System.Exception ex)
			{
				HandleGeneralException(ex, "Exception thrown while trying to close socket.");
			}
		}

		/// <summary>
		/// Records the failure for errorCode and errorMessage: the context message comes first,
		/// then a newline and the exception's own text.
		/// </summary>
		private void HandleSocketException(System.Net.Sockets.SocketException socketException, string message)
		{
			_state = SocketState.Error;
			_errorCode = socketException.ErrorCode;
			_errorMessage = socketException.Message;

			if (!string.IsNullOrEmpty(message))
			{
				_errorMessage = message + Environment.NewLine + _errorMessage;
			}

			Log(LogFlag.Error, "Socket Exception:" + Environment.NewLine + _errorMessage);
		}

		/// <summary>
		/// Same as HandleSocketException, but errorCode becomes -1 to mark a failure that was not a
		/// SocketException.
		/// </summary>
		private void HandleGeneralException(System.Exception exception, string message)
		{
			_state = SocketState.Error;
			_errorCode = -1;
			_errorMessage = exception.Message;

			if (!string.IsNullOrEmpty(message))
			{
				_errorMessage = message + Environment.NewLine + _errorMessage;
			}

			Log(LogFlag.Error, "General Exception:" + Environment.NewLine + _errorMessage);
		}

		/// <summary>
		/// The same dataEncoding also decodes received bytes, so sent and received text share one
		/// encoding, UTF-8 by default.
		/// </summary>
		private byte[] EncodeString(string data)
		{
			switch (_dataEncoding)
			{
				case EncodingType.ASCII:
					return Encoding.ASCII.GetBytes(data);

				case EncodingType.Unicode:
					return Encoding.Unicode.GetBytes(data);

				case EncodingType.UTF32:
					return Encoding.UTF32.GetBytes(data);

				case EncodingType.UTF8:
					return Encoding.UTF8.GetBytes(data);

				case EncodingType.UTF7:
					return Encoding.UTF7.GetBytes(data);

				// Reached only for a value outside the enum, such as one cast from an integer;
				// SendData catches this as a general error.
				default:
					throw (new System.FormatException("Unsupported data encoding type (" + _dataEncoding + ")"));
			}
		}

		private string DecodeString(byte[] data, int count)
		{
			switch (_dataEncoding)
			{
				case EncodingType.ASCII:
					return Encoding.ASCII.GetString(data, 0, count);

				case EncodingType.Unicode:
					return Encoding.Unicode.GetString(data, 0, count);

				case EncodingType.UTF32:
					return Encoding.UTF32.GetString(data, 0, count);

				case EncodingType.UTF8:
					return Encoding.UTF8.GetString(data, 0, count);

				case EncodingType.UTF7:
					return Encoding.UTF7.GetString(data, 0, count);

				default:
					throw (new System.FormatException("Unsupported data encoding type (" + _dataEncoding + ")"));
			}
		}

		/// <summary>
		/// Each call passes a single level, so the three checks reduce to whether that level is
		/// enabled; for example, with Info|Error a Warning message is dropped. Lines carry the
		/// local short date and time and are appended as UTF-16.
		/// </summary>
		private void Log(LogFlag logType, string message)
		{
			if (null != _logFilepath)
			{
				if ((_logFlag & logType & LogFlag.Error) == LogFlag.Error)
				{
					File.AppendAllText(_logFilepath, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " " + "ERROR: " + message + Environment.NewLine, Encoding.Unicode);
				}
				else if ((_logFlag & logType & LogFlag.Warning) == LogFlag.Warning)
				{
					File.AppendAllText(_logFilepath, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " " + "WARNING: " + message + Environment.NewLine, Encoding.Unicode);
				}
				else if ((_logFlag & logType & LogFlag.Info) == LogFlag.Info)
				{
					File.AppendAllText(_logFilepath, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " " + "INFO: " + message + Environment.NewLine, Encoding.Unicode);
				}
			}
		}

		/// <summary>
		/// Dispose only calls Close, so a connected socket is disconnected asynchronously and may
		/// finish after Dispose returns.
		/// </summary>
		public void Dispose()
		{
			this.Close();
		}
	}
}
