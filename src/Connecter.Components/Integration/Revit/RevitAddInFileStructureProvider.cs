/*
 * Works out where the plugin's files sit inside one Revit add-ins folder. The .addin manifest sits
 * directly in that folder, while the main DLL and manifest.json sit in its "Connecter" child
 * directory. RevitAddInsFolderData bundles a located folder with its version name and whether it
 * is a per-user or machine-wide folder.
 */
using Connecter.IO;
using System.Text.RegularExpressions;
using System.Linq;

namespace Connecter.Components.Integration.Revit
{
	class RevitAddInsFolderData
	{
		public string VersionName { get; private set; }
		public DirectoryPath AddInsDirectoryPath { get; private set; }
		public RevitAddInFolderType AddInFolderType { get; private set; }
		

		public RevitAddInsFolderData(string versionName, DirectoryPath addInsDirectoryPath, RevitAddInFolderType addInsFolderType)
		{
			VersionName = versionName;
			AddInsDirectoryPath = addInsDirectoryPath;
			AddInFolderType = addInsFolderType;
		}
	}


	static class RevitAddInFileStructureProvider
	{
		public static string GetRevitVersionName(DirectoryPath addinsDirectoryPath)
		{
			// Takes the last directory name that contains at least one digit, so for
			// ...\Addins\2023 it returns "2023", and for a path with no digit in any segment it
			// returns null.
			return addinsDirectoryPath.GetDirectoryNamesInPath().LastOrDefault(n => Regex.IsMatch(n, @"(\d+)"));
		}

		public static FilePath GetAddInFilePath(DirectoryPath revitAddInsDirectoryPath)
		{
			return revitAddInsDirectoryPath.GetFilePath("Connecter.Integrations.RevitPlugin.addin");
		}

		public static FilePath GetMainDllFilePath(DirectoryPath revitAddInsDirectoryPath)
		{
			// The same "Connecter" child directory that GetDllsDirectoryPath returns, plus the DLL
			// file name.
			return revitAddInsDirectoryPath.GetChildDirectoryPath("Connecter").GetFilePath("Connecter.Integrations.RevitPlugin.dll");
		}

		public static DirectoryPath GetDllsDirectoryPath(DirectoryPath revitAddInsDirectoryPath)
		{
			return revitAddInsDirectoryPath.GetChildDirectoryPath("Connecter");
		}

		public static FilePath GetManifestFilePath(DirectoryPath addinsDirectoryPath)
		{
			// The JSON manifest is kept beside the DLLs, not beside the .addin file.
			return addinsDirectoryPath.GetChildDirectoryPath("Connecter").GetFilePath("manifest.json");
		}
	}
}
