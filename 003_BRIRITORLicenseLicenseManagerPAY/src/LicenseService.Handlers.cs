// The two handler types that LicenseService's LoadLicense and ReactivateLicense events use.
public partial class LicenseService
{
	public delegate void LoadLicenseEventHandler(byte[] license);

	public delegate bool ReactivateLicenseEventHandler(string code);
}
