/*
 * Settings provider initialized from a settings file path, adding numeric getters whose optional
 * valueIfNotFound defaults to zero.
 */
namespace Connecter
{
	public interface IWorkspaceSettingsProvider : ISettingsProvider
	{
	    void Initialize(string settingsFileFullPath);

        int GetIntSettingValue(ushort settingkey, int valueIfNotFound = 0);

        long GetLongSettingValue(ushort settingkey, long valueIfNotFound = 0);

        double GetDoubleSettingValue(ushort settingkey, double valueIfNotFound = 0);
	}
}
