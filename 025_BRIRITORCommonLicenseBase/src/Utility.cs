using System.Security.Cryptography;
using System.Text;

using Microsoft.Win32;

namespace BRIRITOR.Common.License.Base
{
	public class Utility
	{
		/// <summary>
		/// Chained MD5: each character is hashed together with the previous round's hex digest,
		/// starting from an empty key. Non-empty input always yields 32 lowercase hex characters;
		/// empty input returns an empty string, and null throws.
		/// </summary>
		public static string getHash(string str)
		{
			MD5 hasher = MD5.Create();
			StringBuilder builderHash = new StringBuilder();
			string key = "";

			for(int i=0; i<str.Length; i++)
			{
				// Character first, then the previous digest; swapping them changes every result.
				// Each char is encoded on its own, so the halves of a surrogate pair are hashed
				// separately.
				byte[] dataHashed = hasher.ComputeHash(Encoding.UTF8.GetBytes(str[i].ToString()+key));
		
				// Cleared so that key holds only this round's digest.
				builderHash.Length = 0;
				for (int j = 0; j < dataHashed.Length; j++)
				{
					// "x2" gives two lowercase digits per byte, 32 characters for MD5's 16 bytes.
					builderHash.Append(dataHashed[j].ToString("x2"));
				}
				key   = builderHash.ToString();
			}
			
			return key;
		}

        /// <summary>
        /// Reads under HKEY_LOCAL_MACHINE and returns null when either the path or the value is
        /// missing.
        /// </summary>
        public static string GetRegistryValue(string RegistryPath, string Key)
        {
            using (RegistryKey r = Registry.LocalMachine.OpenSubKey(RegistryPath, false))
            {
                if (r != null)
                {
                    return r.GetValue(Key)?.ToString();
                }
                else
                {
                    return null;
                }
            }        //Get and return on value in registry
        }

        /// <summary>
        /// When the path is missing nothing is written and the key is not created. A string
        /// argument is stored as a string value.
        /// </summary>
        public static void SetRegistryValue(string RegistryPath, string Key, string Value)
        {
            using (RegistryKey LM = Registry.LocalMachine.OpenSubKey(RegistryPath, true))
            {
                if (LM != null)
                {
                    LM.SetValue(Key, Value);
                }
            }       //Set a registry value to a key on the reg path
        }

        public static bool IsRegistryKeyExist(string registryPath)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath))
            {
                if (key != null)
                {
                    return true;
                }

                return false;
            }       //in IsRegistryKeyExist
        }

        //helper methods
        /// <summary>
        /// Renames the subkey.
        /// </summary>
        /// <param name="parentKey">Parent of the key to rename.</param>
        /// <param name="subKeyName">Name of the subkey to rename.</param>
        /// <param name="newSubKeyName">New name for the subkey.</param>
        /// <returns>A boolean indicating success or failure.</returns>
        public static bool RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {
            // The copy finishes before the delete, so a copy that throws leaves the original in
            // place. Returns true or throws, never false.
            CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);
            return true;
        }

        /// <summary>
        /// Copy a registry key.
        /// </summary>
        /// <param name="parentKey">The parent key.</param>
        /// <param name="keyNameToCopy">Key name to copy.</param>
        /// <param name="newKeyName">New key name.</param>
        /// <returns>A boolean that indicates success or failure.</returns>
        public static bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            //Create new key
            using (RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName))
            {
                //Open the sourceKey we are copying from
                using (RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy))
                {
                    // sourceKey is null when keyNameToCopy does not exist; by then the destination
                    // key has already been created.
                    RecurseCopyKey(sourceKey, destinationKey);
                    return true;
                }
            }
        }

        /// <summary>
        /// Recurisvely copy a key.
        /// </summary>
        /// <param name="sourceKey">Source to copy from.</param>
        /// <param name="destinationKey">Key to write to.</param>
        private static void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            //copy all the values
            foreach (string valueName in sourceKey.GetValueNames())
            {
                object objValue = sourceKey.GetValue(valueName);
                // The value kind is copied too, so DWORD, binary and multi-string values keep
                // their type instead of having it inferred.
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            //For Each subKey 
            //Create a new subKey on destinationKey 
            //Callyourself
            //http://support.microsoft.com/kb/312886/
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                // Source subkeys are opened read-only. Recursion goes as deep as the source tree.
                using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName))
                {
                    using (RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName))
                    {
                        RecurseCopyKey(sourceSubKey, destSubKey);
                    }
                }
            }
        }
    }
}
