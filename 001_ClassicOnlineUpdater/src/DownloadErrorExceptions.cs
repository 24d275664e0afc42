/*
 * Wraps a download failure and reuses the inner exception's message as its own.
 */
using System;

namespace ClassicOnlineUpdater
{
	public class DownloadErrorExceptions : Exception
	{
		public DownloadErrorExceptions(System.Exception innerException)
			: base (innerException.Message, innerException)
		{
		}
	}
}
