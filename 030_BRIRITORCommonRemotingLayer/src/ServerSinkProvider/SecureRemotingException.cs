/*
 * Exception type that carries only a message, for secure remoting failures.
 */
using System;

namespace BRIRITOR.Common.RemotingLayer.ServerSinkProvider
{
	public class SecureRemotingException : System.Exception
	{
		public SecureRemotingException(string message)
			: base(message)
		{
		}
	}
}
