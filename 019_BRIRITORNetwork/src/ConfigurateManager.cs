using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BRIRITOR.Network
{
	/// <summary>
	/// Reads and updates key values in the appSettings section of a configuration file.
	/// </summary>
	class ConfigurateManager
	{

		#region Variable Definition
		/// <summary>
		/// Error Message
		/// </summary>
		private string ErrorMessage = null;


		/// <summary>
		/// Xml document
		/// </summary>
		XmlDocument	xmlDoc = new XmlDocument { XmlResolver = null };

		
		/// <summary>
		/// configurate file location
		/// </summary>
		private string ConfigurateFilePath = "";


		#endregion Variable Definition

		#region Method Definition

		/// <summary>
		/// The path is not checked here, only later by VerifyFile on each read or update.
		/// </summary>
		public void SetConfigurePath( string fileName ) 
		{
			ConfigurateFilePath = fileName;
		}

		/// <summary>
		/// configurate file security check
		/// </summary>
		/// <param name="fileName">file name</param>
		/// <returns>if true</returns>
		private bool VerifyFile(string fileName)
		{
			if(fileName == "")
			{
				ErrorHandler("Configuration file path is empty");
				return false;
			}

			// A null path also ends here, because File.Exists returns false for null.
			if(false == File.Exists(fileName))
			{
				ErrorHandler("Configuration file is not found");
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Open key value in a configurate file 
		/// </summary>
		/// <param name="keyName">Key name</param>
		/// <returns>keyname's value</returns>
		public string OpenKey( string keyName )
		{
			
			//keyname's value
			string value = "";

			//a falg to check if specific keyname value exists
			bool keyNameExists = false;

			try
			{
				// An empty return can mean either a failed check or an empty stored value, so
				// callers should check GetErrorMessage.
				if(VerifyFile(ConfigurateFilePath) == false) return "";
			
				xmlDoc.Load(ConfigurateFilePath);
			    
				//search the appsetting node
				XmlNode node = xmlDoc.SelectSingleNode("configuration/appSettings");

				foreach(XmlNode keysNode in node.ChildNodes)
				{
					if( keysNode.Attributes == null || keysNode.Attributes["key"] == null ) continue;
					if( keysNode.Attributes["key"].Value == keyName )
					{
						value = keysNode.Attributes["value"].Value.ToString();	
						keyNameExists = true;
						// When a key appears more than once, the first entry's value is returned.
						break;
					}
				}

				if(keyNameExists == false)
				{
					ErrorHandler("key " + keyName + " does not exist in the configuration file");
				}
			}
			catch(Exception)
			{
				// Any failure here, such as malformed XML or a missing appSettings section,
				// surfaces as NetworkSettingException, and ErrorMessage is left unchanged.
				throw new NetworkSettingException();
			}
			return value;
		}

		/// <summary>
		/// Update key value 
		/// </summary>
		/// <param name="strKey">Key</param>
		/// <param name="newValue">key's new value</param>
		/// <returns>1 on success, 0 on failure</returns>
		public int UpdateKey(string strKey, string newValue)
		{
			
			//success or failure to save a new key value into configuration file
			int	iRet = 0;
			
			try
			{
				if(VerifyFile(ConfigurateFilePath) == false)	return 0;

				if(KeyExists(strKey) == false)
				{
					ErrorHandler("key " + strKey + " does not exist in the configuration file");
					return 0;
				}

				// The document is reloaded from disk so the edit applies to the file's current
				// contents.
				xmlDoc.Load(ConfigurateFilePath);

				//search the appsetting node
				XmlNode node = xmlDoc.SelectSingleNode("configuration/appSettings");

				// Every entry with a matching key is updated, so duplicates all receive newValue.
				foreach(XmlNode keysNode in node)
				{
					if(keysNode.Attributes == null || keysNode.Attributes["key"] == null) continue;
					if(keysNode.Attributes["key"].Value == strKey)
						keysNode.Attributes["value"].Value = newValue;
				}

				// Save overwrites the file at the same path.
				xmlDoc.Save(ConfigurateFilePath);
				iRet = 1;						
			}
			catch(Exception ex)
			{
				// Unlike OpenKey, this method reports exceptions through ErrorMessage and returns
				// 0 instead of throwing.
				ErrorHandler(ex.Message);
			}
			
			return iRet;
		}

		/// <summary>
		/// in order to make sure the specific key value exists in the configurate file
		/// </summary>
		/// <param name="strKey">key name</param>
		/// <returns>if true then exists</returns>
		private bool KeyExists(string strKey)
		{
			xmlDoc.Load(ConfigurateFilePath);

			//search the appsetting node
			XmlNode node = xmlDoc.SelectSingleNode("configuration/appSettings");

			foreach(XmlNode keysNode in node)
			{
				if(keysNode.Attributes == null || keysNode.Attributes["key"] == null) continue;
				if(keysNode.Attributes["key"].Value == strKey)
					return true;
			}
			return false;
		}

		/// <summary>
		/// save error messages
		/// </summary>
		/// <param name="errMessage"> error message</param>
		private void ErrorHandler(string errMessage)
		{			
			ErrorMessage = errMessage;
		}

		#endregion Method Definition

		#region Constructor and Deconstructor

		public ConfigurateManager()
		{
		}
		#endregion Constructor and Deconstructor

		/// <summary>
		/// return the error message
		/// </summary>
		/// <returns> error message</returns>
		public string GetErrorMessage()
		{			
			// Holds the most recent error only. It is null if no error has occurred, and
			// successful calls never clear it.
			return ErrorMessage;
		}
	}
}
