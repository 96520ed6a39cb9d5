using System;

namespace Connecter
{
    /// <summary>
    /// A service that provides the means to store all the current user settings
    /// </summary>
    public interface ISettingsProvider
    {
        /// <summary>
        /// An event that is triggered when a setting changes value (not when a new setting is added)
        /// </summary>
        event SettingChangedEventHandler SettingChanged;

        /// <summary>
        /// Checks if the setting with the given key is stored (exists)
        /// </summary>
        bool Exists(ushort settingkey);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Throws an exception if the setting with the given key is not stored
        /// </summary>
        int GetIntValue(ushort settingkey);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Throws an exception if the setting with the given key is not stored
        /// </summary>
        long GetLongValue(ushort settingkey);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Throws an exception if the setting with the given key is not stored
        /// </summary>
        double GetDoubleValue(ushort settingkey);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Throws an exception if the setting with the given key is not stored
        /// </summary>
        bool GetBoolValue(ushort settingkey);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Throws an exception if the setting with the given key is not stored
        /// </summary>
        string GetStringValue(ushort settingkey);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Throws an exception if the setting with the given key is not stored
        /// </summary>
        TEnum GetEnumValue<TEnum>(ushort settingkey);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Returns the given default value if the setting is not stored.
        /// </summary>
        int TryGetIntValue(ushort settingkey, int defaultIfNotFound = 0);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Returns the given default value if the setting is not stored.
        /// </summary>
        long TryGetLongValue(ushort settingkey, long defaultIfNotFound = 0);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Returns the given default value if the setting is not stored.
        /// </summary>
        double TryGetDoubleValue(ushort settingkey, double defaultIfNotFound = 0);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Returns the given default value if the setting is not stored.
        /// </summary>
        bool TryGetBoolValue(ushort settingkey, bool defaultIfNotFound = false);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Returns the given default value if the setting is not stored.
        /// </summary>
        string TryGetStringValue(ushort settingkey);

        /// <summary>
        /// Gets the value of the setting with the corresponding key.
        /// Returns the given default value if the setting is not stored.
        /// </summary>
        TEnum TryGetEnumValue<TEnum>(ushort settingkey, TEnum defaultIfNotFound = default(TEnum)) where TEnum: struct;

        /// <summary>
        /// Adds or updates and saves to disk a setting that has an int value
        /// </summary>
        void SetIntValue(ushort settingkey, int value);

        /// <summary>
        /// Adds or updates and saves to disk a setting that has a long value
        /// </summary>
        void SetLongValue(ushort settingkey, long value);

        /// <summary>
        /// Adds or updates and saves to disk a setting that has a double value
        /// </summary>
        void SetDoubleValue(ushort settingkey, double value);

        /// <summary>
        /// Adds or updates and saves to disk a setting that has a bool value
        /// </summary>
        void SetBoolValue(ushort settingkey, bool value);

        /// <summary>
        /// Adds or updates and saves to disk a setting that has a string value
        /// </summary>
        void SetStringValue(ushort settingkey, string value);

        /// <summary>
        /// Removes a setting with the given key. If the setting doesn't exist, it does nothing
        /// </summary>
        void DeleteSetting(ushort settingKey);

        /// <summary>
        /// Re-reads all the stored settings from the disk, overriding the local modifications
        /// </summary>
        void RefreshSettings();
    }

    /// <summary>
    /// Interface class for updating a specific revision of an XML setting.
    /// </summary>
    public interface ISettingsUpdate
    {
        /// <summary>
        /// Gets the Revision that this update was designed for.
        /// </summary>
        int Version { get; }

        /// <summary>
        /// Applies the changes to the settings.
        /// </summary>
        void Apply(ISettingsProvider settingsProvider);
    }
}
