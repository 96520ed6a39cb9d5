/*
 * Extends the settings provider with an Initialize call that takes the settings file path. It also
 * adds getters that return a caller-supplied value, 0 by default, when a key is not found.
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
