/*
 * Installs the bridge script by unpacking zipped package bytes into the script installation
 * directory, and reports the installed version. Both install entry points go through
 * InstallFromPackageCoreAsync, which runs the extraction on the thread pool and turns any
 * exception into a logged Failed result. The version comes from the manifest file on disk when it
 * exists and parses, and from the built-in version otherwise.
 */
using Connecter.Diagnostics;
using Connecter.IO;
using Connecter.Integration.Properties;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using Connecter.Extensibility.Integration;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class BridgeScriptPackageManager : IMaxScriptPackageManager
    {
        #region Fields
        private readonly IFileSystem mFileSystem;
        #endregion

        public Guid PackageGuid { get { return MaxIntegrationSettings.BridgeScriptPackageGuid; } }
        public string PackageName { get { return MaxIntegrationSettings.BridgeScriptFileName.NameWithoutExtension; } }

        public BridgeScriptPackageManager(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        public IntegrationPluginPackageInfo GetPackageInfo()
        {           
            return IntegrationPluginPackageInfo.Create(PackageGuid, GetBridgeScriptVersion(), 0);
        }

        public async Task<InstallScriptResult> InstallFromBuildInVersionAsync(ScriptInstallOptions options)
        {
            // Installs the package embedded in the resources, using the same path as an external
            // package.
            return await InstallFromPackageCoreAsync(Resources.ConnecterBridge).ConfigureAwait(false);
        }

        public Task InstallFromPackageAsync(byte[] packageBytes)
        {
            // Extraction errors are logged and reported as Failed rather than thrown, so awaiting
            // this task does not raise them.
            return InstallFromPackageCoreAsync(packageBytes);
        }

        private VersionInfo GetBridgeScriptVersion()
        {
            try
            {
                var manifestPathInSrcDirectory = MaxIntegrationSettings.BridgeScriptManifestFilePath;
                // A missing manifest is not treated as an error and falls through to the built-in
                // version.
                if (mFileSystem.FileExists(manifestPathInSrcDirectory))
                {
                    var	pluginManifest = PluginManifestSerializer.DeserializeFromFile(mFileSystem, manifestPathInSrcDirectory);
                    return pluginManifest.Version;
                }
            }
            catch (Exception ex)
            {
                // If the manifest cannot be read or parsed, the error is logged and the built-in
                // version is used as well.
                Log.Error(ex, "Error while reading bridge script manifest");
            }
            return MaxIntegrationSettings.BridgeScriptBuildInPluginVersion;
        }

        private async Task<InstallScriptResult> InstallFromPackageCoreAsync(byte[] packageBytes)
        {
            var result = InstallScriptResult.None;

            try
            {
                await ExtractScriptToLocalDirectoryAsync(packageBytes).ConfigureAwait(false);
                // Initialized is set only after every entry has been extracted without an
                // exception.
                result = InstallScriptResult.Initialized;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while updating BridgeScript from build in version");
                result = InstallScriptResult.Failed;
            }

            return result;
        }

        private Task ExtractScriptToLocalDirectoryAsync(byte[] packageBytes)
        {
            // Task.Run keeps the file work off the caller's thread, and any exception from reading
            // or extracting comes back through the returned task.
            return Task.Run(() => packageBytes.ReadAsArchive((archive) => {
                archive.ExtractToDirectory(mFileSystem, MaxIntegrationSettings.ScriptInstallationDirectory, true);
            }));
        }
    }
}
