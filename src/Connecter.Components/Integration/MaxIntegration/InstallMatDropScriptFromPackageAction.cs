/*
 * Replaces the installed material drop script with the contents of a supplied zip package, then
 * hands the extracted script to the Max installer. Execute removes the old script and manifest,
 * unpacks the archive into the script installation directory, reads the script back and runs the
 * installer on it. Any exception along the way is logged and swallowed, so callers get no failure
 * signal.
 */
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.IO.Compression;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class InstallMatDropScriptFromPackageAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly InstallMatDropScriptFromPackageActionParams mParams;
		private readonly FilePath mScriptFilePath;
		private readonly FilePath mScriptManifestFilePath;
		private readonly DirectoryPath mScriptDesctinationDirectory;

		public InstallMatDropScriptFromPackageAction(IFileSystem fileSystem, InstallMatDropScriptFromPackageActionParams prms)
		{
			mFileSystem = fileSystem;
			mParams = prms;
			mScriptManifestFilePath = MaxIntegrationSettings.MatDropScriptManifestFilePath;
			mScriptFilePath = MaxIntegrationSettings.MatDropScriptPackageDestinationFilePath;
			mScriptDesctinationDirectory = MaxIntegrationSettings.ScriptInstallationDirectory;
		}

		public void Execute()
		{
			try
			{
				// The old script and manifest go first, so the extraction below, which passes no
				// overwrite flag, does not find them already in place.
				DeleteScriptFiles();

				mParams.PackageBytes.ReadAsArchive(delegate (ZipArchive archive)
				{
					archive.ExtractToDirectory(mScriptDesctinationDirectory.FullPath);
				});

				InstallScriptToMax();
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while installing new version for max drop script");
			}
		}

		private void InstallScriptToMax()
		{
			// Reads from the path the archive is expected to produce; if the package lacks that
			// file, the read throws and Execute logs it.
			FilePath scriptFilePath = MaxIntegrationSettings.MatDropScriptPackageDestinationFilePath;
			byte[] matDropScriptBytes = mFileSystem.ReadFileBytes(scriptFilePath);
			MatDropScriptInstaller matDropScriptInstaller = new MatDropScriptInstaller(mFileSystem, matDropScriptBytes);
			InstallMatDropScriptResult result = matDropScriptInstaller.Run();
			if (result.HasFailed)
			{
				Log.Error(result.Exception, "Error while extracting MatDropScript");
			}
		}

		private void DeleteScriptFiles()
		{
			mFileSystem.DeleteFile(mScriptFilePath);
			mFileSystem.DeleteFile(mScriptManifestFilePath);
		}
	}

	internal class InstallMatDropScriptFromPackageActionParams
	{
		public byte[] PackageBytes { get; private set; }

		public InstallMatDropScriptFromPackageActionParams(byte[] packageBytes)
		{
			PackageBytes = packageBytes;
		}
	}
}
