/*
 * Holds an in-memory plugin package: its version, the raw archive bytes and an optional config
 * file. ConfigFileData works out where that config file goes under a destination directory,
 * optionally inside a subdirectory.
 */
using Connecter.IO;

namespace Connecter.Components.Integration
{
	internal class PluginData
	{
		public VersionInfo Version { get; private set; }
		public byte[] PluginArchiveData { get; private set; }
		public ConfigFileData ConfigFileData { get; private set; }
		public PluginData(VersionInfo version, byte[] pluginArchiveData, ConfigFileData configFileData = null)
		{
			Version = version;
			PluginArchiveData = pluginArchiveData;
			ConfigFileData = configFileData;
		}
	}

	internal class ConfigFileData
	{
		public FileName FileName { get; private set; }
		public byte[] Content { get; private set; }
		public DirectoryName SubDirectoryName { get; private set; }

		/// <summary>
		/// Passes DirectoryName.Empty, so GetPathInDirectory puts the file directly in the
		/// destination directory.
		/// </summary>
		public ConfigFileData(FileName configFileName, byte[] content)
			: this(configFileName, content, DirectoryName.Empty)
		{}

		public ConfigFileData(FileName configFileName, byte[] content, DirectoryName subDirectoryName)
		{
			FileName = configFileName;
			Content = content;
			SubDirectoryName = subDirectoryName;
		}

		public FilePath GetPathInDirectory(DirectoryPath destDirectory)
		{
			// With a subdirectory, a destination D gives D/sub/FileName; with a null or empty one,
			// it gives D/FileName.
			if (!SubDirectoryName.IsNullOrEmpty())
				return destDirectory.GetChildDirectoryPath(SubDirectoryName)
					.GetFilePath(FileName);

			return destDirectory.GetFilePath(FileName);
		}
	}
}
