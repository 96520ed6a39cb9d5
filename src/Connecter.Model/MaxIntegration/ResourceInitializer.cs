/*
 * Prepares the max integration folders. Run creates the script integration and working
 * directories, then the log directory, and clears leftover .ds files from the top level of the
 * script integration directory. Only the last two steps catch and log their errors. A failure
 * creating either main directory propagates to the caller of Run.
 */
using sybelio.IO;
using sybelio.Diagnostics;
using System;
using System.Linq;
using Connecter;

namespace Connecter.Model.MaxIntegration
{
	internal class ResourceInitializer
	{
		private readonly IFileSystem mFileSystem;
		
		public ResourceInitializer(IFileSystem fileSystem)
		{
			mFileSystem = fileSystem;
		}

		public void Run()
		{
			mFileSystem.CreateDirectoryIfNotExists(MaxIntegrationSettings.ScriptIntegrationDirectory);
			mFileSystem.CreateDirectoryIfNotExists(MaxIntegrationSettings.WorkingDirectory);

			InitializeLogDirectory();
			DeleteOldDropScriptFiles();
		}

		private void InitializeLogDirectory()
		{
			try
			{
				mFileSystem.CreateDirectoryIfNotExists(MaxIntegrationSettings.ScriptLogFilePath.DirectoryPath);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while initializing max script log!");
			}
		}

		private void DeleteOldDropScriptFiles()
		{
			try
			{
				var dropFilePaths = mFileSystem.EnumerateFiles(MaxIntegrationSettings.ScriptIntegrationDirectory.FullPath, "*.ds", System.IO.SearchOption.TopDirectoryOnly).ToArray();
				// The deletion is started without awaiting the returned task.
				mFileSystem.DeleteFilesAsync(dropFilePaths);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while removing old drop script files");
			}
		}
	}
}
