/*
 * Declares a captioned settings dialog that is fed by ISettingsDialogSettings and ends in OK or
 * Cancel.
 */
namespace Connecter.Services
{
	public interface ISettingsDialog : IDispatcherObject<ISettingsDialog>, IDialog<SettingsDialogResult>
	{
		string Title { get; set; }
		string OKButtonCaption { get; set; }
		string CancelButtonCaption { get; set; }

		ISettingsDialogSettings Settings { get; set; }
	}

	public enum SettingsDialogResult
	{
		/// <summary>
		/// OK is zero, so a default SettingsDialogResult reads as OK.
		/// </summary>
		OK,
		Cancel,
	}
}
