/*
 * Copies the material-drop script bytes into the startup scripts folder of each 3ds Max version
 * folder found under the per-user application data root. Run wraps the whole pass and turns any
 * exception into a failed InstallMatDropScriptResult instead of throwing, so callers must inspect
 * the result.
 */
using System;
using System.IO;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class MatDropScriptInstaller
	{
		private const string ScriptInstallSubdirPath = "ENU\\scripts\\startup";

		private readonly IFileSystem mFileSystem;

		private readonly byte[] mDropScriptFileBytes;

		public MatDropScriptInstaller(IFileSystem fileSystem, byte[] dropScriptFileBytes)
		{
			this.mFileSystem = fileSystem;
			this.mDropScriptFileBytes = dropScriptFileBytes;
		}

		public InstallMatDropScriptResult Run()
		{
			InstallMatDropScriptResult result;
			try
			{
				DirectoryPath maxVersionsRootDirectoryPathInAppData = MaxFoldersService.MaxVersionsRootDirectoryPathInAppData;
				// A missing root means there are no 3ds Max user folders, which still counts as
				// success with nothing written.
				if (this.mFileSystem.DirectoryExists(maxVersionsRootDirectoryPathInAppData))
				{
					this.InstallScriptToFolders(maxVersionsRootDirectoryPathInAppData);
				}
				result = InstallMatDropScriptResult.Successful();
			}
			catch (Exception ex)
			{
				// Folders handled before the failure keep the script already written to them;
				// nothing is rolled back.
				result = InstallMatDropScriptResult.Failed(ex);
			}
			return result;
		}

		private void InstallScriptToFolders(DirectoryPath maxVersionsRootFolder)
		{
			foreach (DirectoryPath rootDirectoryOfAnInstalledMaxApp in this.mFileSystem.SafelyEnumerateSubdirectories(maxVersionsRootFolder, SearchOption.TopDirectoryOnly))
			{
				DirectoryPath childDirectoryPath = rootDirectoryOfAnInstalledMaxApp.GetChildDirectoryPath("ENU\\scripts\\startup");
				this.mFileSystem.CreateDirectoryIfNotExists(childDirectoryPath);
				FilePath filePath = childDirectoryPath.GetFilePath(MaxIntegrationSettings.MatDropScriptFileName);
				this.mFileSystem.WriteDataToFile(filePath, this.mDropScriptFileBytes);
			}
		}
	}
}
