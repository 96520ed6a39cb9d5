using System;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

using Connecter.Collections;
using Connecter.Cryptography;
using Connecter.Diagnostics;
using Connecter.IO;

namespace Connecter
{
    /// <summary>
    /// Extension helpers that map typed values onto the provider's string settings; an empty stored
    /// string is treated as "no value" by the readers here, and the writers store an empty string
    /// for empty lists.
    /// </summary>
    public static class ISettingsProviderExtensions
    {
        #region LongList

        /// <summary>
        /// Reads a separator-delimited list of longs; must use the same separator that was passed
        /// to SetLongValues, or parsing may fail or yield different values.
        /// </summary>
        public static IReadOnlyList<long> GetLongValues(
            this ISettingsProvider provider,
            ushort settingKey,
            char separator = ';')
        {
            string stringValue = provider.TryGetStringValue(settingKey);
            if (!stringValue.IsNullOrEmpty())
            {
                return stringValue.ToLongArray(separator);
            }

            // A missing or empty value yields an empty list rather than null, so callers can
            // enumerate without a null check.
            return ImmutableArray<long>.Empty;
        }

        #endregion //LongList

        #region SerializableObject

        /// <summary>
        /// Tries to json-deserialize value stored in this setting as a list of <typeparamref name="T"/>.
        /// If there is no value, or it can't be deserialized, an empty list is returned.
        /// </summary>
        public static List<T> TryGetListSettingValueJSON<T>(this ISettingsProvider provider, ushort settingKey)
        {
            // Any value that is missing, empty or not valid JSON for a List of T gives a new,
            // empty, mutable list; the add and remove helpers rely on this.
            string stringValue = provider.TryGetStringValue(settingKey);
            if (stringValue.IsNotNullOrEmpty())
            {
                List<T> value = null;
                if (JSONSerializer.Instance.TryDeserializeFromString<List<T>>(stringValue, out value))
                {
                    return value;
                }
            }

            return new List<T>();
        }

        /// <summary>
        /// Returns default(T) when the setting is missing or empty, so for value types "missing"
        /// cannot be told apart from a stored default.
        /// </summary>
        public static T TryGetSettingValueJSON<T>(this ISettingsProvider provider, ushort settingKey)
        {
            string stringValue = provider.TryGetStringValue(settingKey);
            if (stringValue.IsNotNullOrEmpty())
            {
                return JSONSerializer.Instance.TryDeserializeFromString<T>(stringValue);
            }

            return default(T);
        }

        /// <summary>
        /// Tries to get a user setting value, if there is no value set for the user setting, 
        /// the <paramref name="defaultIfNotFound"/> param will be returned.
        /// </summary>
        /// <param name="defaultIfNotFound">will be returned if setting value is not found</param>
        public static T TryGetSettingValueJSON<T>(this ISettingsProvider provider, ushort settingKey, T defaultIfNotFound)
        {
            string stringValue = provider.TryGetStringValue(settingKey);
            if (stringValue.IsNotNullOrEmpty())
            {
                return JSONSerializer.Instance.TryDeserializeFromString<T>(stringValue, defaultIfNotFound);
            }

            return defaultIfNotFound;
        }

        /// <summary>
        /// Tries to get a user setting value, if there is no value set for the user setting, 
        /// the <paramref name="getDefaultIfNotFound"/> param will be evaluated and returned.
        /// </summary>
        /// <param name="getDefaultIfNotFound">will be evaluated and returned if user setting value not set</param>
        public static T TryGetSettingValueJSON<T>(this ISettingsProvider provider, ushort settingKey, Func<T> getDefaultIfNotFound)
        {
            // The factory is only evaluated when the setting is missing or empty here; otherwise
            // it is handed to the deserializer, which decides when to call it.
            string stringValue = provider.TryGetStringValue(settingKey);
            if (stringValue.IsNotNullOrEmpty())
            {
                return JSONSerializer.Instance.TryDeserializeFromString<T>(stringValue, getDefaultIfNotFound);
            }

            return getDefaultIfNotFound();
        }

        /// <summary>
        /// Tries to json-deserialize value stored in this setting as object of type <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">output value type</typeparam>
        public static T TryGetSettingValueJSON_EncryptedForCurrentOSUser_UTF8Encoded<T>(this ISettingsProvider provider, ushort settingKey)
        {
            // Decrypts with the UTF-8, current-user scheme and no extra key, so it only reads
            // values written by the matching UTF-8 current-user store helper.
            string stringValue = provider.TryGetDecryptedForCurrentOSUser_UTF8Encoded(settingKey);
            if (stringValue.IsNotNullOrEmpty())
            {
                return JSONSerializer.Instance.TryDeserializeFromString<T>(stringValue);
            }

            return default(T);
        }

