/*
 * Reads facts and verdicts from license files by handing every query to LicenseFilesFactory,
 * together with one encryption settings object that belongs to the instance. The constructor fills
 * that object with decryption and encryption keys, a key size and the info-section encryption
 * flag, so all methods depend on construction having run first. The settings are passed by ref on
 * every call, so any change or replacement the factory makes to them carries over to later calls
 * on the same instance. The Is… methods each read one type code through the factory and compare it
 * with a decoded marker string. The getters return the factory's result unchanged.
 */
using System;
using BRIRITOR.License.LicenseFiles;

namespace BRIRITOR.License.LicenseClient
{
	public class LicenseClientTool
	{
		/// <summary>
		/// Initialized with the instance, so it already exists when the constructor assigns its
		/// properties.
		/// </summary>
		private EncryptionSecurityInfo securityInfo = new EncryptionSecurityInfo();

		public LicenseClientTool()
		{
			// Both keys are kept as Base64 of UTF-16 text and turned back into strings here;
			// Convert.FromBase64String throws FormatException on a malformed literal, which would
			// make construction itself fail.
			string decryptionKey = LicenseStringHelper.DecodeBase64Unicode("PABSAFMAQQBLAGUAeQBWAGEAbAB1AGUAPgA8AE0AbwBkAHUAbAB1AHMAPgB2ADgAagBMAFcAQgBOAFgAZQBqAHQAdQBJAEMAMwBIAGIAMwBhAHAATABIAFAAawCUIRqGBiBMGXXAcUYUTK1ULMRdHAAMqnVKWOKOWoX3IPbFeDXzJEuFNWPBMNXJhyVeRZ5TTwHjGSQQSCReHQ7LXiV5UHNWgwDpBQ7MBBW2PJxEWOCKQP1FBaHuXRYIQpUcZE5QTIF4IIlURbRxRAzJYaDeYUQJunKCHWWYNoYdVSAPpuMyLZfKCNJ4XOGLluCyYIaINvJYGRITYaFmDDJIdUD8JTaIBZAhJAnKrzOxGYzLILOEVBNWWTNxNF2UMPXLJHZIpEIwCCHKJhZPQDBCSUZ6VDkPWZX0HEWGaQTySKjRbuUzCT7ZHUB5IQFWqrQqNG9BHfHKQVHSLqXwTYOWrtRfMKfZSDTbRWnGPSYWWAEHDwGNHW5LKSCLYZSYFjPcDEPRCHU0BOzWOlYOSV0OQFF6EIuPgJMrES2DUPJRSCpKcPQkXI5WOKAuWSFICoNLSPKJXXZNEDiSPxPDPNfBcALlUE3TFYGiTKOTUtW0LIHMOuA8FHKVlCUDPKMUmjWyTYAVUdFLHJHRBLMNBRAHTtVXTAaIMJUDXPlHauFPEPeIccSKQMQAtUDUDVSEaLB1WRfUQZYyPL0JWwEETShOmXUdJPMDIlCJRIcBPcA6YCpALnTDUByRWwEFZAKLsKDIPGLESeN2GWJMudWKFVXBSMT0OJ2IxLUiZCLHOWBfXPZMVXHMFXvGUOPeXZiEYPRjCLRIXEFZHObYHeD1DJbXHYP9JHaUToPBKZ6LBGXKTL7KrSTBTKoUSfO8PREHHxR4IH2PBRNkTRRPavIsYPnEKxIJWGMRpFV1BOjLImBpXVaQDdXlMHXNHRMzEFTNBRSKDF6AZPCXNZBYFHBUKMVWCWZRPJnVFLR2QXcDDZUfNFJEFtTWLDkTCySnVYpGVzHfHRXCPvMKTCxOfIKtFTCQmdDZFDAQCdFHZPIIyOGmSL4NViBiAKcOYkUTLRPSTtJUENjDjDQSDZLUNAT6CM7VWFY0TX2FWOB+EDkWWMJOIY8QUwGcZSjDOrE4MD2ONFF4ROPNcaMqPC8IcIRnKJgUGjI7CDfCSSZ1YUdGsMMRBTWHSSVxSFPNVSCaFDNLHIEeYBdQNmFmKNMLJJT0DUBXDlVbRBfFZtJUMEUZqaNDEHRKJuJgNFcDuqGMTVSCkRD2TDqPvwPhICOELzBrPIOOZsT1TEJRGUQTHL2TlAO5AGKYGRK8IMWDNGGELAqEHVEEKVfAFjZqVSzKLzT1IX8DSJP9LK8MADXTCM6CBBOUIENTGoH6IWfJbmQrUMKBNxOGRHNGMGDRJCDCOaB4KWKPDCFzIK8TFqN5WPRZXWM8LB7NWpKgNPLESoEuMYMVEMF5OFyPPSTlTCMObCQ5HYGUdUGMCFLRFGMZIS6BPCP9VFrItRFsMVpNpYVMFEdVpAYbAEWHIiNaFTQSHoDFDVVPfAH3HWqDvVQQXQEHWZEMUJ9OCnQsYJtWAkB1DQgHLVAZRAjIxjDaWJUPNXRAFUGCOQV3CGmLQjMVKZBGTtA8YHpAvqL2YLGBegUgGPOSHUI+MPIPDPBLAYPORdAZUBaRRZJZRQCCJhQ4LGcRIPSyGTDXObLZTAZUFyL5WTbZaPU1QPiWSWSYWCiDvkL5FQQDccVqOLGUcuAmQS3QFaFyHT4SPLSaTVjANTKECZYIzfKWGQxZFyMqVT5NSBS2IDWNNTYpOAHLFpPeAPwRNRQdELSGjQS2ORzDxPHwRJ3NXuFKXPSYLwZYOXFGKVA7SOVMKhV8CCZWPfTOWKmKzvS6MY5UTNHlIUyEfqP3HLPZdgQqGCKWWPA+HAcVZAC+WTrOROSkAOlHKTMEMVlJoJHMMNxHUoWXURGHXLSFHFhJUiJ6KVCZGPBIVPaONWOvHCGXYaYRWHQIEuWRQD9VKIK8SIgDCHMxKGqSCjNCTVzFXWCqMLSLVwFXBVCHhXNjSOPZWzLyCXPKXLBUIO3HSNCaZQyAikXXRXtMPITXJPXVSWBUBRKWCuKMLUKBMyUJOHvHIbPLPJ4XSrE9VSlBHaFkHZVQblYRVAaDKtOHRP9IYPRWIGlKhBM6DObXqrMfOLtNuAVURDDPOxXDGJZOKVUAQQIZODJSOJONcDRhYIRGnTNPCONBUBWIMU8LWlR0ZEBTZGGrFMOIJOFBONOFLuCYNQLVHBBzGDKUGkWyDPsWuFOPEP1MWwZ7EKcUKsMMHQ7WMLGQYFhGZkEUVJKVCnA7KONHgRBvUQUTNHCPCIzIKnXKRAMFmmTRWHnMTRX6LZdQGqWUNU1WGQMyUWVOMfP9IK8RRfJJPRDHDcBcIQjMDfOsYOdShRMvEJ0L");
			string encryptionKey = LicenseStringHelper.DecodeBase64Unicode("PABSAFMAQQBLAGUAeQBWAGEAbAB1AGUAVgV5UQ5JamDoWOBOmDQ4IGYEJmYwZBUUEkQUQCIUSKOIZIVVPYNdEXRRiVGfWK7PLPNtRSdPUtH2DVPUCuQPTFURPSPqBJiAeNLRVUnYHQYoNB8RaYF8QQsIZAW7ZReTOqT9FVuWjNOrGOSYMMN2UZNNHxM8DKJYYMBNXD0AnqJwJEnLHjXFOVCPBZYYKBXLHiQRUEIOxsCPVTKRHRE5UPcBQjC0MDKGNgTxKWTJBgPlDK2IOqG5FDlZRjJNNJFTClIUGDkZwTTqJYUSWbI0MLyGlAFfZMJLGcEqBMVFFABFMDBBZcGUFClXvuOpALwCSqRhUSWRGKOWUXNKWjKhDAkEeZLORAfTYbEzAAJBGDPcRG5GrbU7ZJbMOBRWYAIDUQEGRUZWCsRPSGnTcEG9TERGPNWFYULUtCGzTIHBfrJcHFxEbCToIIDGJCYvGTPDUTWoNXgNdeQSSHeIRfJRAWmFCfKnYM9OwrI9JRjZQtJSUL3RVMF0AHfCzMLaFR8NTPYBWDdQbTSeHZ0QSTBjDPFPRcLSMPSWEZXYOMjFJyZYGLmEnIArUF0OLPAvHWUUYxI2QZ3FNzKWWNQPZjQuPRgNKpOhYGfDtFBzUB1L");
			// Stored in KeySize next to the keys, so the factory receives the size and both keys
			// together in one object.
			int keySize = 1024;
			this.securityInfo.DecryptionKey = decryptionKey;
			this.securityInfo.EncryptionKey = encryptionKey;
			this.securityInfo.KeySize = keySize;
			// Set once here, so every factory call made through this instance uses the same
			// setting.
			this.securityInfo.EncryptInfoSection = true;
		}

