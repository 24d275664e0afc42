using System;
namespace BRIRITOR.Network
{
	/// <summary>
	/// Summary description for NetworkMessageException.
	/// </summary>
	public class NetworkMessageException : Exception
	{
        /// <summary>
        /// Construct a new instance of this exception
        /// </summary>
		public NetworkMessageException()
		{
			
		}
	}
}
