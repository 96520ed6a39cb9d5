/*
 * Typed key-value settings keyed by ushort. Exists checks a key, Get and TryGet read int, long,
 * double, bool, string or enum values, and the Set methods write the first five types.
 * DeleteSetting removes a key, and SettingChanged reports changes; there is no SetEnumValue.
 */
namespace Connecter
{
	public interface ISettingsProvider
    {
        bool Exists(ushort settingkey);

        int GetIntValue(ushort settingkey);

        long GetLongValue(ushort settingkey);

        double GetDoubleValue(ushort settingkey);

        bool GetBoolValue(ushort settingkey);

        string GetStringValue(ushort settingkey);

        /// <summary>
        /// TEnum has no struct constraint here, while TryGetEnumValue requires one.
        /// </summary>
        TEnum GetEnumValue<TEnum>(ushort settingkey);

        int TryGetIntValue(ushort settingkey);

        long TryGetLongValue(ushort settingkey);

        double TryGetDoubleValue(ushort settingkey);

        bool TryGetBoolValue(ushort settingkey);

        string TryGetStringValue(ushort settingkey);

        TEnum TryGetEnumValue<TEnum>(ushort settingkey) where TEnum : struct;

        void SetIntValue(ushort settingkey, int value);

        void SetLongValue(ushort settingkey, long value);

        void SetDoubleValue(ushort settingkey, double value);

        void SetBoolValue(ushort settingkey, bool value);

        void SetStringValue(ushort settingkey, string value);

        void DeleteSetting(ushort settingKey);

        event SettingChangedEventHandler SettingChanged;
    }
}
