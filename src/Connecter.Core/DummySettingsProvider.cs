/*
 * A settings provider that stores nothing. Exists reports false for every key, and the strict Get
 * methods throw SettingNotFoundException naming the key. The Set, DeleteSetting and
 * RefreshSettings methods do nothing, and the TryGet methods hand back whatever default the caller
 * passed. A value written through a setter is therefore never read back, so the provider suits
 * code paths that need an ISettingsProvider but must run on defaults.
 */
namespace Connecter
{
    public class DummySettingsProvider : ISettingsProvider
    {
        public event SettingChangedEventHandler SettingChanged;

        /// <summary>
        /// Returns false for every key, so callers that check before reading take their not-found
        /// branch.
        /// </summary>
        public bool Exists(ushort settingkey) { return false; }

        public bool GetBoolValue(ushort settingkey)
        {
            // The message carries the numeric key, e.g. key 7 gives "cannot find setting with id:
            // 7"; the other strict getters throw the same way.
            throw new SettingNotFoundException("cannot find setting with id: " + settingkey);
        }

        public double GetDoubleValue(ushort settingkey)
        {
            throw new SettingNotFoundException("cannot find setting with id: " + settingkey);
        }

        public TEnum GetEnumValue<TEnum>(ushort settingkey)
        {
            throw new SettingNotFoundException("cannot find setting with id: " + settingkey);
        }

        public int GetIntValue(ushort settingkey)
        {
            throw new SettingNotFoundException("cannot find setting with id: " + settingkey);
        }

        public long GetLongValue(ushort settingkey)
        {
            throw new SettingNotFoundException("cannot find setting with id: " + settingkey);
        }

        public string GetStringValue(ushort settingkey)
        {
            throw new SettingNotFoundException("cannot find setting with id: " + settingkey);
        }

        /// <summary>
        /// The value is discarded, so a later TryGetBoolValue on the same key still returns the
        /// caller's default.
        /// </summary>
        public void SetBoolValue(ushort settingkey, bool value)
        {}

        public void SetDoubleValue(ushort settingkey, double value)
        {}

        public void SetIntValue(ushort settingkey, int value)
        {}

        public void SetLongValue(ushort settingkey, long value)
        {}

        public void SetStringValue(ushort settingkey, string value)
        {}

        /// <summary>
        /// No lookup happens: TryGetBoolValue(3) returns false, and TryGetBoolValue(3, true)
        /// returns true.
        /// </summary>
        public bool TryGetBoolValue(ushort settingkey, bool defaultIfNotFound = false)
        {
            return defaultIfNotFound;
        }

        public double TryGetDoubleValue(ushort settingkey, double defaultIfNotFound = 0)
        {
            return defaultIfNotFound;
        }

        public TEnum TryGetEnumValue<TEnum>(ushort settingkey, TEnum defaultIfNotFound = default(TEnum))
            where TEnum : struct
        {
            return defaultIfNotFound;
        }

        public int TryGetIntValue(ushort settingkey, int defaultIfNotFound = 0)
        {
            return defaultIfNotFound;
        }

        public long TryGetLongValue(ushort settingkey, long defaultIfNotFound = 0)
        {
            return defaultIfNotFound;
        }

        /// <summary>
        /// Unlike the other TryGet methods this one takes no default and returns null for every
        /// key.
        /// </summary>
        public string TryGetStringValue(ushort settingkey)
        {
            return null;
        }

        public void DeleteSetting(ushort settingKey) {}
        public void RefreshSettings() {}
    }
}
