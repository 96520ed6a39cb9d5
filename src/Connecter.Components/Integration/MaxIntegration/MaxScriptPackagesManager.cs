/*
 * Installs, replaces and reports the script packages of an integration in the script installation
 * directory. MaxScriptPackagesManager owns three package managers in a fixed order, and every
 * install path first clears the currently installed script folders and files before handing each
 * package to its matching manager. The installed version is read from the integration manifest
 * file, and is compared with the built-in or offered version to decide whether a reinstall
 * happens. InstallFromBuildInVersionResult gathers one outcome per manager, and
 * PackageNamePackageBytesPair carries a named package's raw bytes to the name-based install path.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using sybelio.Diagnostics;
    using sybelio.IO;
    using Connecter.Extensibility.Integration;
    using Connecter.IO;

    internal class MaxScriptPackagesManager
    {
        private readonly IFileSystem mFileSystem;
        private readonly IMaxScriptPackageManager[] mPackageManagers;
        private readonly IntegrationManifestUpdater mIntegrationManifestUpdater;

        /// <summary>
        /// Top-level folder names that removal deletes; the comparer ignores case, so "connecterpy"
        /// matches as well.
        /// </summary>
        private readonly HashSet<string> mDirectoryNamesToRemove = new HashSet<string>(
            new[] { "ConnecterPy", "ConnecterMs", "PackageDependecies" }, StringComparer.OrdinalIgnoreCase);

        public MaxScriptPackagesManager(
            IFileSystem fileSystem, IntegrationManifestUpdater integrationManifestUpdater)
        {
            this.mFileSystem                = fileSystem;
            this.mIntegrationManifestUpdater = integrationManifestUpdater;

            // The order of this array fixes the order of GetPackages output and of the per-manager
            // results returned by the built-in install.
            this.mPackageManagers = new IMaxScriptPackageManager[]
            {
                new BridgeScriptPackageManager(fileSystem),
                new MatDropScriptPackageManager(fileSystem),
                new ConnecterScriptPackageManager(fileSystem)
            };
        }

        /// <summary>
        /// ToArray evaluates every manager's package info once, at the time of the call, rather
        /// than on each later enumeration.
        /// </summary>
        public IEnumerable<IntegrationPluginPackageInfo> GetPackages() =>
            this.mPackageManagers.Select(m => m.GetPackageInfo()).ToArray();

        public async Task<InstallFromBuildInVersionResult> InstallIntegrationFromBuildInVersion(
            ScriptInstallOptions options)
        {
            try
            {
                // ForceInstall skips the version check; otherwise the reinstall only happens when
                // the manifest version is below the built-in one, and a missing manifest is
                // compared as VersionInfo.Empty.
                if (options == ScriptInstallOptions.ForceInstall ||
                    this.IsInstalledVersionOlderThenBuildInVersion())
                {
                    // Clearing first keeps files from the previously installed version from
                    // remaining alongside the new ones.
                    await this.RemoveCurrentInstalledIntegrationAsync()
                        .ConfigureAwait(false);

                    var results = new List<InstallScriptResult>();

                    // Managers install one after another, so the results line up index by index
                    // with mPackageManagers.
                    foreach (var manager in this.mPackageManagers)
                    {
                        var installScriptResult = await manager
                            .InstallFromBuildInVersionAsync(options)
                            .ConfigureAwait(false);

                        results.Add(installScriptResult);
                    }

                    return new InstallFromBuildInVersionResult(results);
                }

                // No install took place, so one AlreadyUpToDate entry is produced per manager,
                // keeping Results the same length as after a real install.
                return InstallFromBuildInVersionResult.AllUpToDate(this.mPackageManagers.Length);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while updating script");
                // The exception is logged and then rethrown with its original stack trace, so
                // callers still see the failure.
                throw;
            }
        }

        public async Task InstallIntegrationAsync(
            PluginManifest integrationManifest,
            IEnumerable<PackageNamePackageBytesPair> packageNamePackageBytesPairs)
        {
            try
            {
                await this.RemoveCurrentInstalledIntegrationAsync()
                    .ConfigureAwait(false);

                foreach (var pair in packageNamePackageBytesPairs)
                {
                    // string.Equals with two strings is an ordinal, case-sensitive comparison, so
                    // the pair's name must match PackageName exactly.
                    var packageManager = this.mPackageManagers.FirstOrDefault(m =>
                        string.Equals(m.PackageName, pair.PackageName));

                    if (packageManager != null)
                    {
                        await packageManager
                            .InstallFromPackageAsync(pair.PackageBytes)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        // An unmatched package is logged and skipped, and the remaining pairs are
                        // still installed.
                        Log.Error("Package manager not found for {0}", pair.PackageName);
                    }
                }

                // The manifest version is written only after every pair has been processed, so an
                // exception during install leaves it unwritten.
                this.mIntegrationManifestUpdater.Update(integrationManifest.Version);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while installing integration");
                throw;
            }
        }

        public async Task UpdateIntegrationFromPackagesAsync(
            VersionInfo integrationVersion,
            IEnumerable<IntegrationPluginPackageUpdateData> packages)
        {
            try
            {
                var installedVersion = this.TryGetInstalledIntegrationVersion();

                // Installs only when the offered version is newer than the installed one; unlike
                // InstallIntegrationAsync, this path does not update the manifest afterwards.
                if (installedVersion < integrationVersion)
                {
                    await this.RemoveCurrentInstalledIntegrationAsync()
                        .ConfigureAwait(false);

                    foreach (var package in packages)
                    {
                        // Packages are matched here by GUID against PackageInfo.ID, not by name.
                        var packageManager = this.mPackageManagers.FirstOrDefault(m =>
                            m.PackageGuid == package.PackageInfo.ID);

                        if (packageManager != null)
                        {
                            await packageManager
                                .InstallFromPackageAsync(package.PackageData.Bytes)
                                .ConfigureAwait(false);
                        }
                        else
                        {
                            Log.Error(
                                "Package manager not found for {0}",
                                package.PackageInfo.ID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while updating integration from package");
                throw;
            }
        }

        /// <summary>
        /// Only the top level of the installation directory is scanned, and subfolders are removed
        /// only when their name is in mDirectoryNamesToRemove.
        /// </summary>
        private async Task RemoveCurrentInstalledIntegrationAsync()
        {
            foreach (var directoryPath in this.mFileSystem
                .EnumerateDirectoryPaths(
                    MaxIntegrationSettings.ScriptInstallationDirectory,
                    SearchOption.TopDirectoryOnly))
            {
                if (this.mDirectoryNamesToRemove.Contains(directoryPath.Name.Value))
                {
                    // failOnDeletionFailure is false, so a folder that cannot be deleted does not
                    // stop the removal of the rest.
                    await this.mFileSystem
                        .DeleteDirectoryAsync(
                            directoryPath, false, failOnDeletionFailure: false)
                        .ConfigureAwait(false);
                }
            }

            foreach (var filePath in this.mFileSystem.EnumerateFilePaths(
                MaxIntegrationSettings.ScriptInstallationDirectory,
                "*",
                SearchOption.TopDirectoryOnly))
            {
                // Deletes .ms, .mse and .py files, plus any file whose name contains
                // "Manifest.json" ignoring case, such as "IntegrationManifest.json".
                if (filePath.FileExtension.IsMsOrMse() ||
                    filePath.FileExtension.IsPY() ||
                    filePath.FileName.ContainsInName(
                        "Manifest.json", ignoreCase: true))
                {
                    await this.mFileSystem.DeleteFileAsync(
                        filePath, false).ConfigureAwait(false);
                }
            }
        }

        private bool IsInstalledVersionOlderThenBuildInVersion()
        {
            var installedVersion = this.TryGetInstalledIntegrationVersion();
            var buildInVersion = MaxIntegrationSettings.BuildInIntegrationVersion;
            return installedVersion < buildInVersion;
        }

        /// <summary>
        /// Returns VersionInfo.Empty when the manifest file is absent; errors from reading or
        /// deserializing an existing manifest propagate to the caller.
        /// </summary>
        private VersionInfo TryGetInstalledIntegrationVersion()
        {
            FilePath manifestFilePath = MaxIntegrationSettings.IntegrationManifestFilePath;

            if (this.mFileSystem.FileExists(manifestFilePath))
            {
                var manifest =
                    PluginManifestSerializer.DeserializeFromFile(
                        this.mFileSystem,
                        manifestFilePath);

                return manifest.Version;
            }

            return VersionInfo.Empty;
        }
    }

    /// <summary>
    /// Aggregates per-manager install outcomes; HasUpdates and HasFailedInstalls are computed from
    /// Results on each access.
    /// </summary>
    internal class InstallFromBuildInVersionResult
    {
        /// <summary>
        /// Builds count AlreadyUpToDate entries, so with count 3 the result has three entries and
        /// both HasUpdates and HasFailedInstalls are false.
        /// </summary>
        public static InstallFromBuildInVersionResult AllUpToDate(int count)
        {
            var results = new List<InstallScriptResult>();

            for (var i = 0; i < count; ++i)
            {
                results.Add(InstallScriptResult.AlreadyUpToDate);
            }

            return new InstallFromBuildInVersionResult(results);
        }

        /// <summary>
        /// True as soon as any single entry is Updated, even if others failed.
        /// </summary>
        public bool HasUpdates => this.Results.Contains(InstallScriptResult.Updated);

        public bool HasFailedInstalls => this.Results.Contains(InstallScriptResult.Failed);

        public IReadOnlyList<InstallScriptResult> Results { get; private set; }

        /// <summary>
        /// Keeps the list reference it is given, without copying it.
        /// </summary>
        public InstallFromBuildInVersionResult(IReadOnlyList<InstallScriptResult> results)
        {
            this.Results = results;
        }
    }

    /// <summary>
    /// Pairs a package name, used to find the manager whose PackageName equals it exactly, with the
    /// package bytes passed to that manager.
    /// </summary>
    internal class PackageNamePackageBytesPair
    {
        public string PackageName { get; private set; }
        public byte[] PackageBytes { get; private set; }

        public PackageNamePackageBytesPair(string packageName, byte[] packageBytes)
        {
            this.PackageName    = packageName;
            this.PackageBytes = packageBytes;
        }
    }
}
