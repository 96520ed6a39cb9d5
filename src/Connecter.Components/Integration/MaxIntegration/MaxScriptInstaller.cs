/*
 * Installs and inspects a script and its JSON manifest, two files with fixed names in one
 * installation directory. Status comes only from whether those two files exist, and the manifest
 * version is read only when both are there. Install writes raw bytes plus a manifest built from a
 * ScriptManifest object. InstallPackage extracts a zip that must hold both files, first moving any
 * valid existing pair into a temporary subdirectory so the pair can be put back if extraction
 * fails. Failures are logged and reported through result values rather than thrown.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection.Emit;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using PathUtil = Connecter.IO.PathUtil;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class MaxScriptInstaller
    {
        private readonly IFileSystem mFileSystem;

        public MaxScriptInstaller(IFileSystem fileSystem)
        {
            this.mFileSystem = fileSystem;
        }

        public InstallationStatus GetInstallationStatus(DirectoryPath installationDir)
        {
            var scriptExists = mFileSystem.FileExists(GetScriptFilePath(installationDir));
            var manifestExists = mFileSystem.FileExists(GetManifestFilePath(installationDir));

            // Both files give Valid, exactly one gives Corrupted, and neither gives NotInstalled.
            if (scriptExists && manifestExists)
                return InstallationStatus.Valid;

            if (scriptExists || manifestExists)
                return InstallationStatus.Corrupted;

            return InstallationStatus.NotInstalled;
        }

        public MaxScriptInstallationInfo GetInstallationInfo(DirectoryPath installationDir)
        {
            var status = GetInstallationStatus(installationDir);

            // Only a Valid install has a manifest to read, so the other statuses carry a null
            // manifest.
            if (status == InstallationStatus.Valid)
                return new MaxScriptInstallationInfo(ScriptManifestSerializer.FromFile(GetManifestFilePath(installationDir)), status);

            return new MaxScriptInstallationInfo(null, status);
        }

        public MaxScriptInstallResult Install(DirectoryPath installationDir, byte[] scriptBytes, ScriptManifest manifest)
        {
            try
            {
                // The old files go first. A failure in the script write then leaves nothing
                // installed (NotInstalled), and a failure in the manifest write leaves a lone
                // script (Corrupted).
                RemoveScriptFiles(installationDir);
                mFileSystem.CreateFile(GetScriptFilePath(installationDir).FullPath, scriptBytes);
              mFileSystem.CreateFile(GetManifestFilePath(installationDir).FullPath,ScriptManifestSerializer.SerializeToBytes(manifest));
                return MaxScriptInstallResult.Successful;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while extracting script");
                return MaxScriptInstallResult.Failed;
            }
        }

        public MaxScriptPackageInsallResult InstallPackage(DirectoryPath installationDir, FilePath packageFilePath)
        {
            try
            {
                using (var fs = mFileSystem.OpenFileStream(packageFilePath.FullPath,
                    FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var archive = new ZipArchive(fs, ZipArchiveMode.Read))
                {
                    // Stays Empty unless an existing Valid install was moved aside. It tells the
                    // later steps whether there is a backup folder to delete.
                    var installedDependenciesPath = DirectoryPath.Empty;
                    try
                    {
                        // Rejected before anything on disk changes, so a package missing either
                        // file leaves the current install as it was.
                        if (!IsPackageValid(archive))
                        {
                            return MaxScriptPackageInsallResult.CorruptedPackage;
                        }

                        var installationStatus = GetInstallationStatus(installationDir);
                        // A lone leftover file is deleted rather than backed up, because it does
                        // not form a pair that could be restored.
                        if (installationStatus == InstallationStatus.Corrupted)
                        {
                            RemoveScriptFiles(installationDir);
                        }

                        if (installationStatus == InstallationStatus.Valid)
                        {
                            installedDependenciesPath = MoveScriptFilesToTempDirectory(installationDir);
                        }

                        // ExtractToDirectory without an overwrite flag throws when a target file
                        // already exists, which is why both existing files are removed or moved
                        // away first.
                        archive.ExtractToDirectory(installationDir.FullPath);

                        if (!installedDependenciesPath.IsNullOrEmpty())
                        {
                            mFileSystem.DeleteDirectory(installedDependenciesPath.FullPath, false, false);
                        }

                        return MaxScriptPackageInsallResult.Successful;
                    }
                    catch (Exception)
                    {
                        // Puts the moved pair back, then rethrows so the outer handler logs the
                        // error and the method returns Failed.
                        RestoreScriptFilesFromTempDirectory(installationDir, installedDependenciesPath);
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while installing max script from package");
            }
            return MaxScriptPackageInsallResult.Failed;
        }

        private FilePath GetScriptFilePath(DirectoryPath installationDir)
        {
            return installationDir.GetFilePath(MaxIntegrationSettings.ScriptFileName);
        }


        private FilePath GetManifestFilePath(DirectoryPath installationDir)
        {
            return installationDir.GetFilePath(MaxIntegrationSettings.ScriptManifestFileName);
        }

        private bool IsPackageValid(ZipArchive archive)
        {
            // Compares each entry's Name, its last path segment, against the two fixed file names.
            // The package counts as valid only when both names appear.
            var containsInputScriptFile = archive.Entries.Any(e => e.Name == MaxIntegrationSettings.ScriptFileName.Value);
            var containsManifestFile = archive.Entries.Any(e => e.Name == MaxIntegrationSettings.ScriptManifestFileName.Value);

            if (containsInputScriptFile)
            {
                return containsManifestFile;
            }

            return false;
        }

        private DirectoryPath MoveScriptFilesToTempDirectory(DirectoryPath installationDir)
        {
            var scriptFilePath = GetScriptFilePath(installationDir);
            var manifestFilePath = GetManifestFilePath(installationDir);
            // A new GUID in the folder name keeps this backup folder from colliding with any other
            // folder in the installation directory.
            var tempDirPath = installationDir.GetChildDirectoryPath($"{GuidGenerator.NewStringGuid(false)}_script_temp");

            mFileSystem.CreateDirectory(tempDirPath);

            mFileSystem.MoveFile(scriptFilePath.FullPath, tempDirPath.GetFilePath(scriptFilePath.FileName).FullPath, true);
            mFileSystem.MoveFile(manifestFilePath.FullPath, tempDirPath.GetFilePath(manifestFilePath.FileName).FullPath, true);

            return tempDirPath;
        }

        private void RestoreScriptFilesFromTempDirectory(DirectoryPath installationDir, DirectoryPath tempDirPath)
        {
            var scriptFilePath = GetScriptFilePath(tempDirPath);
            var manifestFilePath = GetManifestFilePath(tempDirPath);

            // Copies both files back into the installation directory before the temporary folder
            // is deleted.
            mFileSystem.CopyFiles(new[] { scriptFilePath.FullPath, manifestFilePath.FullPath}, installationDir.FullPath);
            mFileSystem.DeleteDirectory(tempDirPath.FullPath, false, false);
        }

	    private void RemoveScriptFiles(DirectoryPath directoryPath)
	    {
		    mFileSystem.DeleteFile(GetManifestFilePath(directoryPath), false);
		    mFileSystem.DeleteFile(directoryPath.GetFilePath(MaxIntegrationSettings.ScriptFileName), false);
	    }
    }
}