        #endregion //SerializableObject


        #region FilePath

        public static void SetFilePath(this ISettingsProvider provider, ushort settingKey, FilePath filePath)
        {
            provider.SetStringValue(settingKey, filePath.ToString());
        }

        public static FilePath TryGetFilePath(this ISettingsProvider provider, ushort settingKey)
        {
            // A missing or empty setting gives FilePath.Empty rather than null.
            return provider.TryGetFilePath(settingKey, () => FilePath.Empty);
        }

        public static FilePath TryGetFilePath(this ISettingsProvider provider, ushort settingKey, Func<FilePath> getDefaultIfNotFound)
        {
            string stringValue = provider.TryGetStringValue(settingKey);
            if (stringValue.IsNotNullOrEmpty())
            {
                return stringValue.ToFilePath();
            }

            return getDefaultIfNotFound();
        }

        #endregion //FilePath

        #region DirectoryPath

        public static void SetDirectoryPath(this ISettingsProvider provider, ushort settingKey, DirectoryPath directoryPath)
        {
            provider.SetStringValue(settingKey, directoryPath.ToString());
        }

        public static DirectoryPath TryGetDirectoryPath(this ISettingsProvider provider, ushort settingKey)
        {
            // A missing or empty setting gives DirectoryPath.Empty rather than null.
            return provider.TryGetDirectoryPath(settingKey, () => DirectoryPath.Empty);
        }

        public static DirectoryPath TryGetDirectoryPath(this ISettingsProvider provider, ushort settingKey, Func<DirectoryPath> getDefaultIfNotFound)
        {
            string stringValue = provider.TryGetStringValue(settingKey);
            if (stringValue.IsNotNullOrEmpty())
            {
                return stringValue.ToDirectoryPath();
            }

            return getDefaultIfNotFound();
        }

        #endregion

        #region LongValues

        public static void SetLongValues(
            this ISettingsProvider provider, 
            ushort settingKey, 
            IEnumerable<long> values,
            char separator = ';')
        {
            // An empty sequence is stored as an empty string, which GetLongValues reads back as an
            // empty list, so clearing and reading round-trip.
            if (values.Any())
            {
                provider.SetStringValue(
                    settingKey,
                    values.ToString(separator));
            }
            else
            {
                provider.SetStringValue(
                    settingKey,
                    String.Empty);
            }
        }

        #endregion

        #region Guid

        public static void SetGuidValue(this ISettingsProvider provider, ushort settingKey, Guid value)
        {
            provider.SetStringValue(settingKey, value.ToString());
        }

        #endregion

        #region Color

        public static void SetColorValue(this ISettingsProvider provider, ushort settingKey, Color value)
        {
            provider.SetStringValue(settingKey, value.ToString());
        }

        public static Color? TryGetColorValue(this ISettingsProvider provider, ushort settingKey)
        {
            string value = provider.TryGetStringValue(settingKey);

            if (value.IsNullOrEmpty())
            {
                return null;
            }
            else
            {
                // Reads back the text written by SetColorValue; any other non-empty text that
                // ColorConverter cannot parse causes an exception here instead of a null result.
                return (Color) ColorConverter.ConvertFromString(value);
            }
        }

        #endregion

        public static float GetFloatValue(this ISettingsProvider provider, ushort settingKey)
        {
            // The stored double is narrowed to float, so precision beyond float range or accuracy
            // is lost.
            return (float)provider.GetDoubleValue(settingKey);
        }

        #region ListSettings

        /// <summary>
        /// Read-modify-write of the whole list: two concurrent callers on the same key can
        /// overwrite each other's change.
        /// </summary>
        public static void AddObjectToListJSON<T>(
            this ISettingsProvider provider, 
            ushort settingKey, 
            T obj)
        {
            List<T> value = provider.TryGetListSettingValueJSON<T>(settingKey);
            // Equality uses Equals, so reference types without an override are only matched by
            // reference; a null obj with a non-null item, or a null item, throws here.
            if (!value.Any(s => s.Equals(obj)))
            {
                value.Add(obj);
            }

            // The list is written back even when nothing was added, which also replaces unreadable
            // stored JSON with the current list.
            String stringValue = JSONSerializer.Instance.SerializeToString(value);
            provider.SetStringValue(settingKey, stringValue);
        }

