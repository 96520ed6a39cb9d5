/*
 * Names setting kinds for the settings dialog; Bool is the only member and therefore the default.
 */
namespace Connecter.Services
{
	public enum SettingsDialogSettingType
	{
		Bool,
	}
}
