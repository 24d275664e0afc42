/*
 * Keeps this machine's licenses and mobile license keys in one static LicenseContainer that every
 * instance shares, and syncs them with a license server through CommunicanManager. The static
 * constructor first runs a challenge-response check against a native DLL. It then builds the
 * container from a fresh GUID and from hardware keys derived from the processor ID and the
 * baseboard serial number. Instance methods lock the shared container around each read or write.
 * Online calls send a request, let the license object turn the JSON reply into a result code, and
 * then add or remove the local entry depending on that code. Registered mobile keys are stored as
 * *.pmlkey JSON files, and ForEachRegisteredMoKey converts older plain-text key files as it
 * enumerates them.
 */
using Jayrock.Json;
using Jayrock.Json.Conversion;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using BRIRITOR.Common.License.Base;
using BRIRITOR.Common.LicenseUtils;
using BRIRITOR.Phoenix.License;

namespace BRIRITOR.Common.License
{
	public class LicenseManager
	{
		/// <summary>
		/// Result codes for local container operations. The online methods also return these as int
		/// next to the server's own codes, so a caller sees both kinds through one int.
		/// </summary>
		public enum ErrNo
		{
			NoError,
			LicenseNotFound = -1,
			FailedAccessContainer = -1001,
			FailedVerifyLicenseCode = -1002,
			CorruptedLicenseInfo = -1003
		}

		public delegate void LicenseRemovedCallback(string licenseId);

		/// <summary>
		/// Visitor used by ForEachRegisteredMoKey; it receives the file path and the parsed
		/// properties, and returning false stops the enumeration.
		/// </summary>
		private delegate bool RegisteredMoKeyCallback(string filepath, PropertySetV1 moProp);

		/// <summary>
		/// Short hardware key built from the processor ID hash. Null means PrepareHWKey has not run
		/// yet; once set, it is never replaced for the rest of the process.
		/// </summary>
		private static string _cachedHardwareKey;

		/// <summary>
		/// Short key built the same way, but from the processor ID joined to itself; AddLicense and
		/// UpdateLicense verify license codes against this one.
		/// </summary>
		private static string _cachedHardwareKeyB;

		/// <summary>
		/// Long key that combines the processor ID hash with the baseboard serial hash.
		/// </summary>
		private static string _cachedLongHardwareKey;

		/// <summary>
		/// Long key that hashes the raw processor ID and serial text together; the mobile license
		/// secure, cache and release calls use it.
		/// </summary>
		private static string _cachedLongHardwareKey2;

		/// <summary>
		/// Per-instance callback, called only after RemoveLicense succeeds.
		/// </summary>
		private LicenseRemovedCallback _licenseRemovedCallback;

		/// <summary>
		/// Shared by all instances and used as the lock object for every container access; it is
		/// assigned once, in the static constructor.
		/// </summary>
		private static LicenseContainer _licenseContainer;

