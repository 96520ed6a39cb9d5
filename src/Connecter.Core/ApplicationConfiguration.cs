/*
 * Keeps the application-wide active workspace type in a JSON file, "appconfig.json", inside a data
 * directory supplied at startup. Initialize must run first: it stores the directory, then moves
 * any old "ActiveWorkspaceType" entry from the executable's App.config appSettings into the JSON
 * file and deletes it from App.config. Reads go through LoadConfigContent, which returns version 1
 * with WorkspaceType.Unknown when the file is missing, empty, unparseable or deserializes to null.
 * Each write replaces the whole file. App.config access is wrapped so that any exception comes out
 * as AppConfigException naming the key.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Connecter;
using Newtonsoft.Json;

namespace Connecter
{
    /// <summary>
    /// This class holds application settings (not workspace settings)
    /// </summary>
    public static class ApplicationConfiguration
    {
        /// <summary>
        /// Shape written to and read from the JSON file. Json.NET uses the public parameterless
        /// constructor during deserialization when one exists.
        /// </summary>
        private class AppConfigContent
        {
            public int Version { get; set; }
            public WorkspaceType WorkspaceType { get; set; }

            public AppConfigContent()
            {}

            public AppConfigContent(int version, WorkspaceType workspaceType)
            {
                Version = version;
                WorkspaceType = workspaceType;
            }
        }

        /// <summary>
        /// Written into every saved file, but LoadConfigContent never compares the stored Version
        /// against it.
        /// </summary>
        private const int AppConfigurationFileVersion = 1;
        private const string AppConfigurationFileName = "appconfig.json";
        /// <summary>
        /// Set only by Initialize. Until then GetAppConfigurationFilePath hands null to
        /// Path.Combine, which throws ArgumentNullException.
        /// </summary>
        private static string msApplicationDataDirectory;

        private static string GetAppConfigurationFilePath()
        {
            return Path.Combine(msApplicationDataDirectory, AppConfigurationFileName);
        }

        #region Initialization
        /// <summary>
        /// Must run before GetActiveWorkspaceType or SetActiveWorkspaceType, because both build the
        /// file path from the stored directory.
        /// </summary>
        public static void Initialize(string applicationDataDirectory)
        {
            msApplicationDataDirectory = applicationDataDirectory;
            SettingsMigration(applicationDataDirectory);
        }
        #endregion

        #region SettingsMigration

        /// <summary>
        /// One-time move: a non-empty ActiveWorkspaceType value is deleted from App.config and
        /// saved to the JSON file, so later runs find no key and do nothing. Parsing ignores case,
        /// and a value such as "foo" that matches no enum member is saved as Unknown.
        /// </summary>
        private static void SettingsMigration(string applicationDataDirectory)
        {
            string activeWorkspaceTypeString = TryGetSettingValueString("ActiveWorkspaceType");

            WorkspaceType activeWorkspaceType = WorkspaceType.Unknown;
            if (!string.IsNullOrEmpty(activeWorkspaceTypeString))
            {
                RemoveSettingsValue("ActiveWorkspaceType"); // Remove from App.config file

                if (!Enum.TryParse(activeWorkspaceTypeString, true, out activeWorkspaceType))
                {
                    activeWorkspaceType = WorkspaceType.Unknown;
                }

                SaveAppConfiguration(activeWorkspaceType);
            }
        }

        #endregion

        public static WorkspaceType GetActiveWorkspaceType()
        {
            // A missing or unreadable JSON body reads as Unknown rather than failing.
            return LoadConfigContent().WorkspaceType;
        }

        public static void SetActiveWorkspaceType(WorkspaceType workspaceType)
        {
            SaveAppConfiguration(workspaceType);
        }

        /// <summary>
        /// A missing key gives null from TryGetSettingValueString, which bool.TryParse rejects, so
        /// the method returns false with value false. Parsing ignores case, so "True" and "false"
        /// both succeed.
        /// </summary>
        private static bool TryGetSettingValueBool(string key, out bool value)
        {
            string strVal = TryGetSettingValueString(key);
            if (bool.TryParse(strVal, out value))
            {
                return true;
            }

            value = false;
            return false;
        }

        #region App settings (in .config file)

        /// <summary>
        /// Stores bool.ToString(), that is "True" or "False", which TryGetSettingValueBool parses
        /// back.
        /// </summary>
        private static void SetSettingValueBool(string key, bool value)
        {
            SetSettingValueString(key, value.ToString());
        }

        /// <summary>
        /// Opens the executable's configuration afresh on each call and returns null when the key
        /// is absent. Any exception, including one from opening the file, is rethrown as
        /// AppConfigException.
        /// </summary>
        private static string TryGetSettingValueString(string key)
        {
            try
            {
                var appConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settingsCollection = appConfig.AppSettings.Settings;

                if (settingsCollection.AllKeys.Contains(key))
                {
                    return settingsCollection[key].Value;
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new AppConfigException(string.Format("Cannot get app setting '{0}' value", key), ex);
            }
        }

        /// <summary>
        /// Adds the key when absent and overwrites its value otherwise, then saves the
        /// configuration file.
        /// </summary>
        private static void SetSettingValueString(string key, string value)
        {
            try
            {
                var appConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settingsCollection = appConfig.AppSettings.Settings;
                if (!settingsCollection.AllKeys.Contains(key))
                {
                    settingsCollection.Add(key, value);
                }
                else
                {
                    settingsCollection[key].Value = value;
                }
                appConfig.Save();
            }
            catch (Exception ex)
            {
                throw new AppConfigException(string.Format("Cannot set app setting '{0}' value", key), ex);
            }
        }

        /// <summary>
        /// Removing an absent key changes nothing and does not save.
        /// </summary>
        private static void RemoveSettingsValue(string key)
        {
            try
            {
                var appConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settingsCollection = appConfig.AppSettings.Settings;
                if (settingsCollection.AllKeys.Contains(key))
                {
                    settingsCollection.Remove(key);
                    appConfig.Save();
                }
            }
            catch (Exception ex)
            {
                throw new AppConfigException(string.Format("Cannot set app setting '{0}' value", key), ex);
            }
        }
        #endregion

        /// <summary>
        /// File.ReadAllText sits outside the try, so read errors reach the caller. Only
        /// deserialization errors and a null result fall back to the default content.
        /// </summary>
        private static AppConfigContent LoadConfigContent()
        {
            var configFilePath = GetAppConfigurationFilePath();
            if (File.Exists(configFilePath))
            {
                var json = File.ReadAllText(configFilePath);
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        var appConfigContent = JsonConvert.DeserializeObject<AppConfigContent>(json);
                        if (appConfigContent != null)
                        {
                            return appConfigContent;
                        }
                    }
                    catch (Exception)
                    {}
                }
            }

            // If we are here, there is no app configuration on disc or there was an error deserialization json, so return empty configuration
            return new AppConfigContent(AppConfigurationFileVersion, WorkspaceType.Unknown);
        }

        /// <summary>
        /// Serializes indented and overwrites any existing file. Only the workspace type comes from
        /// the caller; Version is always the current constant.
        /// </summary>
        private static void SaveAppConfiguration(WorkspaceType workspaceType)
        {
            File.WriteAllText(GetAppConfigurationFilePath(), JsonConvert.SerializeObject(new AppConfigContent(AppConfigurationFileVersion, workspaceType), Formatting.Indented));
        }
    }

    /// <summary>
    /// The two-argument constructor keeps the underlying failure as InnerException.
    /// </summary>
    [Serializable]
    public class AppConfigException : Exception
    {
		public AppConfigException(string message)
			: base(message)
		{
		}

		public AppConfigException(string message, Exception inner)
			: base(message, inner)
		{
		}
    }
}