        public static void RemoveFromListJSON<T>(
            this ISettingsProvider provider,
            ushort settingKey,
            T obj) where T : IEquatable<T>
        {
            List<T> value = provider.TryGetListSettingValueJSON<T>(settingKey);
            // List.Remove only drops the first match, so duplicates already stored stay in the
            // list.
            if (value.Any(s => s.Equals(obj)))
            {
                value.Remove(obj);
            }

            String stringValue = JSONSerializer.Instance.SerializeToString(value);
            provider.SetStringValue(settingKey, stringValue);
        }

        #endregion

        #region SerializableObject

        /// <summary>
        /// Serializes object <typeparamref name="T"/> as JSON value.
        /// </summary>
        public static void SetSettingValueJSON<T>(this ISettingsProvider provider, ushort settingKey, T obj)
        {
            provider.SetStringValue(settingKey, JSONSerializer.Instance.SerializeToString(obj));
        }

        /// <summary>
        /// JSON serializes object <typeparamref name="T"/> and encrypts the output value for the current OS user.
        /// </summary>
        public static void SetSettingValueJSON_EncryptedForCurrentOSUser_UTF8Encoded<T>(this ISettingsProvider provider, ushort settingKey, T obj)
        {
            provider.StoreEncryptedForCurrentOSUser_UTF8Encoded(settingKey, JSONSerializer.Instance.SerializeToString(obj));
        }
        #endregion //SerializableObject

        #region GeneralEncrypting

        /// <summary>
        /// Note that the decryption logic for the data stored by this method must be the same as the encryption logic.
        /// 
        /// So, if you are later trying to retrieve value set by this method using <see cref="ISettingsProviderExtensions.TryGetDecrypted{TEncyptionData}"/>, 
        /// then you must provide the same type of <paramref name="encryptor"/> to both methods.
        /// </summary>
        public static void StoreEncrypted<TEncyptionData>(
            this ISettingsProvider provider,
            ushort settingKey,
            string value,
            IEncryptor<TEncyptionData> encryptor,
            Encoding encoding,
            TEncyptionData encryptionData)
        {
            // The ciphertext is stored as Base64 so it fits a string setting; encryptor type,
            // encoding and encryption data must all match on read.
            provider.SetStringValue(
                settingKey,
                encryptor.EncryptToBase64String(
                    value,
                    encoding: encoding,
                    encryptionKey: encryptionData));
        }

        public static String TryGetDecrypted<TEncyptionData>(
            this ISettingsProvider provider,
            ushort settingKey,
            IEncryptor<TEncyptionData> encryptor,
            Encoding encoding,
            TEncyptionData encryptionData)
        {
            string value = provider.TryGetStringValue(settingKey);

            // A missing or empty setting gives null, unlike the list readers, which give empty
            // collections.
            if (value.IsNullOrEmpty())
            {
                return null;
            }

            return encryptor.DecryptFromBase64String(
                    value,
                    encoding: encoding,
                    encryptionKey: encryptionData);
        }

        #endregion //GeneralEncrypting

        #region RijndaelEncrypting

        /// <summary>
        /// Notice that you must later use the same <paramref name="rijndaelData"/> to retrieve the stored value.
        /// </summary>
        public static void StoreEncryptedRijndael(
            this ISettingsProvider provider,
            ushort settingKey,
            string value,
            Encoding encoding,
            RijndaelEncryptionKey rijndaelData)
        {
            provider.StoreEncrypted(
                settingKey,
                value,
                Encryptors.Rijndael,
                encoding,
                rijndaelData);
        }

        /// <summary>
        /// Notice that the <paramref name="rijndaelData"/> should contain the same info that was used to 
        /// encrypt the stored value.
        /// </summary>
        public static String TryGetDecryptedRijndael(
            this ISettingsProvider provider,
            ushort settingKey,
            Encoding encoding,
            RijndaelEncryptionKey rijndaelData)
        {
            return provider.TryGetDecrypted(
                settingKey,
                Encryptors.Rijndael,
                encoding,
                rijndaelData);
        }

        /// <summary>
        /// Notice that you must later use the same <paramref name="encryptor"/> and <paramref name="encryptionData"/> 
        /// to retrieve the stored value.
        /// 
        /// The string is converted to bytes using <see cref="Encoding.Unicode"/> encoding, to store 
        /// the UTF-16 representation of the string.
        /// </summary>
        public static void StoreEncrypted_UTF16Encoded<TEncyptionData>(
            this ISettingsProvider provider,
            ushort settingKey,
            string value,
            IEncryptor<TEncyptionData> encryptor,
            TEncyptionData encryptionData)
        {
            // UTF-16 bytes differ from UTF-8 bytes, so values stored here must be read with the
            // UTF-16 readers.
            provider.StoreEncrypted(
                settingKey,
                value,
                encryptor,
                Encoding.Unicode,
                encryptionData);
        }

