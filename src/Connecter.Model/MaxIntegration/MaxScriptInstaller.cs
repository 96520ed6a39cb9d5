/*
 * Installs a max script and its JSON manifest into a directory through IFileSystem and reports
 * what is installed there. Status comes from which of the two fixed file names exist: both gives
 * Valid, one gives Corrupted, none gives NotInstalled. Install writes given script bytes plus a
 * serialized manifest. InstallPackage extracts a zip only after checking that it holds both files.
 * It moves a valid existing pair into a temporary backup folder first and restores that pair if
 * extraction fails. Errors are logged and returned as Failed results.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter;

namespace Connecter.Model.MaxIntegration
{
	internal class MaxScriptInstaller
	{
		private readonly IFileSystem mFileSystem;

		public MaxScriptInstaller(IFileSystem fileSystem)
		{
			mFileSystem = fileSystem;
		}
		
		public InstallationStatus GetInstallationStatus(DirectoryPath installationDir)
		{
			var containsScript = mFileSystem.FileExists(GetScriptFilePath(installationDir));
			var containsManifest = mFileSystem.FileExists(GetManifestFilePath(installationDir));

			if (containsScript && containsManifest)
			{
				return InstallationStatus.Valid;
			}
			if (containsScript || containsManifest)
			{
				return InstallationStatus.Corrupted;
			}
			return InstallationStatus.NotInstalled;
		}

		public MaxScriptInstallationInfo GetInstallationInfo(DirectoryPath installationDir)
		{
			var installationStatus = GetInstallationStatus(installationDir);
			if (installationStatus == InstallationStatus.Valid)
			{
				// The manifest is parsed only for a Valid install; a Corrupted or missing install
				// yields a null Manifest.
				return new MaxScriptInstallationInfo(ScriptManifestSerializer.FromFile(GetManifestFilePath(installationDir)), installationStatus);
			}
			return new MaxScriptInstallationInfo(null, installationStatus);
		}

		public MaxScriptInstallResult Install(DirectoryPath installationDir, byte[] scriptBytes, ScriptManifest manifest)
		{
			try
			{				
				// Old files are deleted first. If only the script write then succeeds, the
				// directory reads as Corrupted.
				RemoveScriptFiles(installationDir);
				
				mFileSystem.CreateFile(GetScriptFilePath(installationDir).FullPath, scriptBytes);
				mFileSystem.CreateFile(GetManifestFilePath(installationDir).FullPath, ScriptManifestSerializer.SerializeToBytes(manifest));

				return MaxScriptInstallResult.Successful;
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while extracting script");
			}
			return MaxScriptInstallResult.Failed;
		}

		public MaxScriptPackageInsallResult InstallPackage(DirectoryPath installationDir, FilePath packageFilePath)
		{
			try
			{
				using (var packageStream = mFileSystem.OpenFileStream(packageFilePath.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					using (var archive = new ZipArchive(packageStream, ZipArchiveMode.Read))
					{
						// Stays Empty unless a valid install was moved aside; the cleanup after
						// extraction checks for that.
						var scriptBakupDir = DirectoryPath.Empty;
						try
						{
							// Returning here leaves the current installation untouched when the
							// package lacks either file.
							if (!IsPackageValid(archive))
							{
								return MaxScriptPackageInsallResult.CorruptedPackage;
							}

							var installationStatus = GetInstallationStatus(installationDir);
							// ExtractToDirectory without an overwrite flag fails on existing
							// files. A lone leftover file is therefore deleted, while a valid pair
							// is moved aside so it can be restored.
							if (installationStatus == InstallationStatus.Corrupted)
							{
								RemoveScriptFiles(installationDir);
							}
							if (installationStatus == InstallationStatus.Valid)
							{
								scriptBakupDir = MoveScriptFilesToTempDirectory(installationDir);
							}

							archive.ExtractToDirectory(installationDir.FullPath);

							if (!scriptBakupDir.IsNullOrEmpty())
							{
								// Recursive delete removes the backup folder together with the
								// moved files still in it.
								mFileSystem.DeleteDirectory(scriptBakupDir.FullPath, recursive: true, ignoreNotExisting: false);
							}

							return MaxScriptPackageInsallResult.Successful;
						}
						catch (Exception)
						{
							// Puts the backed-up pair back, then rethrows so the outer handler
							// logs the error and returns Failed.
							RestoreScriptFilesFromTempDirectory(installationDir, scriptBakupDir);
							throw;
						}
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
			var containsScript = archive.Entries.Any(e => e.Name == MaxIntegrationSettings.ScriptFileName.Value);
			var containsManifest = archive.Entries.Any(e => e.Name == MaxIntegrationSettings.ScriptManifestFileName.Value);
			return containsScript && containsManifest;
		}

		private DirectoryPath MoveScriptFilesToTempDirectory(DirectoryPath installationDir)
		{
			var scriptFilePath = GetScriptFilePath(installationDir);
			var manifestFilePath = GetManifestFilePath(installationDir);
			// The Guid prefix gives each install its own folder, named as a new Guid string
			// followed by _script_temp inside the installation directory.
			var scriptBakupDir = installationDir.GetChildDirectoryPath(GuidGenerator.NewStringGuid(false) + "_script_temp");

			mFileSystem.CreateDirectory(scriptBakupDir);
			mFileSystem.MoveFile(scriptFilePath.FullPath, scriptBakupDir.GetFilePath(scriptFilePath.FileName).FullPath, ifExists: true);
			mFileSystem.MoveFile(manifestFilePath.FullPath, scriptBakupDir.GetFilePath(manifestFilePath.FileName).FullPath, ifExists: true);

			return scriptBakupDir;
		}

		private void RestoreScriptFilesFromTempDirectory(DirectoryPath installationDir, DirectoryPath tempDirPath)
		{
			// Both paths point inside the backup folder. The files are copied back under their own
			// names before the folder is deleted recursively.
			var scriptFilePath = GetScriptFilePath(tempDirPath);
			var manifestFilePath = GetManifestFilePath(tempDirPath);
			mFileSystem.CopyFiles(new[] { scriptFilePath.FullPath, manifestFilePath.FullPath }, installationDir.FullPath);
			mFileSystem.DeleteDirectory(tempDirPath.FullPath, recursive: true, ignoreNotExisting: false);
		}

		private void RemoveScriptFiles(DirectoryPath directoryPath)
		{
			mFileSystem.DeleteFile(GetManifestFilePath(directoryPath));
			mFileSystem.DeleteFile(directoryPath.GetFilePath(MaxIntegrationSettings.ScriptFileName));
		}
	}
}
