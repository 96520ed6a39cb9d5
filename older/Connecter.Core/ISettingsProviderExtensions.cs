/*
 * Builds typed reads and writes on top of ISettingsProvider's string storage. Values are kept as
 * JSON, as WPF color text, or as base64 text produced by an IEncryptor. Every getter reads the
 * stored string first and treats null or empty as "not set". Every setter turns the value into a
 * string and passes it to SetStringValue. The Rijndael and UTF-16 overloads only fix the encryptor
 * or the encoding before calling the general StoreEncrypted and TryGetDecrypted.
 */
using Connecter.Cryptography;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace Connecter
{
    /// <summary>
    /// Provides extended functionality to the <see cref="ISettingsProvider"/> instances.
    /// </summary>
    public static class ISettingsProviderExtensions
    {
        #region JSON

        /// <summary>
        /// An unset key gives a new empty list, not null. Malformed JSON makes Json.NET throw. The
        /// stored text "null" makes the result null.
        /// </summary>
        public static List<T> TryGetListSettingValueJSON<T>(this ISettingsProvider provider, ushort settingKey)
        {
            string jsonGallerySorters = provider.TryGetStringValue(settingKey);
            if (!string.IsNullOrEmpty(jsonGallerySorters))
            {
                return JsonConvert.DeserializeObject<List<T>>(jsonGallerySorters);
            }

            return new List<T>();
        }

        /// <summary>
        /// An unset key gives default(T): null for reference types and zero or false for value
        /// types.
        /// </summary>
        public static T TryGetSettingValueJSON<T>(this ISettingsProvider provider, ushort settingKey)
        {
            string value = provider.TryGetStringValue(settingKey);
            if (!string.IsNullOrEmpty(value))
            {
                return JsonConvert.DeserializeObject<T>(value);
            }

            return default(T);
        }

        #endregion

        #region Format-specific values getters and setters

        /// <summary>
        /// Stores the specified color value in the settings using the specified setting key.
        /// </summary>
        public static void SetColorValue(this ISettingsProvider provider, ushort settingKey, Color value)
        {
            // WPF's Color.ToString writes the "#AARRGGBB" form, for example "#FFFF0000" for opaque
            // red, and TryGetColorValue parses that form back.
            provider.SetStringValue(settingKey, value.ToString());
        }

        public static Color? TryGetColorValue(this ISettingsProvider provider, ushort settingKey)
        {
            string stringColor = provider.TryGetStringValue(settingKey);
            if (StringUtil.IsNullOrEmpty(stringColor))
            {
                return null;
            }
            else
            {
                // Text that ColorConverter cannot parse makes it throw, so only an empty or absent
                // value returns null.
                return (Color)ColorConverter.ConvertFromString(stringColor);
            }
        }

        public static float GetFloatValue(this ISettingsProvider provider, ushort settingKey)
        {
            // The stored double is narrowed to float, so digits beyond float precision are lost.
            return (float)provider.GetDoubleValue(settingKey);
        }

        #endregion

        public static void AddObjectToListJSON<T>(this ISettingsProvider provider, ushort settingKey, T obj)
        {
            List<T> list = provider.TryGetListSettingValueJSON<T>(settingKey);
            // Duplicates are detected with T.Equals, so for a class without an Equals override
            // only the same reference counts as present. The list is serialized and written back
            // even when nothing was added.
            if (!list.Any(s => s.Equals(obj)))
            {
                list.Add(obj);
            }

            string jsonList = JsonConvert.SerializeObject(list);
            provider.SetStringValue(settingKey, jsonList);
        }

        public static void SetSettingValueJSON<T>(this ISettingsProvider provider, ushort settingKey, T obj)
        {
            provider.SetStringValue(settingKey, JsonConvert.SerializeObject(obj));
        }

        public static void StoreEncrypted<TEncyptionData>(this ISettingsProvider provider, ushort settingKey, string value, IEncryptor<TEncyptionData> encryptor, Encoding encoding, TEncyptionData encryptionData)
        {
            // The stored string is the encryptor's base64 output. Reading it back needs the same
            // encryptor, encoding and encryption data.
            provider.SetStringValue(settingKey, encryptor.EncryptToBase64String(value, encoding, encryptionData));
        }

        public static string TryGetDecrypted<TEncyptionData>(this ISettingsProvider provider, ushort settingKey, IEncryptor<TEncyptionData> encryptor, Encoding encoding, TEncyptionData encryptionData)
        {
            string value = provider.TryGetStringValue(settingKey);
            // An absent or empty value returns null without calling the encryptor.
            if (StringUtil.IsNullOrEmpty(value))
            {
                return null;
            }

            return encryptor.DecryptFromBase64String(value, encoding, encryptionData);
        }

        /// <summary>
        /// Uses the shared Encryptors.Rijndael instance, so these two methods must be used as a
        /// pair for the same key.
        /// </summary>
        public static void StoreEncryptedRijndael(this ISettingsProvider provider, ushort settingKey, string value, Encoding encoding, RijndaelEncryptionKey rijndaelData)
        {
            provider.StoreEncrypted(settingKey, value, Encryptors.Rijndael, encoding, rijndaelData);
        }

        public static string TryGetDecryptedRijndael(this ISettingsProvider provider, ushort settingKey, Encoding encoding, RijndaelEncryptionKey rijndaelData)
        {
            return provider.TryGetDecrypted(settingKey, Encryptors.Rijndael, encoding, rijndaelData);
        }

        public static void StoreEncrypted_UTF16Encoded<TEncyptionData>(this ISettingsProvider provider, ushort settingKey, string value, IEncryptor<TEncyptionData> encryptor, Encoding encoding, TEncyptionData encryptionData)
        {
            provider.StoreEncrypted(settingKey, value, encryptor, UnicodeEncoding.Unicode, encryptionData);
        }

        public static string TryGetDecrypted_UTF16Encoded<TEncyptionData>(this ISettingsProvider provider, ushort settingKey, IEncryptor<TEncyptionData> encryptor, TEncyptionData encryptionData)
        {
            return provider.TryGetDecrypted(settingKey, encryptor, UnicodeEncoding.Unicode, encryptionData);
        }

        /// <summary>
        /// Uses UnicodeEncoding.Unicode (UTF-16 little-endian). A value written here decrypts
        /// correctly only through the matching UTF-16 reader.
        /// </summary>
        public static void StoreEncryptedRijndael_UTF16Encoded(this ISettingsProvider provider, ushort settingKey, string value, RijndaelEncryptionKey rijndaelData)
        {
            provider.StoreEncryptedRijndael(settingKey, value, UnicodeEncoding.Unicode, rijndaelData);
        }

        public static string TryGetDecryptedRijndael_UTF16Encoded(this ISettingsProvider provider, ushort settingKey, RijndaelEncryptionKey rijndaelData)
        {
            return provider.TryGetDecryptedRijndael(settingKey, UnicodeEncoding.Unicode, rijndaelData);
        }
    }
}