		/// <summary>
		/// Copies the caller's request file into the shared settings before the factory call, so
		/// the factory reads it from there. It stays stored after the call, and this method never
		/// reassigns the ref argument.
		/// </summary>
		public IRequestFile GenerateRequestFile(string licenseFilePath, ref RequestFile requestFile, RequestFileType requestFileType)
		{
			this.securityInfo.RequestFile = requestFile;
			IRequestFile requestFile2 = null;
			// licenseFilePath is used as the XML source, and whatever the factory returns is
			// passed back as is.
			requestFile2 = LicenseFilesFactory.CreateRequestFileFromXML(licenseFilePath, requestFileType, ref this.securityInfo);
			return requestFile2;
		}

		/// <summary>
		/// serialNo and releaseDate go to the factory unchanged, and the factory's verdict is
		/// returned directly.
		/// </summary>
		public bool ValidateLicense(string licenseFilePath, string serialNo, LicenseFileType licenseFileType, DateTime releaseDate)
		{
			bool result = LicenseFilesFactory.ValidateLicenseFile(licenseFilePath, serialNo, licenseFileType, ref this.securityInfo, releaseDate);
			return result;
		}

		/// <summary>
		/// Returns true only when the payroll type code from the file equals the decoded marker.
		/// String != compares contents ordinally and case-sensitively, so any other value,
		/// including null, yields false.
		/// </summary>
		public bool IsValidPayRollLimitedLicense(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			bool result;
			if (LicenseFilesFactory.GetPayRollLimitedLicenseType(licenseFilePath, licenseFileType, ref this.securityInfo) != LicenseStringHelper.DecodeBase64Unicode("TAA="))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Uses the general GetLicenseType query rather than one of the product-specific ones used
		/// by the other checks.
		/// </summary>
		public bool IsNetworkLicense(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			bool result;
			if (LicenseFilesFactory.GetLicenseType(licenseFilePath, licenseFileType, ref this.securityInfo) != LicenseStringHelper.DecodeBase64Unicode("TgA="))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Runs the same factory query as IsValidPayRollLimitedLicense but against a different
		/// marker, so for one read at most one of the two can return true.
		/// </summary>
		public bool IsValidPayRollUnlimitedLicense(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			bool result;
			if (LicenseFilesFactory.GetPayRollLimitedLicenseType(licenseFilePath, licenseFileType, ref this.securityInfo) != LicenseStringHelper.DecodeBase64Unicode("VQA="))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// IsValidPosWorkstationLicense shares this query with a different marker, so the full and
		/// workstation checks cannot both be true for the same value.
		/// </summary>
		public bool IsValidPosFullLicense(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			bool result;
			if (LicenseFilesFactory.GetPosLicenseType(licenseFilePath, licenseFileType, ref this.securityInfo) != LicenseStringHelper.DecodeBase64Unicode("RgA="))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		public bool IsValidPosWorkstationLicense(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			bool result;
			if (LicenseFilesFactory.GetPosLicenseType(licenseFilePath, licenseFileType, ref this.securityInfo) != LicenseStringHelper.DecodeBase64Unicode("VwA="))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Reads the code through GetAccLicenseType and returns true only on an exact match with
		/// the decoded marker.
		/// </summary>
		public bool IsValidCashManagementLicense(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			bool result;
			if (LicenseFilesFactory.GetAccLicenseType(licenseFilePath, licenseFileType, ref this.securityInfo) != LicenseStringHelper.DecodeBase64Unicode("QwA="))
			{
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Like the getters below, only the path and file type reach the factory, with the shared
		/// settings passed by ref; the serial argument is not forwarded.
		/// </summary>
		public int GetNumberOfUser(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			return LicenseFilesFactory.GetNumberOfUser(licenseFilePath, licenseFileType, ref this.securityInfo);
		}

		public string GetSNO(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			return LicenseFilesFactory.GetSNO(licenseFilePath, licenseFileType, ref this.securityInfo);
		}

		/// <summary>
		/// Returns the factory's hardware info object without copying or checking it.
		/// </summary>
		public MachineHardwareInfo GetLicenseHardwareInfo(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			return LicenseFilesFactory.GetLicenseHardwareInfo(licenseFilePath, licenseFileType, ref this.securityInfo);
		}

		public string GetCountryCode(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			return LicenseFilesFactory.GetCountryCode(licenseFilePath, licenseFileType, ref this.securityInfo);
		}

		public string GetHarddiskVolID(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			return LicenseFilesFactory.GetHarddiskVolID(licenseFilePath, licenseFileType, ref this.securityInfo);
		}

		public string GetCustomerName(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			return LicenseFilesFactory.GetCustomerName(licenseFilePath, licenseFileType, ref this.securityInfo);
		}

		public string GetCustomerEmail(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			return LicenseFilesFactory.GetCustomerEmail(licenseFilePath, licenseFileType, ref this.securityInfo);
		}

		public string GetCustomerTel(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			return LicenseFilesFactory.GetCustomerTel(licenseFilePath, licenseFileType, ref this.securityInfo);
		}

		/// <summary>
		/// Returns the factory's customer record whole, as an alternative to the separate name,
		/// email and telephone getters.
		/// </summary>
		public CustomerInfo GetCustomerInfo(string licenseFilePath, string serial, LicenseFileType licenseFileType)
		{
			return LicenseFilesFactory.GetCustomerInfo(licenseFilePath, licenseFileType, ref this.securityInfo);
		}
	}
}
