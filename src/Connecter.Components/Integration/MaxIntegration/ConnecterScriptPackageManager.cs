/*
 * Installs and versions the Connecter script package by unpacking a zip archive into the shared
 * script installation directory. Callers either pass package bytes or use the archive embedded in
 * the resources, and both paths share one core routine that extracts on a worker thread and maps
 * the outcome to an install result. The reported version is read from the installed manifest on
 * every request and falls back to the built-in version when nothing is installed.
 */
using Connecter.Extensibility.Integration;
using Connecter.Integration.Properties;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class ConnecterScriptPackageManager : IMaxScriptPackageManager
	{
		private readonly IFileSystem mFileSystem;
		private readonly ConnecterScriptInstallationInfoProvider mConnecterScriptInstallationInfoProvider;

		public Guid PackageGuid
		{
			get
			{
				return MaxIntegrationSettings.ConnecterScriptPackageGuid;
			}
		}

		public string PackageName
		{
			get
			{
				return MaxIntegrationSettings.ConnecterScriptFileName.NameWithoutExtension;
			}
		}

		/// <summary>
		/// Queried anew on every access, so the version reflects what is in the directory now
		/// rather than a value captured at construction.
		/// </summary>
		private MaxScriptInstallationInfo CurrentConnecterScriptInstallation
		{
			get
			{
				return mConnecterScriptInstallationInfoProvider.GetInstallationInfo(MaxIntegrationSettings.ScriptInstallationDirectory);
			}
		}

		public ConnecterScriptPackageManager(IFileSystem fileSystem)
		{
			this.mFileSystem = fileSystem;
			this.mConnecterScriptInstallationInfoProvider = new ConnecterScriptInstallationInfoProvider(this.mFileSystem);
		}

		public IntegrationPluginPackageInfo GetPackageInfo()
		{
			return IntegrationPluginPackageInfo.Create(PackageGuid, GetConnecterScriptVersion());
		}

		public async Task<InstallScriptResult> InstallFromBuildInVersionAsync(ScriptInstallOptions options)
		{
			return await InstallFromPackageCoreAsync(Resources.ConnecterScript).ConfigureAwait(false);
		}

		public Task InstallFromPackageAsync(byte[] packageBytes)
		{
			return this.InstallFromPackageCoreAsync(packageBytes);
		}

		/// <summary>
		/// A null installation info and a null manifest both fall back to the built-in version.
		/// </summary>
		private VersionInfo GetConnecterScriptVersion()
		{
			MaxScriptInstallationInfo info = CurrentConnecterScriptInstallation;
			if (info != null && info.Manifest != null)
			{
				return info.Manifest.Version;
			}
			return MaxIntegrationSettings.ConnecterScriptBuildInVersion;
		}

		/// <summary>
		/// Exceptions from extraction are logged and turned into Failed instead of propagating;
		/// success is reported as Initialized, never Updated, because no installed version is
		/// compared.
		/// </summary>
		private async Task<InstallScriptResult> InstallFromPackageCoreAsync(byte[] packageBytes)
		{
			InstallScriptResult installResult = InstallScriptResult.None;
			try
			{
				await ExtractScriptToLocalDirectoryAsync(packageBytes).ConfigureAwait(false);
				installResult = InstallScriptResult.Initialized;
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while installing ConnecterScript");
				installResult = InstallScriptResult.Failed;
			}
			return installResult;
		}

		private Task ExtractScriptToLocalDirectoryAsync(byte[] packageBytes)
		{
			return Task.Run(delegate
			{
				packageBytes.ReadAsArchive(delegate(ZipArchive archive)
				{
					archive.ExtractToDirectory(this.mFileSystem, MaxIntegrationSettings.ScriptInstallationDirectory, true);
				});
			});
		}
	}
}
