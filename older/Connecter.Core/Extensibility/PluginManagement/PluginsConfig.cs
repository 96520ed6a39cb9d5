namespace Connecter.Extensibility.PluginManagement
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using sybelio.Diagnostics;
    using Newtonsoft.Json;

    internal class PluginsConfig
    {
        #region Static members

        private static readonly object mLock = new object();

        /// <summary>
        /// Loads plugins config from given file.
        /// </summary>
        /// <param name="pluginsConfigFilePath">Path to plugins config file.</param>
        /// <param name="currentSdkVersion">id of currently running sdk version</param>
        /// <returns>instance of plugins config</returns>
        public static PluginsConfig LoadFromFile(string pluginsConfigFilePath, string currentSdkVersion)
        {
            lock (mLock)
            {
                PluginsConfig config = null;
                bool createEmpty = false;
                if (!File.Exists(pluginsConfigFilePath)) createEmpty = true;
                else
                {
                    try
                    {
                        string json = JsonFileReader.GetJsonFileContent(pluginsConfigFilePath);
                        config = new PluginsConfig(pluginsConfigFilePath);
                        JsonConvert.PopulateObject(json, config);
                        if (config.Plugins.Count > 0)
                        {
                            //updating name of each assembly manifest file name without extension
                            //removing requirement for plugin name to actual plugin assembly manifest file name without extension
                            foreach (var plugin in config.Plugins)
                                plugin.Name = Path.GetFileNameWithoutExtension(plugin.AssemblyManifestPath);
                            config.Save();
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Error(exc, "Error while trying to deserialize config file content");
                        config = PluginsConfig.Empty(pluginsConfigFilePath, currentSdkVersion);
                    }

                }
                
                if (createEmpty)
                {
                    config = PluginsConfig.Empty(pluginsConfigFilePath, currentSdkVersion);
                    config.Save();
                }

                return config;
            }
        }

        private static PluginsConfig Empty(string pluginsConfigFilePath, string sdkVersion)
        {
            return new PluginsConfig(pluginsConfigFilePath) { SdkVersion = sdkVersion, Plugins = new List<PluginEntry>()};
        }

        #endregion

        #region Non static

        private readonly string mPluginsConfigFilePath;

        /// <summary>
        /// Creates new instance of <see cref="PluginsConfig"/>
        /// </summary>
        /// <param name="pluginsConfigFilePath">path to config</param>
        public PluginsConfig(string pluginsConfigFilePath)
        {
            mPluginsConfigFilePath = pluginsConfigFilePath;
        }

        /// <summary>
        /// Saves config changes to file.
        /// </summary>
        public void Save()
        {
            lock (mLock)
            {
                File.WriteAllText(mPluginsConfigFilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
            }
        }

        /// <summary>
        /// Gets or sets id of sdk version for whichc plugins config
        /// content was prepared for.
        /// </summary>
        public string SdkVersion { get; set; }

        /// <summary>
        /// Gets or sets list of plugins stored in this config
        /// </summary>
        public List<PluginEntry> Plugins { get; set; }

        #endregion
    }
}