		/// <summary>
		/// Native entry point that returns a pointer to a UTF-16 answer for the given challenge;
		/// VerifyDlls compares that answer with its own computation.
		/// </summary>
		[DllImport("BRIRITOR.Common.Win32Utils.dll", EntryPoint = "DllIdentification", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr DllIdentificationPtr(string challengeKey);

		[DllImport("BRIRITOR.Common.Win32Utils.dll", EntryPoint = "GetWin32ProcessorId", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr GetWin32ProcessorIdPtr();

		/// <summary>
		/// An exception thrown here becomes a TypeInitializationException on first use of the
		/// class, and after that the type cannot be used at all in this process.
		/// </summary>
		static LicenseManager()
		{
			if (!VerifyDlls()) throw new Exception("Integrity of some dependent dll has been tampered. Please re-install the product to resolve this problem.");
			// Arguments are evaluated left to right, so GetHWKey runs PrepareHWKey, which fills
			// all four caches; GetHWKeyB and GetLHWKey then just return cached values.
			_licenseContainer = new LicenseContainer(GenerateSII(), GetHWKey(), GetHWKeyB(), GetLHWKey());
		}

		public LicenseManager()
		{
		}

		public LicenseManager(LicenseRemovedCallback licenseRemovedCallback)
		{
			_licenseRemovedCallback = licenseRemovedCallback;
		}

		/// <summary>
		/// Marshal.PtrToStringUni reads a null-terminated UTF-16 string from the native pointer.
		/// </summary>
		private static string DllIdentification(string challengeKey)
		{
			return Marshal.PtrToStringUni(DllIdentificationPtr(challengeKey));
		}

		private static string GetWin32ProcessorId()
		{
			return Marshal.PtrToStringUni(GetWin32ProcessorIdPtr());
		}

		/// <summary>
		/// Sends a random GUID to the native DLL as a challenge and computes the expected answer
		/// locally from the same GUID. The check passes only if both hex strings are exactly equal,
		/// using ordinal comparison that is case-sensitive.
		/// </summary>
		private static bool VerifyDlls()
		{
			string str = Guid.NewGuid().ToString();
			// Number of guid charactor chunks between model characters
			string str2 = "";
			// The first GUID character is a hex digit, so its code point mod 4 plus 4 gives a run
			// length from 4 to 7. For example, '3' (code 51) gives 51 % 4 + 4 = 7.
			int iStackCount = Convert.ToInt32(str[0]) % 4 + 4;
			int iCounter = 0;
			int iModelChar = (int)' ';
			int iGuidCnt = 0;
			// Copies the GUID in runs of iStackCount characters and inserts one filler character
			// after each full run. The fillers start at space and increase by one, wrapping back
			// to space after 'z'. With run length 7, the 36 GUID characters get fillers after
			// positions 7, 14, 21, 28 and 35, for 41 characters in total. No filler follows the
			// final run, because the loop ends when the GUID runs out.
			while (iGuidCnt < str.Length) {
				if (iCounter >= iStackCount) {
					str2 += ((char)iModelChar).ToString();
					if (((iModelChar += 1) > 0x7a)) iModelChar = (int)' ';
					iCounter = 0;
				} else {
					str2 += str[iGuidCnt++].ToString();
					iCounter++;
				}
			}
			// MD5 over the UTF-16 bytes of the interleaved string yields 16 bytes.
			byte[] baData = System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.Unicode.GetBytes(str2));
			ushort usLast = BitConverter.ToUInt16(baData, 0);
			ushort usCurrent;
			// Mixes the hash in place. Each step adds the previous 16-bit pair to the pair
			// starting one byte later and writes the sum back at position i. Because the writes
			// overlap, bytes 0 to 13 end up holding low bytes of sums, byte 14 holds the high byte
			// of the last sum, and byte 15 keeps its MD5 value. Sums wrap to 16 bits under the
			// default unchecked context.
			for (int i = 0; i < 14; ++i) {
				usCurrent = BitConverter.ToUInt16(baData, i + 1);
				byte[] baTemp = BitConverter.GetBytes((Int16)(usLast + usCurrent));
				baData[i] =  baTemp[0];
				baData[i + 1] = baTemp[1];
				usLast = usCurrent;
			}
			// Two uppercase hex digits per byte give a 32-character answer, so the native side
			// must also answer in uppercase.
			StringBuilder sb = new StringBuilder();
			foreach (byte bChar in baData)
				sb.Append(bChar.ToString("X2"));
			return DllIdentification(str) == sb.ToString();
		}

		/// <summary>
		/// Computes all hardware-derived values in one pass. Each cache is filled only while it is
		/// still null, so later calls recompute the hashes but leave the first results in place.
		/// </summary>
		private static void PrepareHWKey()
		{
			string hWKey = GetWin32ProcessorId();
			string str2;
			try
			{
				// A failed or missing baseboard serial is replaced by a fixed marker string, so
				// the long keys still form; they just no longer depend on the board.
				Hashtable hashtable = new SystemManagementBios().GetBaseboardInfo();
				str2 = (hashtable.ContainsKey("SerialNumber") && hashtable["SerialNumber"] != null) ? ((hashtable["SerialNumber"].ToString())) : "NTFound";
			}
			catch
			{
				str2 = "Failed";
			}
			string hash = Utility.getHash(hWKey);
			string hashB = Utility.getHash(hWKey + "|" + hWKey);
			string hashC = Utility.getHash(str2);
			if (_cachedHardwareKey == null)
			{
				// Format the key to 10 chars
				char[] hash2 = hash.ToCharArray();
				var eleHashKey = new StringBuilder();
				for (var i = 1; i <= 10; ++i) {
					if (hash2.Length > i * 3) eleHashKey.Append(hash2[i * 3]);
				}
				_cachedHardwareKey = eleHashKey.ToString();
			}
			if (_cachedHardwareKeyB == null)
			{
				// Format the key to 10 chars
				char[] hash2 = hashB.ToCharArray();
				var eleHashKey = new StringBuilder();
				for (var i = 1; i <= 10; ++i) {
					if (hash2.Length > i * 3) eleHashKey.Append(hash2[i * 3]);
				}
				_cachedHardwareKeyB = eleHashKey.ToString();
			}
			if (_cachedLongHardwareKey == null) {
				// Hashes the processor hash together with the baseboard hash, so a change to
				// either part changes this key.
				_cachedLongHardwareKey = Utility.getHash(hash + hashC);
			}
			if (_cachedLongHardwareKey2 == null) {
				_cachedLongHardwareKey2 = Utility.getHash(hWKey + str2);
			}
		}

		/// <summary>
		/// The public getters fall back to PrepareHWKey only when their cache is null, which after
		/// the static constructor has run does not happen for the short key or the long key.
		/// </summary>
		public static string GetHWKey()
		{
			if (_cachedHardwareKey == null) {
				PrepareHWKey();
			}
			return _cachedHardwareKey;
		}

		public static string GetHWKeyB()
		{
			if (_cachedHardwareKeyB == null) {
				PrepareHWKey();
			}
			return _cachedHardwareKeyB;
		}

		private static string GetLHWKey()
		{
			if (_cachedLongHardwareKey == null) {
				PrepareHWKey();
			}
			return _cachedLongHardwareKey;
		}

		private static string GetLHWKey2()
		{
			if (_cachedLongHardwareKey2 == null) {
				PrepareHWKey();
			}
			return _cachedLongHardwareKey2;
		}

		/// <summary>
		/// Returns a new GUID on every call. It serves as the container's session identifier and as
		/// the serial number of demo licenses.
		/// </summary>
		private static string GenerateSII()
		{
			return Guid.NewGuid().ToString();
		}

		public bool CreateContainer()
		{
			lock (_licenseContainer) return _licenseContainer.CreateContainer();
		}

		/// <summary>
		/// Removes derived license items that have no product code, and demo items whose product
		/// family has a superset list longer than one entry or no map entry at all. Non-demo items
		/// are kept, as are items whose family list has exactly one entry and items that are not of
		/// the derived type. Any error ends the cleanup silently, so removal may be partial. The
		/// removed-license callback is not called.
		/// </summary>
		public void CleanUpContainer()
		{
			try
			{
				lock (_licenseContainer)
				{
					List<PhoenixLicenseItem> list = new List<PhoenixLicenseItem>();
					foreach (LicenseItemBase licenseItem in _licenseContainer.GetLicenseItems())
					{
						PhoenixLicenseItem phoenixLicenseItem = licenseItem as PhoenixLicenseItem;
						if (phoenixLicenseItem != null)
						{
							if (!string.IsNullOrEmpty(phoenixLicenseItem.ProductCode))
							{
								if (!phoenixLicenseItem.IsDemoLicense())
								{
									continue;
								}
								try
                                {
									ProductSku.Family family = ProductSku.ProductFamilyMap[phoenixLicenseItem.ProductCode];
									// If either map lookup throws, the empty catch falls through
									// and the item is queued for removal.
									if (ProductSku.SupersetFamilyMap[family].Length == 1)
									{
										continue;
									}
								}
								catch
								{
								}
							}
							list.Add(phoenixLicenseItem);
						}
					}
					// Removal happens in a second pass, after the item enumeration has finished.
					foreach (PhoenixLicenseItem item in list)
					{
						_licenseContainer.RemoveLicense(item.LicenseID);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// The license code is checked against the B hardware key before the lock is taken, so a
		/// license bound to another machine never reaches the container.
		/// </summary>
		public ErrNo AddLicense(LicenseBase license)
		{
			if (!license.VerifyLicenseCode(GetHWKeyB()))
			{
				return ErrNo.FailedVerifyLicenseCode;
			}
			lock (_licenseContainer)
			{
				LicenseItemBase licenseItemBase = license.GetLicenseItemBase();
				if (!_licenseContainer.AddLicense(licenseItemBase))
				{
					return ErrNo.FailedAccessContainer;
				}
			}
			return ErrNo.NoError;
		}

		/// <summary>
		/// The callback runs after the lock is released and only when the container reports
		/// success.
		/// </summary>
		public ErrNo RemoveLicense(string licenseId)
		{
			lock (_licenseContainer)
			{
				if (!_licenseContainer.RemoveLicense(licenseId))
				{
					return ErrNo.FailedAccessContainer;
				}
			}
			if (_licenseRemovedCallback != null)
			{
				_licenseRemovedCallback(licenseId);
			}
			return ErrNo.NoError;
		}

		public MobileLicenseGroup AddMobileLicenseGroup(MobileLicenseGroup mlg)
		{
			lock (_licenseContainer)
			{
				if (_licenseContainer.AddMobileLicenseGroup(mlg))
				{
					return mlg;
				}
			}
			return null;
		}

		/// <summary>
		/// On success this returns a new group rebuilt from the removed group's product code,
		/// serial and hardware key, not the argument itself. The cast runs after the removal, so a
		/// group of another type is still removed before the cast throws.
		/// </summary>
		public MobileLicenseGroup RemoveMobileLicenseGroup(MobileLicenseGroup mlg)
		{
			lock (_licenseContainer)
			{
				if (_licenseContainer.RemoveMobileLicenseGroup(mlg))
				{
					PhoenixMobileLicenseGroup phoenixMobileLicenseGroup = (PhoenixMobileLicenseGroup)mlg;
					return new PhoenixMobileLicenseGroup(phoenixMobileLicenseGroup.ProductCode, phoenixMobileLicenseGroup.Sno, phoenixMobileLicenseGroup.HwKey);
				}
			}
			return null;
		}

		/// <summary>
		/// Does the same as AddLicense but collapses failed verification and container failure into
		/// a single false.
		/// </summary>
		public bool UpdateLicense(LicenseBase license)
		{
			bool result;
			if(license.VerifyLicenseCode(GetHWKeyB()))
			{
				LicenseItemBase licenseItemBase = license.GetLicenseItemBase();
				lock (_licenseContainer)
				{
					result = _licenseContainer.AddLicense(licenseItemBase);
				}
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Both a null lookup result and a FileNotFoundException surface as
		/// LicenseNotFoundException; any other exception propagates unchanged.
		/// </summary>
		public LicenseItemBase GetLicenseItem(string licenseId)
		{
			try
			{
				lock (_licenseContainer)
				{
					LicenseItemBase licenseItem = _licenseContainer.GetLicenseItem(licenseId);
					if (licenseItem == null)
					{
						throw new LicenseNotFoundException();
					}
					return licenseItem;
				}
			}
			catch (FileNotFoundException)
			{
				throw new LicenseNotFoundException();
			}
		}

		public List<LicenseItemBase> GetAllProductLicenseItem()
		{
			try
			{
				lock (_licenseContainer)
				{
					List<LicenseItemBase> licenseItems = _licenseContainer.GetLicenseItems();
					if (licenseItems == null)
					{
						throw new LicenseNotFoundException();
					}
					return licenseItems;
				}
			}
			catch (FileNotFoundException)
			{
				throw new LicenseNotFoundException();
			}
		}

		/// <summary>
		/// Unlike the product license lookup, a null list here gives an empty list, not an
		/// exception.
		/// </summary>
		public List<MobileLicenseGroup> GetAllMobileLicenseGroup()
		{
			try
			{
				lock (_licenseContainer)
				{
					List<MobileLicenseGroup> mobileLicenseGroups = _licenseContainer.GetMobileLicenseGroups();
					if (mobileLicenseGroups == null)
					{
						return new List<MobileLicenseGroup>();
					}
					return mobileLicenseGroups;
				}
			}
			catch (FileNotFoundException)
			{
				throw new LicenseNotFoundException();
			}
		}

		public string GetLicenseContent()
		{
			lock (_licenseContainer)
			{
				return _licenseContainer.GetXML().InnerXml;
			}
		}

		/// <summary>
		/// Reads the license ID again after InitByResultFromLS because the server reply can change
		/// the license item. A non-negative code adds the license locally, -1 removes the local
		/// copy, and any other negative code leaves the container untouched. If the local add
		/// fails, the ErrNo value is returned in place of the server code.
		/// </summary>
		public int ActivateUpgradeOnline(LicenseBase license)
		{
			string text = license.GetLicenseItemBase().LicenseID.NullToEmpty();
			Logger.LogInfo("LicenseManager", $"Upgrade License [{text}]...");
			string infoFrom = CommunicanManager.GetInfoFrom(license.GetOnlineActivateUpgradeURL(), license.GetActivateUpgradeParam());
			int num = license.InitByResultFromLS(infoFrom);
			text = license.GetLicenseItemBase().LicenseID.NullToEmpty();
			if (num >= 0)
			{
				ErrNo errNo = AddLicense(license);
				if (errNo != 0)
				{
					Logger.LogError("LicenseManager", "Upgrade License: Failed adding new license [" + text + "] (Err:" + ((int)errNo).ToString() + ")");
					return (int)errNo;
				}
				Logger.LogInfo("LicenseManager", "Upgrade License: License upgraded successfully [" + text + "]");
			}
			else if (num == -1)
			{
				Logger.LogInfo("LicenseManager", "Upgrade License: Removing license [" + text + "] because it is not found in License Central");
				RemoveLicense(text);
			}
			Logger.LogInfo("LicenseManager", "Upgrade License done (code:" + num + ")");
			return num;
		}

		public int ActivateLicenseOnline(LicenseBase license)
		{
			return ActivateLicenseOnline(license, "");
		}

		/// <summary>
		/// Follows the same result handling as ActivateUpgradeOnline but uses the activation URL
		/// and parameters, which carry the optional consultant ID.
		/// </summary>
		public int ActivateLicenseOnline(LicenseBase license, string technicalConsultantId)
		{
			string text = license.GetLicenseItemBase().LicenseID.NullToEmpty();
			Logger.LogInfo("LicenseManager", $"Activate License [{text}]...");
			string infoFrom = CommunicanManager.GetInfoFrom(license.GetOnlineActivationURL(), license.GetActivationParam(technicalConsultantId));
			int num = license.InitByResultFromLS(infoFrom);
			text = license.GetLicenseItemBase().LicenseID.NullToEmpty();
			if (num >= 0)
			{
				ErrNo errNo = AddLicense(license);
				if (errNo != 0)
				{
					Logger.LogError("LicenseManager", "Activate License: Failed adding new license [" + text + "] (Err:" + ((int)errNo).ToString() + ")");
					return (int)errNo;
				}
				Logger.LogInfo("LicenseManager", "Activate License: License activated successfully [" + text + "]");
			}
			else if (num == -1)
			{
				Logger.LogInfo("LicenseManager", "Activate License: Removing license [" + text + "] because it is not found in License Central");
				RemoveLicense(text);
			}
			Logger.LogInfo("LicenseManager", "Activate License done (code:" + num + ")");
			return num;
		}

		/// <summary>
		/// Removes the local license when the server succeeds, and also when it returns -1. In the
		/// -1 case the method returns 0, so deactivating a license the server does not know counts
		/// as success. Other negative codes leave the local license in place.
		/// </summary>
		public int DeactivateLicenseOnline(LicenseBase license)
		{
			string text = license.GetLicenseItemBase().LicenseID.NullToEmpty();
			Logger.LogInfo("LicenseManager", $"Deactivate License [{text}]...");
			string infoFrom = CommunicanManager.GetInfoFrom(license.GetOnlineDeactivationURL(), license.GetDeactivationParam());
			int num = license.InitByResultFromLS(infoFrom);
			text = license.GetLicenseItemBase().LicenseID.NullToEmpty();
			if (num >= 0 || num == -1)
			{
				ErrNo errNo = RemoveLicense(text);
				if (errNo != 0)
				{
					Logger.LogError("LicenseManager", "Deactivate License: Failed to remove license [" + text + "] (Err:" + ((int)errNo).ToString() + ")");
					return (int)errNo;
				}
				if (num == -1)
				{
					Logger.LogInfo("LicenseManager", "Deactivate License done (code:" + num + ")");
					return 0;
				}
			}
			Logger.LogInfo("LicenseManager", "Deactivate License done (code:" + num + ")");
			return num;
		}

		public int GetLicenseOnline(LicenseBase license, out PhoenixMobileLicenseGroup mlg)
		{
			return GetLicenseOnline(license, out mlg, string.Empty);
		}

		/// <summary>
		/// Never changes the container. On a non-negative code it also tries to build a mobile
		/// license group from the same reply. mlg ends up null if the license is not of the derived
		/// type, if the group parse returns a negative value, or if anything in between throws.
		/// </summary>
		public int GetLicenseOnline(LicenseBase license, out PhoenixMobileLicenseGroup mlg, string callFrom)
		{
			string text = license.GetLicenseItemBase().LicenseID.NullToEmpty();
			Logger.LogInfo("LicenseManager", $"Get License Online [{text}]...");
			string infoFrom = CommunicanManager.GetInfoFrom(license.GetOnlineLicenseURL(), license.GetLicenseParam(callFrom));
			int num = license.InitByResultFromLS(infoFrom);
			text = license.GetLicenseItemBase().LicenseID.NullToEmpty();
			if (num >= 0)
			{
				try
				{
					PhoenixLicense phoenixLicense = (PhoenixLicense)license;
					mlg = new PhoenixMobileLicenseGroup(phoenixLicense.ProductCode, phoenixLicense.SNO, GetHWKey());
					if (mlg.InitFromLicenseCentralResult(infoFrom) < 0)
					{
						mlg = null;
					}
				}
				catch
				{
					mlg = null;
				}
				Logger.LogInfo("LicenseManager", "Get License Online done (code:" + num + ")");
				return num;
			}
			if (num == -1)
			{
				Logger.LogInfo("LicenseManager", "Get License Online: Ignoring server result [" + text + "] because it is not found in License Central");
			}
			mlg = null;
			Logger.LogInfo("LicenseManager", "Get License Online done (code:" + num + ")");
			return num;
		}

		/// <summary>
		/// The server reply is ignored; only exceptions from the request reach the caller.
		/// </summary>
		public void UpdateLicenseAppVersion(LicenseBase license, string version)
		{
			string text = license.GetLicenseItemBase().LicenseID.NullToEmpty();
			Logger.LogInfo("LicenseManager", "Updating application version (" + version + ") [" + text + "]");
			CommunicanManager.GetInfoFrom(license.GetOnlineUpdateAppVersionURL(), license.GetUpdateAppVersionParam(version));
		}

		/// <summary>
		/// Returns null when the local add fails or when the container file cannot be found; any
		/// other exception propagates.
		/// </summary>
		public LicenseItemBase CreateDemoLicense(int noOfUsers, string productCode)
		{
			try
			{
				PhoenixLicense phoenixLicense = CreateLocalLicenseFile(noOfUsers, productCode);
				if (AddLicense(phoenixLicense) == ErrNo.NoError)
				{
					return phoenixLicense.GetLicenseItemBase();
				}
			}
			catch (FileNotFoundException)
			{
			}
			return null;
		}

		/// <summary>
		/// Builds a demo license bound to the short hardware key, with a new GUID as serial number
		/// and an end date 14 days ahead. The end date enters the license code as zero-padded
		/// year-month-day text, for example month 3 and day 5 become "03" and "05".
		/// </summary>
		private PhoenixLicense CreateLocalLicenseFile(int noOfUsers, string productCode)
		{
			string sNO = GenerateSII();
			string hWKey = GetHWKey();
			string lHWKey = GetLHWKey();
			DateTime dateTime = DateTime.Now.AddDays(14.0);
			Console.WriteLine("1. Create License: Before new LicenseContainer");
			PhoenixLicense phoenixLicense = new PhoenixLicense
			{
				ActivationCode = "aaa",
				NumberOfUsers = noOfUsers,
				SageCoverEndDate = dateTime,
				SNO = sNO,
				HWKey = hWKey,
				ProductCode = productCode
			};
			phoenixLicense.LicenseCode = PhoenixLicense.GenerateLicenseCode(sNO, hWKey, $"{dateTime.Year:d04}-{dateTime.Month:d02}-{dateTime.Day:d02}", "1", productCode, "", "");
			// Creates the container file if it is missing, so the caller's AddLicense has
			// somewhere to store the license.
			if (!File.Exists(LicenseContainer.GetContainerFilePath()))
			{
				Console.Write("2. Create License: License File not found:" + LicenseContainer.GetContainerFilePath());
				lock (_licenseContainer)
				{
					_licenseContainer.CreateContainer();
				}
			}
			return phoenixLicense;
		}

		/// <summary>
		/// A 404 from the server returns -1 in place of a duration, and every other web error is
		/// rethrown. A negative result in the reply throws MobileLicenseException from the parser,
		/// and this method does not catch it.
		/// </summary>
		public int GetMobileLicenseMaxDuration(LicenseBase license)
		{
			try
			{
				PhoenixLicense phoenixLicense = (PhoenixLicense)license;
				PhoenixMobileLicenseGroup phoenixMobileLicenseGroup = new PhoenixMobileLicenseGroup(phoenixLicense.ProductCode, phoenixLicense.SNO, GetHWKey());
				string resultString = CommunicanManager.GetInfoFrom(phoenixMobileLicenseGroup.GetCheckoutMaxDurationURL(), phoenixMobileLicenseGroup.GetCheckoutMaxDurationParam());
				return GetMobileLicenseMaxDurationFromServerReplyMessage(resultString);
			}
			catch (WebException ex)
			{
				if (ex.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse httpWebResponse = ex.Response as HttpWebResponse;
					if (httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.NotFound)
					{
						return -1;
					}
				}
				HandleMobileLicenseRequestWebException(ex);
				throw;
			}
		}

		/// <summary>
		/// Check-out takes two round trips: the first request returns a mobile key, and the second
		/// confirms it. If the confirmation parses to a negative code, the key is checked back in
		/// as a best effort, and then the server message, or a default message, is thrown. Only a
		/// confirmed group is stored locally.
		/// </summary>
		public string CheckoutMobileLicense(LicenseBase license, int validDuration, string reason)
		{
			try
			{
				PhoenixLicense phoenixLicense = (PhoenixLicense)license;
				PhoenixMobileLicenseGroup phoenixMobileLicenseGroup = new PhoenixMobileLicenseGroup(phoenixLicense.ProductCode, phoenixLicense.SNO, GetHWKey());
				string resultString = CommunicanManager.GetInfoFrom(phoenixMobileLicenseGroup.RequestCheckoutURL(), phoenixMobileLicenseGroup.RequestCheckoutParam(validDuration, reason));
				string mobileKeyFromServerReplyMessage = GetMobileKeyFromServerReplyMessage(resultString);
				resultString = CommunicanManager.GetInfoFrom(phoenixMobileLicenseGroup.ConfirmCheckoutURL(), phoenixMobileLicenseGroup.ConfirmCheckoutParam(mobileKeyFromServerReplyMessage));
				int num = phoenixMobileLicenseGroup.InitFromLicenseCentralResult(resultString);
				if (num < 0)
				{
					try
					{
						CheckinMobileLicense(mobileKeyFromServerReplyMessage, phoenixLicense.ProductCode, phoenixLicense.SNO);
					}
					catch
					{
					}
					if (string.IsNullOrEmpty(phoenixMobileLicenseGroup.Message))
					{
						throw new MobileLicenseException("Failed to received Mobile License Key check-out confirmation from License Central.", num);
					}
					throw new MobileLicenseException(phoenixMobileLicenseGroup.Message, num);
				}
				lock (_licenseContainer)
				{
					_licenseContainer.AddMobileLicenseGroup(phoenixMobileLicenseGroup);
				}
				return mobileKeyFromServerReplyMessage;
			}
			catch (WebException ex)
			{
				HandleMobileLicenseRequestWebException(ex);
				throw;
			}
		}

		/// <summary>
		/// The MobileLicenseException thrown for a negative check-in result is caught by this
		/// method's own handler. For error -2 it takes a recovery path and returns normally. Every
		/// other code is rethrown.
		/// </summary>
		public void CheckinMobileLicense(string moKey, string productCode, string sno)
		{
			try
			{
				PhoenixMobileLicenseGroup phoenixMobileLicenseGroup = new PhoenixMobileLicenseGroup(productCode, sno, GetHWKey());
				string resultString = CommunicanManager.GetInfoFrom(phoenixMobileLicenseGroup.RequestCheckinURL(), phoenixMobileLicenseGroup.RequestCheckinParam(moKey));
				int num = phoenixMobileLicenseGroup.InitFromLicenseCentralResult(resultString);
				if (num < 0)
				{
					if (string.IsNullOrEmpty(phoenixMobileLicenseGroup.Message))
					{
						throw new MobileLicenseException("Failed to check-in Mobile License Key to License Central.", num);
					}
					throw new MobileLicenseException(phoenixMobileLicenseGroup.Message, num);
				}
				lock (_licenseContainer)
				{
					_licenseContainer.AddMobileLicenseGroup(phoenixMobileLicenseGroup);
				}
			}
			catch (MobileLicenseException ex)
			{
				if (ex.ErrorNumber == -2)
				{
					// Recovery path: drop the key from the local group, save the group, then
					// refresh both the license and the group from the server with call source
					// "MoLicCheckin". Every failure here is ignored. The refresh applies only on
					// strictly positive results, not zero.
					try
					{
						PhoenixMobileLicenseGroup mobileLicenseGroup = GetMobileLicenseGroup(productCode, sno);
						if (mobileLicenseGroup != null)
						{
							mobileLicenseGroup.RemoveEntry(moKey);
							lock (_licenseContainer)
							{
								_licenseContainer.AddMobileLicenseGroup(mobileLicenseGroup);
							}
							PhoenixLicense phoenixLicense = new PhoenixLicense
							{
								SNO = sno,
								HWKey = GetHWKey()
							};
							string resultString = CommunicanManager.GetInfoFrom(phoenixLicense.GetOnlineLicenseURL(), phoenixLicense.GetLicenseParam("MoLicCheckin"));
							if (phoenixLicense.InitByResultFromLS(resultString) > 0)
							{
								lock (_licenseContainer)
								{
									try
									{
										_licenseContainer.AddLicense(phoenixLicense.GetLicenseItemBase());
									}
									catch
									{
									}
								}
								if (mobileLicenseGroup.InitFromLicenseCentralResult(resultString) > 0)
								{
									lock (_licenseContainer)
									{
										try
										{
											_licenseContainer.AddMobileLicenseGroup(mobileLicenseGroup);
										}
										catch
										{
										}
									}
								}
							}
						}
					}
					catch
					{
					}
					return;
				}
				throw;
			}
			catch (WebException ex)
			{
				HandleMobileLicenseRequestWebException(ex);
				throw;
			}
		}

		/// <summary>
		/// Looks up the registered file for this key, ignoring case, and asks the server to secure
		/// the license with the second long hardware key. On success it stores the reply as
		/// cache_info in that file. If no file matched, moProperty is null and the write fails
		/// inside the empty catch, but the license is still returned.
		/// </summary>
		public PhoenixMobileLicense SecureMobileLicense(string moKey)
		{
			string moFilepath = null;
			PropertySetV1 moProperty = null;
			ForEachRegisteredMoKey(delegate(string filepath, PropertySetV1 moProp)
			{
				if (moProp["moKey"] != null && moProp["moKey"].Equals(moKey, StringComparison.CurrentCultureIgnoreCase))
				{
					moFilepath = filepath;
					moProperty = moProp;
					return false;
				}
				return true;
			});
			try
			{
				PhoenixMobileLicense phoenixMobileLicense = new PhoenixMobileLicense(moKey);
				string resultString = CommunicanManager.GetInfoFrom(phoenixMobileLicense.RequestSecureURL(), phoenixMobileLicense.RequestSecureParam(GetLHWKey2()));
				phoenixMobileLicense.InitFromLicenseCentralResult(resultString, GetLHWKey2());
				try
				{
					string value = phoenixMobileLicense.GenerateCacheContent(onlineSynced: true, GetLHWKey2());
					if (moProperty["cache_info"] == null)
					{
						moProperty.AddValue("cache_info", value);
					}
					else
					{
						moProperty["cache_info"] = value;
					}
					File.WriteAllText(moFilepath, moProperty.ExportJsonString());
				}
				catch
				{
				}
				return phoenixMobileLicense;
			}
			catch (WebException ex)
			{
				try
				{
					moProperty = new PropertySetV1(File.ReadAllText(moFilepath).Trim());
					if (!string.IsNullOrEmpty(moProperty["cache_info"]))
					{
						PhoenixMobileLicense phoenixMobileLicense2 = new PhoenixMobileLicense(moKey);
						phoenixMobileLicense2.InitFromCacheContent(moProperty["cache_info"], GetLHWKey2());
						moProperty["cache_info"] = phoenixMobileLicense2.GenerateCacheContent(onlineSynced: false, GetLHWKey2());
						File.WriteAllText(moFilepath, moProperty.ExportJsonString());
						return phoenixMobileLicense2;
					}
				}
				catch (MobileLicenseException)
				{
					throw;
				}
				catch (Exception)
				{
				}
				HandleMobileLicenseRequestWebException(ex);
				throw;
			}
		}

		/// <summary>
		/// A -2 result from VerifyServerReplyMessage is treated as already released and returns
		/// quietly.
		/// </summary>
		public void ReleaseMobileLicense(string moKey)
		{
			try
			{
				PhoenixMobileLicense phoenixMobileLicense = new PhoenixMobileLicense(moKey);
				string resultString = CommunicanManager.GetInfoFrom(phoenixMobileLicense.RequestReleaseURL(), phoenixMobileLicense.RequestReleaseParam(GetLHWKey2()));
				VerifyServerReplyMessage(resultString, "Failed to release Mobile License to License Central.");
			}
			catch (MobileLicenseException ex)
			{
				if (ex.ErrorNumber == -2)
				{
					return;
				}
				throw;
			}
			catch (WebException ex2)
			{
				HandleMobileLicenseRequestWebException(ex2);
				throw;
			}
		}

		public string RegisterMobileKey(string moKeyInfo)
		{
			return RegisterMobileKey(moKeyInfo, secureMobileLicense: true, null);
		}

		public string RegisterMobileKey(string moKeyInfo, ProductSku.Family? productFamily)
		{
			return RegisterMobileKey(moKeyInfo, secureMobileLicense: true, productFamily);
		}

		/// <summary>
		/// Input that looks like a JSON object is taken as stored key info. Anything else is
		/// treated as a bare key, which is secured online to learn its serial, product and expiry
		/// and then always released in the finally block. Trim runs first because
		/// CheckIsNewMoKeyInfo looks only at the first and last characters.
		/// </summary>
		private string RegisterMobileKey(string moKeyInfo, bool secureMobileLicense, ProductSku.Family? productFamily)
		{
			string parameterValue = RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_COMMON.MOBILE_KEY_PATH);
			PropertySetV1 moKeyProp = null;
			moKeyInfo = moKeyInfo.Trim();
			if (CheckIsNewMoKeyInfo(moKeyInfo))
			{
				moKeyProp = new PropertySetV1(moKeyInfo);
			}
			else
			{
				PhoenixMobileLicense phoenixMobileLicense = null;
				try
				{
					phoenixMobileLicense = SecureMobileLicense(moKeyInfo);
					moKeyProp = GenerateMoKeyInfoInternal(phoenixMobileLicense.MoKey, phoenixMobileLicense.Sno, phoenixMobileLicense.ProductCode, phoenixMobileLicense.ValidTillDate);
				}
				finally
				{
					if (phoenixMobileLicense != null)
					{
						ReleaseMobileLicense(phoenixMobileLicense.MoKey);
					}
				}
			}
			if (moKeyProp != null)
			{
				// Rejecting file-name-invalid characters means the key alone forms the file name
				// inside the key directory.
				if (!VerifyMoKeyProperty(moKeyProp) || moKeyProp["moKey"].IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				{
					throw new Exception("Failed to register mobile key. Mobile key info appears to be corrupted.");
				}
				if (productFamily.HasValue && !ProductSku.IsSupersetFamily(ProductSku.ProductFamilyMap[moKeyProp["productCode"]], productFamily.Value))
				{
					throw new Exception("Failed to register mobile key. This mobile key is meant for another product.");
				}
				// Writes to <moKey>.pmlkey, replacing any existing file for the same key.
				string text = Path.Combine(parameterValue, moKeyProp["moKey"] + ".pmlkey");
				File.WriteAllText(text, moKeyProp.ExportJsonString());
				// When securing is requested and fails, the new registration is undone as a best
				// effort, and the original exception is then rethrown. ForEachRegisteredMoKey
				// passes false here so that converting old files makes no extra server call.
				if (secureMobileLicense)
				{
					try
					{
						SecureMobileLicense(moKeyProp["moKey"]);
					}
					catch
					{
						try
						{
							UnregisterMobileKey(moKeyProp["moKey"]);
						}
						catch
						{
						}
						throw;
					}
				}
				return text;
			}
			string text2 = Path.Combine(parameterValue,Guid.NewGuid().ToString() + ".pmlkey");
			File.WriteAllText(text2, moKeyInfo);
			return text2;
		}

		/// <summary>
		/// Deletes every matching file, not just the first one, and then releases the key online,
		/// ignoring any errors.
		/// </summary>
		public void UnregisterMobileKey(string moKey)
		{
			ForEachRegisteredMoKey(delegate(string filepath, PropertySetV1 moProp)
			{
				if (moProp["moKey"].Equals(moKey, StringComparison.CurrentCultureIgnoreCase))
				{
					File.Delete(filepath);
				}
				return true;
			});
			try
			{
				ReleaseMobileLicense(moKey);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Among keys whose product family is a superset of the requested one, picks the key with
		/// the lowest feature weight. Products with no weight count as int.MaxValue. For weights 5
		/// then 3 the result is the weight-3 key, and on a tie the first key found wins because the
		/// comparison is strict. Returns an empty string if no key matches. An exception inside the
		/// callback is swallowed by the enumerator and skips that file.
		/// </summary>
		public string GetRegisteredMobileKey(ProductSku.Family productFamily)
		{
			string moKey = "";
			int currentFeatureWeight = 2147483647;
			ForEachRegisteredMoKey(delegate(string filepath, PropertySetV1 moProp)
			{
				string text = moProp["productCode"];
				if (ProductSku.IsSupersetFamily(ProductSku.ProductFamilyMap[text], productFamily))
				{
					int val;
					try
					{
						val = ProductSku.ProductFeatureWeight[text];
					}
					catch
					{
						val = 2147483647;
					}
					if (string.IsNullOrEmpty(moKey) || currentFeatureWeight > val)
					{
						moKey = moProp["moKey"];
						currentFeatureWeight = val;
					}
				}
				return true;
			});
			return moKey;
		}

		/// <summary>
		/// Adds one collection per valid key file, holding all of its properties.
		/// </summary>
		public List<NameValueCollection> GetAllRegisteredMobileKeyInfo()
		{
			List<NameValueCollection> infoList = new List<NameValueCollection>();
			ForEachRegisteredMoKey(delegate(string filepath, PropertySetV1 moProp)
			{
				NameValueCollection nameValueCollection = new NameValueCollection();
				foreach (string enumerableKey in moProp.GetEnumerableKeys())
				{
					nameValueCollection.Add(enumerableKey, moProp[enumerableKey]);
				}
				infoList.Add(nameValueCollection);
				return true;
			});
			return infoList;
		}

		public string GenerateMoKeyInfo(string moKey, string sno, string productCode, DateTime validTillDate)
		{
			return GenerateMoKeyInfoInternal(moKey, sno, productCode, validTillDate).ExportJsonString();
		}

		/// <summary>
		/// When both criteria are given, both must match, ignoring case. With only one criterion,
		/// the first group matching that one is returned. With neither, the result is null. Each
		/// branch fetches the group list under the container lock.
		/// </summary>
		public PhoenixMobileLicenseGroup GetMobileLicenseGroup(string productCode, string sno)
		{
			if (!string.IsNullOrEmpty(productCode) && !string.IsNullOrEmpty(sno))
			{
				foreach (MobileLicenseGroup allMobileLicenseGroup in GetAllMobileLicenseGroup())
				{
					PhoenixMobileLicenseGroup phoenixMobileLicenseGroup = allMobileLicenseGroup as PhoenixMobileLicenseGroup;
					if (phoenixMobileLicenseGroup != null && phoenixMobileLicenseGroup.ProductCode.Equals(productCode, StringComparison.CurrentCultureIgnoreCase) && phoenixMobileLicenseGroup.Sno.Equals(sno, StringComparison.CurrentCultureIgnoreCase))
					{
						return phoenixMobileLicenseGroup;
					}
				}
			}
			else if (!string.IsNullOrEmpty(productCode))
			{
				foreach (MobileLicenseGroup allMobileLicenseGroup2 in GetAllMobileLicenseGroup())
				{
					PhoenixMobileLicenseGroup phoenixMobileLicenseGroup2 = allMobileLicenseGroup2 as PhoenixMobileLicenseGroup;
					if (phoenixMobileLicenseGroup2 != null && phoenixMobileLicenseGroup2.ProductCode.Equals(productCode, StringComparison.CurrentCultureIgnoreCase))
					{
						return phoenixMobileLicenseGroup2;
					}
				}
			}
			else if (!string.IsNullOrEmpty(sno))
			{
				foreach (MobileLicenseGroup allMobileLicenseGroup3 in GetAllMobileLicenseGroup())
				{
					PhoenixMobileLicenseGroup phoenixMobileLicenseGroup3 = allMobileLicenseGroup3 as PhoenixMobileLicenseGroup;
					if (phoenixMobileLicenseGroup3 != null && phoenixMobileLicenseGroup3.Sno.Equals(sno, StringComparison.CurrentCultureIgnoreCase))
					{
						return phoenixMobileLicenseGroup3;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// For each *.pmlkey file, a non-JSON file is converted through RegisterMobileKey, and the
		/// old file is deleted only after the conversion succeeds; a failed conversion keeps the
		/// old file and skips it. Files missing required fields are deleted. Every per-file
		/// exception, including an empty file or an exception from the callback, is swallowed.
		/// Errors from listing the directory still propagate.
		/// </summary>
		private void ForEachRegisteredMoKey(RegisteredMoKeyCallback callback)
		{
			string[] files = Directory.GetFiles(RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_COMMON.MOBILE_KEY_PATH), "*.pmlkey");
			foreach (string path in files)
			{
				try
				{
					string path2 = path;
					string text = File.ReadAllText(path2).Trim();
					if (!CheckIsNewMoKeyInfo(text))
					{
						try
						{
							path2 = RegisterMobileKey(text, secureMobileLicense: false, null);
							text = File.ReadAllText(path2).Trim();
						}
						catch
						{
							continue;
						}
						try
						{
							File.Delete(path);
						}
						catch
						{
						}
					}
					PropertySetV1 propertySetV = new PropertySetV1(text);
					if (VerifyMoKeyProperty(propertySetV))
					{
						if (!callback(path2, propertySetV))
						{
							break;
						}
					}
					else
					{
						File.Delete(path2);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Only the outer braces are checked. An empty string throws IndexOutOfRangeException.
		/// </summary>
		private bool CheckIsNewMoKeyInfo(string moKeyInfo)
		{
			return moKeyInfo[0] == '{' && moKeyInfo[moKeyInfo.Length - 1] == '}';
		}

		/// <summary>
		/// moKey, sno and productCode must all be non-empty; validTillDate is not required.
		/// </summary>
		private bool VerifyMoKeyProperty(PropertySetV1 moKeyProp)
		{
			return !string.IsNullOrEmpty(moKeyProp["moKey"]) && !string.IsNullOrEmpty(moKeyProp["sno"]) && !string.IsNullOrEmpty(moKeyProp["productCode"]);
		}

		private PropertySetV1 GenerateMoKeyInfoInternal(string moKey, string sno, string productCode, DateTime validTillDate)
		{
			PropertySetV1 propertySetV = new PropertySetV1();
			propertySetV.AddValue("moKey", moKey);
			propertySetV.AddValue("sno", sno);
			propertySetV.AddValue("productCode", productCode);
			// Produces "yyyy-MM-dd HH:mm:ss" with a 24-hour clock and zero padding, so 9:05:07
			// becomes "09:05:07".
			propertySetV.AddValue("validTillDate", $"{validTillDate.Year:d4}-{validTillDate.Month:d2}-{validTillDate.Day:d2} {validTillDate.Hour:d2}:{validTillDate.Minute:d2}:{validTillDate.Second:d2}");
			return propertySetV;
		}

		/// <summary>
		/// Expects a JSON object with a numeric "result". A negative result throws
		/// MobileLicenseException carrying the server's "error" text, or the given fallback text,
		/// together with the code. Any other shape fails with a cast exception.
		/// </summary>
		private int VerifyServerReplyMessage(string resultString, string errorMessage)
		{
			JsonObject jsonObject = (JsonObject)JsonConvert.Import(resultString);
			JsonNumber jsonNumber = (JsonNumber)jsonObject["result"];
			int num = jsonNumber.ToInt32();
			if (num < 0)
			{
				string text = (string)jsonObject["error"];
				if (string.IsNullOrEmpty(text))
				{
					text = errorMessage;
				}
				throw new MobileLicenseException(text, num);
			}
			return num;
		}

		/// <summary>
		/// Applies the same negative-result rule, with a generic message that includes the code,
		/// and then returns the "mobile_key" field.
		/// </summary>
		private string GetMobileKeyFromServerReplyMessage(string resultString)
		{
			JsonObject jsonObject = (JsonObject)JsonConvert.Import(resultString);
			JsonNumber jsonNumber = (JsonNumber)jsonObject["result"];
			int num = jsonNumber.ToInt32();
			if (num < 0)
			{
				string text = (string)jsonObject["error"];
				if (string.IsNullOrEmpty(text))
				{
					text = "License Central returned error code " + num;
				}
				throw new MobileLicenseException(text, num);
			}
			return (string)jsonObject["mobile_key"];
		}

		/// <summary>
		/// Applies the same negative-result rule and then returns the "duration" field as an int.
		/// </summary>
		private int GetMobileLicenseMaxDurationFromServerReplyMessage(string resultString)
		{
			JsonObject jsonObject = (JsonObject)JsonConvert.Import(resultString);
			JsonNumber jsonNumber = (JsonNumber)jsonObject["result"];
			int num = jsonNumber.ToInt32();
			if (num < 0)
			{
				string text = (string)jsonObject["error"];
				if (string.IsNullOrEmpty(text))
				{
					text = "License Central returned error code " + num;
				}
				throw new MobileLicenseException(text, num);
			}
			JsonNumber jsonNumber2 = (JsonNumber)jsonObject["duration"];
			return jsonNumber2.ToInt32();
		}

		private void HandleMobileLicenseRequestWebException(WebException ex)
		{
			global::System.Net.WebExceptionStatus status = ex.Status;
			if (status != global::System.Net.WebExceptionStatus.ReceiveFailure)
			{
			}
		}

		/// <summary>
		/// Parses the server date and time by fixed positions: date characters 0-3, 5-6 and 8-9,
		/// and time characters 0-1, 3-4 and 6-7. For example "14:03:59" gives 14, 3, 59. Separators
		/// are not checked. A negative result throws a plain Exception, and any parse failure
		/// becomes one generic Exception. The returned DateTime has Unspecified kind.
		/// </summary>
		public static DateTime GetLicenseCentralDateTime()
		{
			NameValueCollection nameValueCollection = new NameValueCollection();
			string infoFrom = CommunicanManager.GetInfoFrom(global::BRIRITOR.Common.License.Base.UrlConsts.GetLCDateTime, nameValueCollection);
			JsonObject jsonObject = (JsonObject)JsonConvert.Import(infoFrom);
			JsonNumber jsonNumber = (JsonNumber)jsonObject["result"];
			int num = jsonNumber.ToInt32();
			if (num < 0)
			{
				string text = (string)jsonObject["error"];
				if (string.IsNullOrEmpty(text))
				{
					text = "License Central returned error code " + num;
				}
				throw new Exception(text);
			}
			try
			{
				string text2 = jsonObject["date"].ToString();
				string text3 = jsonObject["time"].ToString();
				return new DateTime(int.Parse(text2.Substring(0, 4)), int.Parse(text2.Substring(5, 2)), int.Parse(text2.Substring(8, 2)), int.Parse(text3.Substring(0, 2)), int.Parse(text3.Substring(3, 2)), int.Parse(text3.Substring(6, 2)));
			}
			catch
			{
				throw new Exception("Error parsing date time result from License Central");
			}
		}

		public string GetCustomerURL()
		{
			return UrlConsts.GetCustomer;
		}

		public string GetCustomerByIdURL()
		{
			return UrlConsts.GetCustomerById;
		}

		public string InsertCustomerURL()
		{
			return UrlConsts.InsertCustomer;
		}

		public NameValueCollection GetCustomerParam(string paramName, string value)
		{
			return new NameValueCollection
			{
				{
					paramName,
					value
				}
			};
		}

		/// <summary>
		/// State, Country and Salutation are upper-cased with the current culture, so each of them
		/// must be non-null or a NullReferenceException is thrown.
		/// </summary>
		public NameValueCollection InsertCustomerParam(SageCustomerProfile customer)
		{
			return new NameValueCollection
			{
				{
					"CompanyNo",
					customer.CompanyNo
				},
				{
					"CompanyName",
					customer.CompanyName
				},
				{
					"Address",
					customer.Address
				},
				{
					"City",
					customer.City
				},
				{
					"PostCode",
					customer.PostCode
				},
				{
					"State",
					customer.State.ToUpper()
				},
				{
					"Country",
					customer.Country.ToUpper()
				},
				{
					"Salutation",
					customer.Salutation.ToUpper()
				},
				{
					"LastName",
					customer.LastName
				},
				{
					"FirstName",
					customer.FirstName
				},
				{
					"PhoneNo",
					customer.PhoneNo
				},
				{
					"MobileNo",
					customer.MobileNo
				},
				{
					"FaxNo",
					customer.FaxNo
				},
				{
					"Email",
					customer.Email
				},
				{
					"Password",
					customer.Password
				},
				{
					"SNO",
					customer.SNO
				},
				{
					"CustomerId",
					customer.CustomerId
				}
			};
		}

		/// <summary>
		/// Succeeds when the reply's result is non-negative, even if the reply has no
		/// customer_info.
		/// </summary>
		public bool InsertCustomer(SageCustomerProfile customer)
		{
			string resultString = CommunicanManager.GetInfoFrom(InsertCustomerURL(), InsertCustomerParam(customer));
			return InitByResultFromLS(resultString) != null;
		}

		public SageCustomerProfile GetCustomerOnline(string emailAddress)
		{
			string infoFrom = CommunicanManager.GetInfoFrom(GetCustomerURL(), GetCustomerParam("email", emailAddress));
			return InitByResultFromLS(infoFrom);
		}

		public SageCustomerProfile GetCustomerOnlineById(string customerId)
		{
			string infoFrom = CommunicanManager.GetInfoFrom(GetCustomerByIdURL(), GetCustomerParam("CustomerId", customerId));
			return InitByResultFromLS(infoFrom);
		}

		/// <summary>
		/// Returns null for a negative result. When customer_info is missing, it returns a profile
		/// with every field unset. customer_info is parsed again from its string form, and state_id
		/// and country_id map to State and Country.
		/// </summary>
		public global::BRIRITOR.Phoenix.License.SageCustomerProfile InitByResultFromLS(string resultString)
		{
			SageCustomerProfile sageCustomerProfile = new SageCustomerProfile();
			JsonObject jsonObject = (JsonObject)JsonConvert.Import(resultString);
			if (((JsonNumber)jsonObject["result"]).ToInt32() < 0)
			{
				string text = (string)jsonObject["error"];
				return null;
			}
			if (jsonObject["customer_info"] != null)
			{
				JsonObject jsonObject2 = (JsonObject)JsonConvert.Import(jsonObject["customer_info"].ToString());
				sageCustomerProfile.CompanyName = (string)jsonObject2["company"];
				sageCustomerProfile.CompanyNo = (string)jsonObject2["companyno"];
				sageCustomerProfile.Address = (string)jsonObject2["address"];
				sageCustomerProfile.City = (string)jsonObject2["city"];
				sageCustomerProfile.PostCode = (string)jsonObject2["postcode"];
				sageCustomerProfile.State = (string)jsonObject2["state_id"];
				sageCustomerProfile.Country = (string)jsonObject2["country_id"];
				sageCustomerProfile.Salutation = (string)jsonObject2["prefix"];
				sageCustomerProfile.LastName = (string)jsonObject2["lastname"];
				sageCustomerProfile.FirstName = (string)jsonObject2["firstname"];
				sageCustomerProfile.MobileNo = (string)jsonObject2["mobileno"];
				sageCustomerProfile.PhoneNo = (string)jsonObject2["telephone"];
				sageCustomerProfile.FaxNo = (string)jsonObject2["faxno"];
				sageCustomerProfile.Email = (string)jsonObject2["email"];
				sageCustomerProfile.CustomerId = (string)jsonObject2["customer_id"];
			}
			return sageCustomerProfile;
		}
	}
}
