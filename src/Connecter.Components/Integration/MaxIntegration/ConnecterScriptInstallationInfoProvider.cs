/*
 * Reports whether the script is installed in a given directory by checking for three files there,
 * and reads the installation's plugin manifest when the install is complete. GetInstallationStatus
 * probes the script file, the same file name with its extension changed to MSE, and the manifest,
 * all through the injected file system. GetInstallationInfo builds on that status and deserializes
 * the manifest only for a valid install. The three path helpers are public so that callers can
 * locate the same files the status check looks at.
 */
using sybelio;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class ConnecterScriptInstallationInfoProvider
    {
        private readonly IFileSystem mFileSystem;

        public ConnecterScriptInstallationInfoProvider(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        /// <summary>
        /// The cases work out as follows: either script file plus the manifest gives Valid; no
        /// manifest and at most one script file gives NotInstalled; a manifest with no script file,
        /// or both script files without a manifest, gives Corrupted.
        /// </summary>
        public InstallationStatus GetInstallationStatus(Connecter.IO.DirectoryPath installationDir)
        {
            var isPlainMseScriptInstalled = mFileSystem.FileExists(GetScriptFilePath(installationDir));
            var isMsceScriptInstalled = mFileSystem.FileExists(GetEncyptedScriptFilePath(installationDir));
            var isManifestInstalled = mFileSystem.FileExists(GetManifestFilePath(installationDir));

            if ((isPlainMseScriptInstalled || isMsceScriptInstalled) && isManifestInstalled)
            {
                return InstallationStatus.Valid;
            }
            else if ((!isPlainMseScriptInstalled || !isMsceScriptInstalled) && !isManifestInstalled)
            {
                return InstallationStatus.NotInstalled;
            }
            else
            {
                return InstallationStatus.Corrupted;
            }
        }

        public MaxScriptInstallationInfo GetInstallationInfo(Connecter.IO.DirectoryPath installationDir)
        {
            var status = GetInstallationStatus(installationDir);
            return status == InstallationStatus.Valid
                ? new MaxScriptInstallationInfo(PluginManifestSerializer.DeserializeFromFile(mFileSystem, GetManifestFilePath(installationDir)), status)
                : new MaxScriptInstallationInfo(null, status);
        }

        public Connecter.IO.FilePath GetScriptFilePath(Connecter.IO.DirectoryPath installationDir)
        {
            return installationDir.GetFilePath(MaxIntegrationSettings.ConnecterScriptFileName);
        }

        public Connecter.IO.FilePath GetEncyptedScriptFilePath(Connecter.IO.DirectoryPath installationDir)
        {
            return installationDir.GetFilePath(MaxIntegrationSettings.ConnecterScriptFileName.ChangeExtension(Connecter.IO.FileExtensions.MSE));
        }

        public Connecter.IO.FilePath GetManifestFilePath(Connecter.IO.DirectoryPath installationDir)
        {
            return installationDir.GetFilePath(MaxIntegrationSettings.ConnecterScriptManifestFileName);
        }
    }
}
