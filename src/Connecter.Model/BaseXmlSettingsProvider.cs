/*
 * Keeps numbered settings as "setting" elements with an integer "key" attribute in an XML file.
 * Subclasses supply the element that holds them through GetSettingsNode and the default file's
 * bytes through GetDefaultSettingsFileBytes. RefreshSettings loads the file into
 * mSettingsDocument. Before that it extracts the default file when none exists, and after loading
 * it applies version updates from GetDocumentUpdateData. When loading or updating fails, it
 * recreates the file from the defaults. Typed getters and setters convert through the invariant
 * culture and funnel into GetStringValue and SetStringValue, which work on the in-memory document
 * under one lock and rewrite the whole file on every change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using sybelio;
using sybelio.IO;
using System.Xml.Linq;
using sybelio.Diagnostics;
using System.Xml.XPath;
using System.Globalization;

namespace Connecter.Model
{
    abstract class BaseXmlSettingsProvider : ISettingsProvider
    {
        #region Protected members

        protected readonly IFileSystem mFileSystem;
        /// <summary>
        /// Not assigned in this class; every load, save, delete and extraction targets this path.
        /// </summary>
        protected string mSettingsFileFullPath;
        /// <summary>
        /// In-memory copy that every lookup and edit acts on; RefreshSettings and
        /// RecreateSettingsFile replace it, and Save writes it back.
        /// </summary>
        protected XDocument mSettingsDocument;
        /// <summary>
        /// Invariant formatting keeps stored numbers culture-independent, e.g. 1.5 is written and
        /// read as "1.5" even on a machine whose culture uses "1,5".
        /// </summary>
        protected readonly IFormatProvider mNumberFormatter;
        protected bool mIsInitialized;

        #endregion

        #region Private members

        /// <summary>
        /// Serializes lookups and edits of the document among the getters, SetStringValue and
        /// DeleteSetting.
        /// </summary>
        private readonly Object mReadWriteLock = new Object();

        #endregion

        #region Constructors/Destructor

        public BaseXmlSettingsProvider(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
            var cultureInfo = CultureInfo.InvariantCulture;
            mNumberFormatter = cultureInfo.NumberFormat;
        }

        #endregion

        #region ISettingsProvider Members

        public virtual bool Exists(ushort settingkey)
        {
            var exists = false;
            lock (mReadWriteLock)
            {
                // Every setting element needs a key attribute convertible to int for this
                // comparison; Descendants also matches setting elements nested below direct
                // children.
                exists = GetSettingsNode().Descendants("setting").Any(n => (int)n.Attribute("key") == settingkey);
            }

            return exists;
        }

        public int GetIntValue(ushort settingkey)
        {
            var result = GetStringValue(settingkey);
            // A stored text that is not an integer makes int.Parse throw; a missing key surfaces
            // as SettingNotFoundException from GetStringValue.
            return int.Parse(result, mNumberFormatter);
        }

        public long GetLongValue(ushort settingkey)
        {
            var result = GetStringValue(settingkey);
            return long.Parse(result, mNumberFormatter);
        }

        public double GetDoubleValue(ushort settingkey)
        {
            var result = GetStringValue(settingkey);
            return double.Parse(result, mNumberFormatter);
        }

        public bool GetBoolValue(ushort settingkey)
        {
            var result = GetStringValue(settingkey);
            // bool.Parse ignores case, so it reads the "True"/"False" written by SetBoolValue as
            // well as hand-edited "true".
            return bool.Parse(result);
        }

        /// <summary>
        /// Gets the string value for the setting
        /// </summary>
        /// <param name="settingkey">the setting to get the value for</param>
        /// <returns>the value of the setting</returns>
        /// <exception cref="SettingNotFoundException">Thrown if the setting is not found</exception>
        public string GetStringValue(ushort settingkey)
        {
            var result = string.Empty;
            var found = false;

            lock (mReadWriteLock)
            {
                // When several elements share a key, the first in document order is the one read.
                var setting = GetSettingsNode().Descendants("setting")
                    .FirstOrDefault(n => (int)n.Attribute("key") == settingkey);
                if (setting != null)
                {
                    found = true;
                    result = setting.Value;
                }
            }

            // The exception is thrown after the lock is released.
            if (!found)
                throw new SettingNotFoundException("cannot find setting with id: " + settingkey);

            return result;
        }

        public TEnum GetEnumValue<TEnum>(ushort settingKey)
        {
            var result = GetStringValue(settingKey);
            // Enum.Parse accepts member names (case-sensitive) or numeric text and throws
            // ArgumentException otherwise.
            return (TEnum)Enum.Parse(typeof(TEnum), result);
        }

        /// <summary>
        /// Only a missing key yields the default; a present value that does not parse still throws
        /// from GetIntValue.
        /// </summary>
        public int TryGetIntValue(ushort settingkey, int defaultIfNotFound)
        {
            if (!Exists(settingkey))
                return defaultIfNotFound;

            return GetIntValue(settingkey);
        }

        public long TryGetLongValue(ushort settingkey, long defaultIfNotFound)
        {
            if (!Exists(settingkey))
                return defaultIfNotFound;
            return GetLongValue(settingkey);
        }

        public double TryGetDoubleValue(ushort settingkey, double defaultIfNotFound)
        {
            if (!Exists(settingkey))
                return defaultIfNotFound;
            return GetDoubleValue(settingkey);
        }

        public bool TryGetBoolValue(ushort settingkey, bool defaultIfNotFound)
        {
            if (!Exists(settingkey))
                return defaultIfNotFound;
            return GetBoolValue(settingkey);
        }

        /// <summary>
        /// A missing key and a stored empty value both come back as an empty string.
        /// </summary>
        public string TryGetStringValue(ushort settingkey)
        {
            if (!Exists(settingkey))
                return string.Empty;
            return GetStringValue(settingkey);
        }

        public TEnum TryGetEnumValue<TEnum>(ushort settingKey, TEnum defaultIfNotFound)
            where TEnum : struct
        {
            if (!Exists(settingKey))
                return defaultIfNotFound;

            var strVal = GetStringValue(settingKey);
            TEnum result = default(TEnum);
            // Enum.TryParse also accepts numeric text, so "7" parses even when no member has that
            // value; other unparseable text falls back to the default.
            if (Enum.TryParse(strVal, out result))
                return result;
            
            return defaultIfNotFound;
        }

        public void SetIntValue(ushort settingkey, int value)
        {
            var strVal = value.ToString(mNumberFormatter);
            SetStringValue(settingkey, strVal);
        }

        public void SetLongValue(ushort settingkey, long value)
        {
            var strVal = value.ToString(mNumberFormatter);
            SetStringValue(settingkey, strVal);
        }

        public void SetDoubleValue(ushort settingkey, double value)
        {
            var strVal = value.ToString(mNumberFormatter);
            SetStringValue(settingkey, strVal);
        }

        public void SetBoolValue(ushort settingkey, bool value)
        {
            var strVal = value ? bool.TrueString : bool.FalseString;
            SetStringValue(settingkey, strVal);
        }

        public void SetStringValue(ushort settingkey, string value)
        {
            var settingChanged = false;
            lock (mReadWriteLock)
            {
                var setting = GetSettingsNode().Descendants("setting").
                    FirstOrDefault(n => (int)n.Attribute("key") == settingkey);

                // A new key is appended as the last child of the settings node and saved at once.
                if (setting == null)
                {
                    var settingsNode = GetSettingsNode();
                    settingsNode.Add(new XElement("setting",
                        new XAttribute("key", settingkey),
                        value));

                    Save();
                    settingChanged = true;
                }
                else
                {
                    // Ordinal comparison: an identical value causes neither a save nor a
                    // SettingChanged event.
                    if (!string.Equals(setting.Value, value))
                    {
                        setting.Value = value;
                        Save();
                        settingChanged = true;
                    }
                }
            }

            // Raised after the lock is released, so handlers run without holding up other readers
            // and writers.
            if (settingChanged)
                OnSettingChanged(settingkey);
        }

        public void DeleteSetting(ushort settingKey)
        {
            lock (mReadWriteLock)
            {
                XElement setting = GetSettingsNode().Descendants("setting").
                    FirstOrDefault(n => (int)n.Attribute("key") == settingKey);

                // A missing key is a no-op, and deleting raises no SettingChanged event.
                if (setting != null)
                {
                    setting.Remove();
                    Save();
                }
            }
        }

        public virtual void RefreshSettings()
        {
            // Starts true only when the file had to be extracted; it later decides which of the
            // two hooks runs.
            var settingsExtracted = !mFileSystem.FileExists(mSettingsFileFullPath);

            if (settingsExtracted)
                ExtractDefaultSettingsFile();

            try
            {
                mSettingsDocument = XDocument.Load(mSettingsFileFullPath);

                // A freshly extracted default file is current, so only an existing file is updated.
                if (!settingsExtracted)
                    settingsExtracted = UpdateSettingsFile();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading settings file {0}", mSettingsFileFullPath);
                RecreateSettingsFile();
                settingsExtracted = true;
            }

            // A refresh that completes runs exactly one hook: extraction covers a missing,
            // recreated or version-updated file.
            if (settingsExtracted)
                OnSettingsFileExtracted();
            else
                OnSettingsFileLoaded();
        }

        public event SettingChangedEventHandler SettingChanged;

        #endregion

        #region Protected members

        /// <summary>
        /// Returns the element whose descendant "setting" elements hold the values; used inside
        /// every locked lookup and edit.
        /// </summary>
        protected abstract XElement GetSettingsNode();

        protected abstract byte[] GetDefaultSettingsFileBytes();

        protected void Save()
        {
            try
            {
                mSettingsDocument.Save(mSettingsFileFullPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "error while saving xml settings file");
                // Callers see only SettingsException; the original error is only logged.
                throw new SettingsException("could not save the xml settings file");
            }
        }

        protected virtual void OnSettingsFileExtracted()
        {
        }

        protected virtual void OnSettingsFileLoaded()
        {
        }

        #endregion

        #region Private members

        /// <summary>
        /// This method is called to update the settings document with new settings, when the version has been changed
        /// </summary>
        /// <returns>true if the settings document has been updated</returns>
        private bool UpdateSettingsFile()
        {
            // The base returns null, meaning no versioning; subclasses that override supply the
            // version element and the ordered updates.
            var updateData = GetDocumentUpdateData();

            if (updateData == null || !updateData.Updates.Any())
                return false;

            var updates = updateData.Updates;
            var versionNode = updateData.VersionNode;

            double currentVersion = 0;

            // The version text is read with invariant formatting; unreadable text discards the
            // file in favour of the defaults and counts as updated.
            if (!double.TryParse(versionNode.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out currentVersion))
            {
                Log.Debug("Parsing of the version of the document {0} failed. Will recreate it", mSettingsFileFullPath);
                this.RecreateSettingsFile();
                return true;
            }

            // Example: stored version 2 and updates at 1.0, 2.0 and 3.0 leave only the 3.0 update
            // to apply.
            var notSyncedUpdates = updates.Where(u => DoubleUtil.GreaterThan(u.Version, currentVersion)).ToArray();

            if (notSyncedUpdates.Length == 0)
                return false;

            ApplyUpdates(notSyncedUpdates, versionNode);

            return true;
        }

        private void ApplyUpdates(ISettingsDocumentUpdate[] updates, XElement versionNode)
        {
            try
            {
                foreach (var u in updates)
                    u.Apply(mSettingsDocument);

                // The new version is taken from the last pending update in list order, e.g. "3" in
                // the example above, so the updates are expected in ascending order.
                versionNode.Value = updates.Last().Version.ToString(CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while trying to update document");
                throw new SettingsException(string.Format("Could not update settings file {0}", mSettingsFileFullPath), ex);
            }

            // The file is written only after all updates and the new version succeeded; on failure
            // nothing is saved.
            Save();
        }

        protected virtual SettingsDocumentUpdateData GetDocumentUpdateData()
        {
            return null;
        }

        protected void RecreateSettingsFile()
        {
            Log.Debug("Trying to recreate the settings file");
            // Deletion must succeed first, because ExtractDefaultSettingsFile opens with
            // CreateNew.
            if (!mFileSystem.DeleteFile(mSettingsFileFullPath, false))
                throw new SettingsException("Recreating Settings file failed. Cannot delete the file");

            ExtractDefaultSettingsFile();
            try
            {
                mSettingsDocument = XDocument.Load(mSettingsFileFullPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "error while loading application settings file");
                throw new SettingsException("could not load the application settings file");
            }
        }

        private void ExtractDefaultSettingsFile()
        {
            try
            {
                var dir = Path.GetDirectoryName(mSettingsFileFullPath);

                if (!mFileSystem.DirectoryExists(dir))
                    mFileSystem.CreateDirectory(dir);

                var data = GetDefaultSettingsFileBytes();

                // CreateNew throws if the file already exists, so callers reach this only when the
                // file is absent or was just deleted.
                using (var fileStream = mFileSystem.OpenFileStream(mSettingsFileFullPath, FileMode.CreateNew))
                {
                    fileStream.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "error while trying to extract default settings file");
                throw new SettingsException(string.Format("settings file {0} does not exist and error has occured while trying to extract the default one", mSettingsFileFullPath), ex);
            }
        }

        protected virtual void OnSettingChanged(ushort settingkey)
        {
            // The local copy keeps an unsubscribe between the null check and the call from causing
            // a null invocation.
            var handler = SettingChanged;
            if (handler != null)
                handler(this, new SettingChangedEventArgs(settingkey));
        }
        #endregion


    }
}
