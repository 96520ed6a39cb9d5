/*
 * Turns Unreal Engine folder names and other text into UnrealEngineVersion values. Text goes
 * through prefix removal, then suffix detection, then version parsing. GetEngineVersionFromPath
 * applies these steps to the folder names of a path and keeps the first name that parses.
 */
using Connecter.IO;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal static class UnrealEngineFoldersService
	{
		private const string EarlyAccessSuffix = "EA";
		private const string UnrealEngineVersionFolderNamePrefix = "UE_";


		/// <summary>
		/// Returns null when no folder name parses, because each failed attempt sets engineVersion
		/// to null.
		/// </summary>
		public static UnrealEngineVersion GetEngineVersionFromPath(DirectoryPath path)
		{
			var folderNames = path.GetDirectoryNamesInPath();
			folderNames.Reverse();

			UnrealEngineVersion engineVersion = null;

			foreach (var folderName in folderNames)
			{
				if (TryGetUnrealEngineVersionFromText(folderName, out engineVersion))
				{
					break;
				}
			}

			return engineVersion;
		}

		public static bool TryGetUnrealEngineVersionFromText(string text, out UnrealEngineVersion result)
		{
			var versionString = ParseEngineVersionText(ProcessUnrealEngineText(text), out var releaseType);

			if (VersionInfo.TryCreateFromString(versionString, out var version))
			{
				result = new UnrealEngineVersion(version, releaseType);
				return true;
			}

			result = null;
			return false;
		}

		private static string ProcessUnrealEngineText(string text)
		{
			if (!text.StartsWith(UnrealEngineVersionFolderNamePrefix))
			{
				return text;
			}

			return text.Remove(0, UnrealEngineVersionFolderNamePrefix.Length);
		}

		/// <summary>
		/// Any text ending in EA counts as early access, and every EA occurrence is removed, so
		/// UE_5.0EA becomes 5.0 with EarlyAccess.
		/// </summary>
		private static string ParseEngineVersionText(string text, out UnrealEngineReleaseType releaseType)
		{
			releaseType = text.EndsWith(EarlyAccessSuffix) ? UnrealEngineReleaseType.EarlyAccess : UnrealEngineReleaseType.Official;

			return text.Replace(EarlyAccessSuffix, string.Empty);
		}
	}
}
