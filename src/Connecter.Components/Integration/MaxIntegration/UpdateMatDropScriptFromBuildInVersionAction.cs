/*
 * Brings the material drop script up to the built-in version embedded in the resources, then hands
 * it to the Max installer. Execute decides from the manifest on disk and the install options
 * whether to rewrite script and manifest, maps that decision to Initialized, Updated or
 * AlreadyUpToDate, and runs the Max install step afterwards even when nothing was rewritten. Any
 * exception yields Failed.
 */
using Connecter.Integration.Properties;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using System;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class UpdateMatDropScriptFromBuildInVersionAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly UpdateMatDropScriptFromBuildInVersionActionParams mParams;
		private readonly FilePath mScriptFilePath;
		private readonly FilePath mScriptManifestFilePath;

		public UpdateMatDropScriptFromBuildInVersionAction(IFileSystem fileSystem, UpdateMatDropScriptFromBuildInVersionActionParams prms)
		{
			mFileSystem = fileSystem;
			mParams = prms;
			mScriptManifestFilePath = MaxIntegrationSettings.MatDropScriptManifestFilePath;
			mScriptFilePath = MaxIntegrationSettings.MatDropScriptPackageDestinationFilePath;
		}

		public InstallScriptResult Execute()
		{
			InstallScriptResult result = InstallScriptResult.None;
			try
			{
				// The manifest file, not the script file, is what counts as an existing
				// installation here.
				bool scriptExistsInFS = mFileSystem.FileExists(mScriptManifestFilePath);
				if (ShouldExtractScript(scriptExistsInFS))
				{
					ExtractScriptToLocalDirectory();
					if (scriptExistsInFS)
					{
						result = InstallScriptResult.Updated;
					}
					else
					{
						result = InstallScriptResult.Initialized;
					}
				}
				else
				{
					result = InstallScriptResult.AlreadyUpToDate;
				}

				// Runs in the up-to-date case too; a failure reported by the installer is only
				// logged and leaves the result unchanged.
				InstallMatDropScriptToMax();
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while updatnig mat drop script from build in version");
				result = InstallScriptResult.Failed;
			}
			return result;
		}

		/// <summary>
		/// True for ForceInstall, true when no manifest exists, and otherwise only when the
		/// installed version is strictly lower: installed 1.2 against built-in 1.3 extracts, while
		/// 1.3 against 1.3 gives AlreadyUpToDate.
		/// </summary>
		private bool ShouldExtractScript(bool scriptExistsInFS)
		{
			if (mParams.InstallOptions == ScriptInstallOptions.ForceInstall)
			{
				return true;
			}

			if (scriptExistsInFS)
			{
				PluginManifest installedDropScriptManifest = PluginManifestSerializer.DeserializeFromFile(mFileSystem, mScriptManifestFilePath);
				return installedDropScriptManifest.Version < mParams.ScriptVersion;
			}
			return true;
		}

		private void ExtractScriptToLocalDirectory()
		{
			// Deleting both first means a failure partway leaves no manifest behind, so the next
			// run treats the script as missing and writes it again.
			DeleteScriptFiles();

			CreateScript();
			CreateManifest();
		}

		private void CreateScript()
		{
			mFileSystem.CreateFile(mScriptFilePath, Resources.ConnecterMatDrop);
		}

		private void CreateManifest()
		{
			// Records the requested version, which is what ShouldExtractScript compares against on
			// later runs.
			PluginManifest pluginUpdateManifest = new PluginManifest(mParams.ScriptVersion);
			PluginManifestSerializer.SerializeToFile(mFileSystem, mScriptManifestFilePath, pluginUpdateManifest);
		}

		private void DeleteScriptFiles()
		{
			mFileSystem.DeleteFile(mScriptFilePath);
			mFileSystem.DeleteFile(mScriptManifestFilePath);
		}

		private void InstallMatDropScriptToMax()
		{
			byte[] matDropScriptBytes = mFileSystem.ReadFileBytes(mScriptFilePath);
			MatDropScriptInstaller matDropScriptInstaller = new MatDropScriptInstaller(mFileSystem, matDropScriptBytes);
			InstallMatDropScriptResult result = matDropScriptInstaller.Run();
			if (result.HasFailed)
			{
				Log.Error(result.Exception, "Error while extracting MatDropScript");
			}
		}
	}

	internal class UpdateMatDropScriptFromBuildInVersionActionParams
	{
		public VersionInfo ScriptVersion { get; private set; }

		public ScriptInstallOptions InstallOptions { get; private set; }

		public UpdateMatDropScriptFromBuildInVersionActionParams(VersionInfo scriptVersion, ScriptInstallOptions installOptions)
		{
			ScriptVersion = scriptVersion;
			InstallOptions = installOptions;

		}
	}
}
