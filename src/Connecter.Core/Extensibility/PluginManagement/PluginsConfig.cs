/*
 * Reads and writes the JSON file that lists installed plugins and the SDK version. When the file
 * is missing, LoadFromFile writes and returns a fresh empty config. When parsing fails, it returns
 * an empty config marked unreadable without writing it. A loaded file has every plugin name reset
 * from its manifest file name and is saved back. A single lock shared by all instances covers
 * loading and saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

using sybelio.Diagnostics;

namespace Connecter.Extensibility.PluginManagement
{
	internal class PluginsConfig
	{
		/// <summary>
		/// The field is static, so it serializes file access across every config instance in the
		/// process.
		/// </summary>
		private static readonly object mLock = new object();
		private readonly string mPluginsConfigFilePath;

		public static PluginsConfig LoadFromFile(string pluginsConfigFilePath, string currentSdkVersion)
		{
			PluginsConfig config;
			lock (mLock)
			{
				config = null;
				bool fileWasEmpty = false;

				if (!File.Exists(pluginsConfigFilePath))
				{
					fileWasEmpty = true;
				}
				else
				{
					try
					{
						string json = JsonFileReader.GetJsonFileContent(pluginsConfigFilePath);

						config = new PluginsConfig(pluginsConfigFilePath);
						// PopulateObject fills this instance, so the file path set by the
						// constructor is kept.
						JsonConvert.PopulateObject(json, config);

						if (config.Plugins.Count > 0)
						{
							foreach (var plugin in config.Plugins)
							{
								// Fixing legacy files <| Override name with file name
								plugin.Name = Path.GetFileNameWithoutExtension(plugin.AssemblyManifestPath);
							}

							// Save takes the same lock again; Monitor locks are reentrant for the
							// owning thread, so this does not block.
							config.Save();
						}
					}
					catch (Exception exc)
					{
						Log.Error(exc, "Error while trying to deserialize config file content");
						config = Empty(pluginsConfigFilePath, currentSdkVersion);
						config.IsUnreadable = true;
					}
				}

				if (fileWasEmpty)
				{
					config = Empty(pluginsConfigFilePath, currentSdkVersion);
					config.Save();
				}
			}

			return config;
		}

		private static PluginsConfig Empty(string pluginsConfigFilePath, string sdkVersion)
		{
			return new PluginsConfig(pluginsConfigFilePath)
			{
				SdkVersion = sdkVersion,
				Plugins = new List<PluginEntry>()
			};
		}

		public string SdkVersion
		{
			get;
			set;
		}

		public List<PluginEntry> Plugins
		{
			get;
			set;
		}

		/// <summary>
		/// Set when the file exists but could not be read; the start does not save such a config over it.
		/// </summary>
		[JsonIgnore]
		internal bool IsUnreadable
		{
			get;
			private set;
		}

		public PluginsConfig(string pluginsConfigFilePath)
		{
			this.mPluginsConfigFilePath = pluginsConfigFilePath;
		}

		public void Save()
		{
			lock (mLock)
			{
				File.WriteAllText(this.mPluginsConfigFilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
			}
		}
	}
}
