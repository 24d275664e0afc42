/*
 * Declares the abstract, serializable contract for a license, and subclasses supply every member.
 * A license exposes its item, initialises from a result string, and verifies its code with or
 * without extra hardware keys. It also provides a URL and a matching NameValueCollection of
 * parameters for upgrade activation, activation, deactivation, license fetch and app version
 * update.
 */
using System;
using System.Collections.Specialized;

namespace BRIRITOR.Common.License.Base
{
	/// <summary>
	/// Summary description for LicenseBase.
	/// </summary>
	[Serializable]
	public abstract class LicenseBase
	{
		public abstract LicenseItemBase GetLicenseItemBase();

		public abstract int InitByResultFromLS(string result);

		public abstract bool VerifyLicenseCode();

        /// <summary>
        /// Overload for hardware-key checks: at least one key is required, and moreHwKeys is empty
        /// when the caller passes only extraHwKey.
        /// </summary>
        public abstract bool VerifyLicenseCode(string       extraHwKey,
                                               params string [] moreHwKeys);

		public abstract string GetOnlineActivateUpgradeURL();

		public abstract string GetOnlineActivationURL();

		public abstract string GetOnlineDeactivationURL();

		public abstract string GetOnlineLicenseURL();

		public abstract string GetOnlineUpdateAppVersionURL();

		public abstract NameValueCollection GetActivateUpgradeParam();

		public abstract NameValueCollection GetActivationParam();

		public abstract NameValueCollection GetActivationParam(string technicalConsultantId);

		public abstract NameValueCollection GetDeactivationParam();

		public abstract NameValueCollection GetLicenseParam(string callFrom);

		public abstract NameValueCollection GetUpdateAppVersionParam(string version);
	}
}
