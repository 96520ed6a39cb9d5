/*
 * Immutable description of one setting in a settings dialog: the property name, the label shown,
 * and its SettingsDialogSettingType.
 */
namespace Connecter.Services {
    public class SettingsDialogSettingDescriptor {
        public string PropertyName { get; private set; }
        public string DisplayName { get; private set; }
        public SettingsDialogSettingType SettingType { get; private set; }

        public SettingsDialogSettingDescriptor(string propertyName,
                                               string displayName,
                                               SettingsDialogSettingType settingType) {
            PropertyName = propertyName;
            DisplayName = displayName;
            SettingType = settingType;
        }
    }
}
