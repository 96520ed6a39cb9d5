/*
 * Keeps the application's active workspace type in an "appconfig.json" file inside the application
 * data directory, with a one-time move of the older "ActiveWorkspaceType" key out of the
 * executable's app settings. Initialize must run first, because it stores the directory that every
 * later path is built from. Reads go through LoadConfigContent, which falls back to a new content
 * object with WorkspaceType.Unknown. Writes go through SaveAppConfiguration, which replaces the
 * whole file. The private app-settings helpers each open and, where they change something, save
 * the executable's configuration on their own, and they wrap any failure in AppConfigException.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Connecter
{
    public static class ApplicationConfiguration
    {
        private const int AppConfigurationFileVersion = 1;
        private const string AppConfigurationFileName = "appconfig.json";

        /// <summary>
        /// Set only by Initialize. While it is null, Path.Combine in GetAppConfigurationFilePath
        /// throws ArgumentNullException, so every load and save depends on Initialize having run.
        /// </summary>
        private static string msApplicationDataDirectory;
        
        private static string GetAppConfigurationFilePath()
        {
            return Path.Combine(msApplicationDataDirectory, AppConfigurationFileName);
        }

        public static void Initialize(string applicationDataDirectory)
        {
            // The directory is assigned before the import below, because SaveAppConfiguration
            // needs it to build the file path.
            msApplicationDataDirectory = applicationDataDirectory;
            
            // Import global settings from Local.config to appconfig.json file.
            // When the import is completed, the old keys will be deleted from the Local.config
            string value = TryGetSettingValueString("ActiveWorkspaceType");
            WorkspaceType workspaceType = WorkspaceType.Unknown;
            if (!string.IsNullOrEmpty(value))
            {
                // Once the key is removed, later calls to Initialize find no value and skip the
                // import, so the JSON file is written from this key at most once per key
                // occurrence.
                RemoveSettingsValue("ActiveWorkspaceType"); //reset it in LocalConfig

                // Parsing ignores case, so "local" and "Local" map to the same member. If the text
                // matches no member, Unknown is saved.
                if (!Enum.TryParse(value, true, out workspaceType))
                {
                    workspaceType = WorkspaceType.Unknown;
                }

                SaveAppConfiguration(workspaceType);
            }
        }

        /// <summary>
        /// Gives Unknown when the file is missing, empty, not valid JSON, or deserializes to null.
        /// </summary>
        public static WorkspaceType GetActiveWorkspaceType()
        {
            var configContent = LoadConfigContent();
            return configContent.WorkspaceType;
        }

        public static void SetActiveWorkspaceType(WorkspaceType workspaceType)
        {
            SaveAppConfiguration(workspaceType);
        }

        /// <summary>
        /// When the key is absent, TryGetSettingValueString returns null and bool.TryParse fails,
        /// so the method reports false with value false. Only the texts "True" and "False", in any
        /// case, parse; "1" does not.
        /// </summary>
        private static bool TryGetSettingValueBool(string key, out bool value)
        {
            string stringRepresentation = TryGetSettingValueString(key);
            bool boolValue;

            if (bool.TryParse(stringRepresentation, out boolValue))
            {
                value = boolValue;
                return true;
            }
            else
            {
                value = false;
                return false;
            }
        }

        /// <summary>
        /// Adds the key when it is new and overwrites it otherwise, then saves the configuration
        /// once per call.
        /// </summary>
        private static void SetSettingValueString(string key, string value)
        {
            try
            {
                System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settingsCollection = configuration.AppSettings.Settings;

                if (!settingsCollection.AllKeys.Contains(key))
                {
                    settingsCollection.Add(key, value);
                }
                else
                {
                    settingsCollection[key].Value = value;
                }

                configuration.Save();
            }
            catch (Exception ex)
            {
                throw new AppConfigException(string.Format("Cannot set app setting '{0}' value", key), ex);
            }
        }

        private static void SetSettingValueBool(string key, bool value)
        {
            SetSettingValueString(key, value.ToString());
        }

        /// <summary>
        /// Returns null for an absent key, so callers cannot tell an absent key from a missing
        /// value except through that null.
        /// </summary>
        private static string TryGetSettingValueString(string key)
        {
            try
            {
                System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settingsCollection = configuration.AppSettings.Settings;

                if (settingsCollection.AllKeys.Contains(key))
                {
                    return settingsCollection[key].Value;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new AppConfigException(string.Format("Cannot get app setting '{0}' value", key), ex);
            }
        }

        private static void RemoveSettingsValue(string key)
        {
            try
            {
                System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settingsCollection = configuration.AppSettings.Settings;

                // Saves only when the key exists, so removing a key that is absent leaves the
                // configuration file untouched.
                if (settingsCollection.AllKeys.Contains(key))
                {
                    settingsCollection.Remove(key);
                    configuration.Save();
                }
            }
            catch (Exception ex)
            {
                throw new AppConfigException(string.Format("Cannot set app setting '{0}' value", key), ex);
            }
        }


        /// <summary>
        /// Loads the app config JSON content from file, or it will return a new config content instance if there is no such file on the requested location.
        /// </summary>
        private static AppConfigContent LoadConfigContent()
        {
            string appConfigFilePath = GetAppConfigurationFilePath();

            if (File.Exists(appConfigFilePath))
            {
                // An empty file skips deserialization and, like a missing file, falls through to
                // the default content below.
                string fileContent = File.ReadAllText(appConfigFilePath);
                if (!string.IsNullOrEmpty(fileContent))
                {
                    try
                    {
                        // Json.NET builds the object through AppConfigContent's public
                        // parameterless constructor and then sets the properties. A parse
                        // exception is caught and also leads to the default.
                        AppConfigContent appConfigContent = JsonConvert.DeserializeObject<AppConfigContent>(fileContent);
                        if (appConfigContent != null)
                        {
                            return appConfigContent;
                        }
                    }
                    catch(Exception)
                    {
                    }
                }
            }

            return new AppConfigContent(AppConfigurationFileVersion, WorkspaceType.Unknown);
        }

        private static void SaveAppConfiguration(WorkspaceType workspaceType)
        {
            // Each save writes a new content object with the current file version. Any other
            // properties in the existing file are replaced, not merged.
            File.WriteAllText(GetAppConfigurationFilePath(), JsonConvert.SerializeObject(new AppConfigContent(AppConfigurationFileVersion, workspaceType), Formatting.Indented));
        }

        /// <summary>
        /// Describes how the app config content will be written in a file.
        /// </summary>
        private class AppConfigContent
        {
            /// <summary>
            /// Written from AppConfigurationFileVersion on every save.
            /// </summary>
            public int Version { get; set; }
            public WorkspaceType WorkspaceType { get; set; }

            /// <summary>
            /// Used by Json.NET when reading the file.
            /// </summary>
            public AppConfigContent()
            {
            }

            public AppConfigContent(int version, WorkspaceType workspaceType)
            {
                this.Version = version;
                this.WorkspaceType = workspaceType;
            }
        }
    }
}