        /// <summary>
        /// Notice that the <paramref name="encryptor"/> or it's parameter <paramref name="encryptionData"/> 
        /// should match something that was used to encrypt the stored value.
        /// 
        /// The retrieved data is converted from bytes to the string using <see cref="Encoding.Unicode"/> encoding, because
        /// we are expecting that the encrypted data is actually UTF-16 representation of the string.
        /// </summary>
        public static String TryGetDecrypted_UTF16Encoded<TEncyptionData>(
            this ISettingsProvider provider,
            ushort settingKey,
            IEncryptor<TEncyptionData> encryptor,
            TEncyptionData encryptionData)
        {
            return provider.TryGetDecrypted(
                settingKey,
                encryptor,
                Encoding.Unicode,
                encryptionData);
        }

        /// <summary>
        /// Notice that you must later use the same <paramref name="rijndaelData"/> to retrieve the stored value.
        /// </summary>
        public static void StoreEncryptedRijndael_UTF16Encoded(
            this ISettingsProvider provider,
            ushort settingKey,
            string value,
            RijndaelEncryptionKey rijndaelData)
        {
            provider.StoreEncryptedRijndael(
                settingKey,
                value,
                Encoding.Unicode,
                rijndaelData);
        }

        /// <summary>
        /// Notice that the <paramref name="rijndaelData"/> should contain the same info that was used to 
        /// encrypt the stored value.
        /// </summary>
        public static String TryGetDecryptedRijndael_UTF16Encoded(
            this ISettingsProvider provider,
            ushort settingKey,
            RijndaelEncryptionKey rijndaelData)
        {
            return provider.TryGetDecryptedRijndael(
                settingKey,
                Encoding.Unicode,
                rijndaelData);
        }

        #endregion //RijndaelEncrypting

        #region CurrentUserEncrypting

        /// <summary>
        /// Notice that the decryption logic for the data stored by this method 
        /// must be the same as the encryption logic.
        /// 
        /// So, if you are later trying to retrieve value set by this method using 
        /// <see cref="ISettingsProviderExtensions.TryGetDecryptedForCurrentOSUser"/>, 
        /// then you must provide the same <paramref name="optionalEncryptionKey"/> 
        /// to both methods.
        /// </summary>
        public static void StoreEncryptedForCurrentOSUser(
            this ISettingsProvider provider,
            ushort settingKey,
            string value,
            Encoding encoding,
            byte[] optionalEncryptionKey = null)
        {
            // A null key is passed through as the encryption data; the same null or the same bytes
            // must be used on read.
            provider.StoreEncrypted<byte[]>(
                settingKey,
                value,
                Encryptors.CurrentOSUser,
                encoding,
                optionalEncryptionKey);
        }

        /// <summary>
        /// Notice that the decryption logic for the data stored by this method 
        /// must be the same as the encryption logic.
        /// 
        /// So, if you are later trying to retrieve value set by this method using 
        /// <see cref="ISettingsProviderExtensions.TryGetDecryptedForCurrentOSUser_UTF8Encoded"/>, 
        /// then you must provide the same <paramref name="optionalEncryptionKey"/> 
        /// to both methods.
        /// </summary>
        public static void StoreEncryptedForCurrentOSUser_UTF8Encoded(
            this ISettingsProvider provider,
            ushort settingKey,
            string value,
            byte[] optionalEncryptionKey = null)
        {
            provider.StoreEncryptedForCurrentOSUser(
                settingKey,
                value,
                Encoding.UTF8,
                optionalEncryptionKey);
        }

        /// <summary>
        /// Notice that the <paramref name="optionalEncryptionKey"/> 
        /// should match the one that was used to encrypt the stored value.
        /// </summary>
        public static String TryGetDecryptedForCurrentOSUser(
            this ISettingsProvider provider,
            ushort settingKey,
            Encoding encoding,
            byte[] optionalEncryptionKey = null)
        {
            return provider.TryGetDecrypted<byte[]>(
                settingKey,
                Encryptors.CurrentOSUser,
                encoding,
                optionalEncryptionKey);
        }

        /// <summary>
        /// Notice that the <paramref name="optionalEncryptionKey"/> 
        /// should match the one that was used to encrypt the stored value.
        /// </summary>
        public static String TryGetDecryptedForCurrentOSUser_UTF8Encoded(
            this ISettingsProvider provider,
            ushort settingKey,
            byte[] optionalEncryptionKey = null)
        {
            return provider.TryGetDecryptedForCurrentOSUser(
                settingKey,
                Encoding.UTF8,
                optionalEncryptionKey);
        }

        #endregion //CurrentUserEncrypting
    }
}
