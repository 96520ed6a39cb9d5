/*
 * Finds the Engine\Plugins folder of the installed engine that matches one version, looking the
 * installation up in the registry on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal class UnrealEnginePluginFolderLocator : IApplicationPluginsFoldersLocator
	{
		private const string PluginDirectorySubPath = @"Engine\Plugins";

		private readonly UnrealEngineVersion mEngineVersion;

		public UnrealEnginePluginFolderLocator(UnrealEngineVersion engineVersion)
		{
			mEngineVersion = engineVersion;
		}

		public IEnumerable<DirectoryPath> Locate()
		{
			var engineInstallDir = TryGetEngineInstallDir();

			// Covers both a missing installation and an installation without a recorded install
			// folder.
			if (engineInstallDir == null)
			{
				return Enumerable.Empty<DirectoryPath>();
			}

			return new IO.DirectoryPath[] {engineInstallDir.GetChildDirectoryPath(PluginDirectorySubPath)};
		}

		private DirectoryPath TryGetEngineInstallDir()
		{
			// The first registry entry equal to the requested version wins.
			var installation = UnrealEngineInstallationsProvider.GetInstallations().FirstOrDefault(i => i.Version == mEngineVersion);

			return installation?.InstallDirectoryPath;
		}
	}
}
