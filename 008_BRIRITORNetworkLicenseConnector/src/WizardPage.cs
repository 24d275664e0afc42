/*
 * Declares eleven internal enum constants with no explicit values.
 */
namespace BRIRITOR.Network.LicenseConnector
{
	#region Definitions

	/// <summary>
	/// Values run 0 (ActivationMethod) to 10 (UserRegistration); reordering renumbers them.
	/// </summary>
	internal enum WizardPage
	{
		ActivationMethod, 
		OnlineNewActivate, 
		OnlineNewFailed, 
		OnlineOldConvert, 
		OnlineOldFailed,		
		OnlineUpdateFailed,  
		DoneSuccessful,
		MobileLicenseCheckout,  
		MobileLicenseCheckin, 
		DeactivateSuccessful,
		UserRegistration
	}

	#endregion
}
