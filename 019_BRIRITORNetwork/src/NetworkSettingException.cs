using System;
namespace BRIRITOR.Network
{
	/// <summary>
	/// Thrown by ConfigurateManager.OpenKey when the configuration file cannot be read.
	/// </summary>
	public class NetworkSettingException : Exception
	{
		public NetworkSettingException()
		{
		}
	}
}
