/*
 * Serializable holder for a symmetric cipher's key and IV bytes.
 */
using System;

namespace BRIRITOR.Common.RemotingLayer.ServerSinkProvider
{
	[Serializable()]
	public class SymmetricAlgorithmParams
	{
		public byte[] Key;
		public byte[] IV;
	}
}
