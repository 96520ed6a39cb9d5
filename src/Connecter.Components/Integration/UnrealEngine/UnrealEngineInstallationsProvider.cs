/*
 * Reads installed Unreal Engine versions from the local machine registry. Each subkey name under
 * the engine key is parsed as a version and its InstalledDirectory value is read. Names that do
 * not parse are dropped. The async variant runs the same work on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Connecter.IO;
using Connecter.Services;

using Microsoft.Win32;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal static class UnrealEngineInstallationsProvider
	{
		private const string UnrealEngineSubKey = @"EpicGames\Unreal Engine";

		private const string InstallDirectoryEntry = "InstalledDirectory";

		public static IEnumerable<UnrealEngineInstallation> GetInstallations()
		{
			// Stays null if the registry callback never runs, so callers may get null rather than
			// an empty sequence.
			IEnumerable<UnrealEngineInstallation> result = null;

			WindowsRegistryService.OnKey(RegistryRoot.LocalMachine, UnrealEngineSubKey, unrealEngineKey =>
			{
				// ToArray reads every subkey while unrealEngineKey is in use inside the callback,
				// instead of deferring the query until later.
				result = unrealEngineKey.GetSubKeyNames().Select(engineVersionKeyName => TryGetInsllationInfoFromSubKey(unrealEngineKey, engineVersionKeyName))
					.Where(i => i != null).ToArray();
			});

			return result;
		}

		public static Task<IEnumerable<UnrealEngineInstallation>> GetInstallationsAsync()
		{
			return Task.Run(() => GetInstallations());
		}

		private static UnrealEngineInstallation TryGetInsllationInfoFromSubKey(RegistryKey unrealEngineKey, string engineVersionKeyName)
		{
			// The subkey handle is disposed as soon as its values are read.
			using (var engineVersionKey = unrealEngineKey.OpenSubKey(engineVersionKeyName))
			{
				return TryReadInstallInfoFromEngineVersionKey(engineVersionKey, engineVersionKeyName);
			}
		}

		private static UnrealEngineInstallation TryReadInstallInfoFromEngineVersionKey(RegistryKey engineVersionKey, string engineVersionKeyName)
		{
			UnrealEngineInstallation installation = null;

			if (UnrealEngineFoldersService.TryGetUnrealEngineVersionFromText(engineVersionKeyName, out var engineVersion))
			{
				// Left null when the InstalledDirectory value is missing, so an installation can
				// have a version but no path.
				DirectoryPath installDirectoryPath = null;

				var installFolder = engineVersionKey.GetValue(InstallDirectoryEntry);

				if (installFolder != null)
				{
					installDirectoryPath = StringUtil.ToDirectoryPath(installFolder.ToString());
				}

				installation = new UnrealEngineInstallation(engineVersion, installDirectoryPath);
			}

			return installation;
		}
	}

	internal class UnrealEngineInstallation
	{
		public UnrealEngineVersion Version { get; private set; }
		public DirectoryPath InstallDirectoryPath { get; private set; }

		public UnrealEngineInstallation(UnrealEngineVersion version, DirectoryPath installDirectoryPath)
		{
			Version = version;
			InstallDirectoryPath = installDirectoryPath;
		}
	}
}
