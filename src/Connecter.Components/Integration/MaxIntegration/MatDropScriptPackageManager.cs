/*
 * Exposes the material drop script as an installable package and hands the actual work to two
 * action classes: one writes the built-in script when it is missing or older, the other unpacks a
 * supplied package. The version comes from the manifest file on disk, read on each request.
 */
using Connecter.Extensibility.Integration;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class MatDropScriptPackageManager : IMaxScriptPackageManager
	{
		private readonly IFileSystem mFileSystem;

		public Guid PackageGuid
		{
			get
			{
				return MaxIntegrationSettings.MatDropScriptPackageGuid;
			}
		}

		public string PackageName
		{
			get
			{
				return MaxIntegrationSettings.MatDropScriptFileName.NameWithoutExtension;
			}
		}

		public MatDropScriptPackageManager(IFileSystem fileSystem)
		{
			mFileSystem = fileSystem;
		}

		public IntegrationPluginPackageInfo GetPackageInfo()
		{
			return IntegrationPluginPackageInfo.Create(PackageGuid, GetMaterialDropScriptVersion());
		}

		/// <summary>
		/// Contains no await, so the action runs synchronously on the caller's thread and its
		/// result is returned in an already completed task.
		/// </summary>
		public async Task<InstallScriptResult> InstallFromBuildInVersionAsync(ScriptInstallOptions options)
		{
			UpdateMatDropScriptFromBuildInVersionAction action = new UpdateMatDropScriptFromBuildInVersionAction(mFileSystem, new UpdateMatDropScriptFromBuildInVersionActionParams(MaxIntegrationSettings.MatDropScriptBuildInPluginVersion, options));

			return action.Execute();
		}

		public Task InstallFromPackageAsync(byte[] packageBytes)
		{
			// Runs on the thread pool; the action logs its own errors, so the returned task
			// completes normally even when installation fails.
			return Task.Run(delegate ()
		   {
			   InstallMatDropScriptFromPackageAction action = new InstallMatDropScriptFromPackageAction(mFileSystem, new InstallMatDropScriptFromPackageActionParams(packageBytes));

			   action.Execute();
		   });
		}

		private VersionInfo GetMaterialDropScriptVersion()
		{
			try
			{
				FilePath scriptMenifsetPath = MaxIntegrationSettings.MatDropScriptManifestFilePath;
				if (mFileSystem.FileExists(scriptMenifsetPath))
				{
					PluginManifest currentScriptPackageManifest = PluginManifestSerializer.DeserializeFromFile(this.mFileSystem, scriptMenifsetPath);
					return currentScriptPackageManifest.Version;
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while reading dropscript manifest");
			}
			// Reached when the manifest is absent or could not be read, so both cases report the
			// built-in version.
			return MaxIntegrationSettings.MatDropScriptBuildInPluginVersion;
		}
	}
}
