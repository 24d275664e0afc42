/*
 * Defines a contract for hosts that receive a panel visibility value.
 */
namespace Ui.Panels
{
	internal interface IPanelHost
	{
		/// <summary>
		/// Passed by ref, so an implementation can overwrite the caller's variable.
		/// </summary>
		void SetPanelVisibility(ref PanelVisibility visibility);
	}
}
