/*
 * Reads and writes typed workspace settings, each keyed by a ushort, through an XML-based settings
 * provider. Initialize stores the settings file path. The first request for the settings node
 * checks that the file's directory exists and calls RefreshSettings once. Every call after that
 * reads the workspace/settings element of the loaded document. All typed getters and setters go
 * through GetStringSettingValue and SetStringSettingValue: numbers are converted with
 * mNumberFormatter and booleans with bool.TrueString and bool.FalseString. A setting that is not
 * found reads as an empty string, and the typed getters turn that into their fallback value.
 */
namespace Connecter {
    using System;
    using System.IO;
    using System.Xml.Linq;

    using Connecter.Model;
    using Connecter.Model.Properties;

    using sybelio.Diagnostics;
    using sybelio.IO;

    /// <summary>
    /// This is a workspace file settings provider.
    /// </summary>
    internal class WorkspaceSettingsProvider : BaseXmlSettingsProvider, IWorkspaceSettingsProvider {


        #region C & D Tor -

        public WorkspaceSettingsProvider(IFileSystem fileSystem)
            : base(fileSystem) {

        }

        #endregion


        #region Public Methods [Workspace standard] -

        /// <summary>
        /// Call this before any read or write, because GetSettingsNode takes the directory to check
        /// from the stored path.
        /// </summary>
        public void Initialize(string settingsFileFullPath) {
            mSettingsFileFullPath = settingsFileFullPath;
            mIsInitialized = true;
        }

        #endregion


        #region Public Methods [Getting workspace settings] -

        /// <summary>
        /// An IOException from the base check is logged and reported as false. Any other exception
        /// is logged and then rethrown.
        /// </summary>
        public override bool Exists(ushort settingkey) {
            try {
                return base.Exists(settingkey);
            } catch (System.Exception ex) {
                Log.Error(ex, "exception occured while trying to check if settings exists {0}", settingkey);
                if (!(ex is IOException)) {
                    throw;
                }
            }

            return false;
        }

        /// <summary>
        /// An empty or missing value returns valueIfNotFound, so GetIntSettingValue(k, 5) on an
        /// absent key gives 5. Text such as "42" parses to 42. Non-numeric text makes int.Parse
        /// throw FormatException, and a value too large for int throws OverflowException.
        /// </summary>
        public int GetIntSettingValue(ushort settingkey, int valueIfNotFound = 0) {
            var value = GetStringSettingValue(settingkey);
            if (string.IsNullOrEmpty(value)) {
                return valueIfNotFound;
            }
            // This uses the same formatter as SetIntSettingValue, so any stored value round-trips.
            return int.Parse(value, mNumberFormatter);
        }

        public long GetLongSettingValue(ushort settingkey, long valueIfNotFound = 0) {
            var value = GetStringSettingValue(settingkey);
            if (string.IsNullOrEmpty(value)) {
                return valueIfNotFound;
            }
            return long.Parse(value, mNumberFormatter);
        }

        public double GetDoubleSettingValue(ushort settingkey, double valueIfNotFound = 0) {
            var value = GetStringSettingValue(settingkey);
            if (string.IsNullOrEmpty(value)) {
                return valueIfNotFound;
            }
            return double.Parse(value, mNumberFormatter);
        }

        /// <summary>
        /// An empty or missing value reads as false. bool.Parse accepts "True" or "False" in any
        /// letter case, but throws FormatException on other text such as "1".
        /// </summary>
        public bool GetBoolSettingValue(ushort settingkey) {
            var value = GetStringSettingValue(settingkey);
            if (string.IsNullOrEmpty(value)) {
                return false;
            }

            return bool.Parse(value);
        }

        /// <summary>
        /// SettingNotFoundException becomes an empty string. Because of that, a key that is missing
        /// and a key stored as empty look the same to every typed getter. Any other exception is
        /// logged with the key and rethrown.
        /// </summary>
        public string GetStringSettingValue(ushort settingkey) {
            try {
                return GetStringValue(settingkey);
            } catch (SettingNotFoundException) {
                return string.Empty;
            } catch (Exception ex) {
                Log.Error(ex, "exception occured while trying to read setting - " + settingkey);

                throw;
            }
        }

        #endregion


        #region Public Methods [Setting workspace settings] -

        /// <summary>
        /// This formats with mNumberFormatter, the same formatter GetIntSettingValue parses with.
        /// The Long and Double setters below pair with their getters in the same way.
        /// </summary>
        public void SetIntSettingValue(ushort settingkey, int value) {
            var valueharacterValue = value.ToString(mNumberFormatter);
            SetStringSettingValue(settingkey, valueharacterValue);
        }

        public void SetLongSettingValue(ushort settingkey, long value) {
            var valueharacterValue = value.ToString(mNumberFormatter);
            SetStringSettingValue(settingkey, valueharacterValue);
        }

        public void SetDoubleSettingValue(ushort settingkey, double value) {
            var valueharacterValue = value.ToString(mNumberFormatter);
            SetStringSettingValue(settingkey, valueharacterValue);
        }

        public void SetBoolSettingValue(ushort settingkey, bool value) {
            // This writes "True" or "False", which bool.Parse in GetBoolSettingValue reads back.
            var valueharacterValue = value ? bool.TrueString : bool.FalseString;
            SetStringSettingValue(settingkey, valueharacterValue);
        }


        /// <summary>
        /// On failure the key and the value are both logged, and the original exception is rethrown
        /// unchanged.
        /// </summary>
        public void SetStringSettingValue(ushort settingkey, string value) {
            try {
                SetStringValue(settingkey, value);
            } catch (Exception ex) {
                var message = string.Format("exception occured while trying to write setting to workspace key: {0}, value: {1}", settingkey, value);
                Log.Error(ex, message);

                throw;
            }
        }

        #endregion


        #region Overrides of BaseXmlSettingsProvider -

        /// <summary>
        /// This is set only after RefreshSettings succeeds. If the directory check throws, the flag
        /// stays false and the next call tries again.
        /// </summary>
        private bool mIsFileExtracted;

        protected override XElement GetSettingsNode() {
            if (!mIsFileExtracted) {
                var directory = Path.GetDirectoryName(mSettingsFileFullPath);

                // A missing settings directory fails the read with an IOException. Exists turns
                // that into false, while the string getter and setter log it and rethrow.
                if (!mFileSystem.DirectoryExists(directory)) {
                    throw new IOException(String.Format("Extracting settings file for workspace {0} failed, settings dir is missing", directory));
                }

                RefreshSettings();
                mIsFileExtracted = true;
            }

            // XContainer.Element returns null when the name is absent. A root with no workspace
            // child therefore throws NullReferenceException here, and a missing settings child
            // returns null.
            return mSettingsDocument.Root.Element("workspace").Element("settings");
        }
        /// <summary>
        /// This supplies the default workspace settings bytes, taken from the embedded resources,
        /// to the base provider.
        /// </summary>
        protected override byte[] GetDefaultSettingsFileBytes() {
            return Resources.default_workspace_settings;
        }
        
        #endregion
    }
}
