/*
 * Prepares the integration's on-disk layout: it creates the component and working directories,
 * then the script log folder, and then removes leftover *.ds files from the component directory.
 * MaxIntegrationSettings.Initialize must run first, because every path used here comes from it.
 */
using System;
using System.IO;
using System.Linq;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class ResourceInitializer
	{
		public ResourceInitializer(IFileSystem fileSystem)
		{
			this.mFileSystem = fileSystem;
		}

		public void Run()
		{
			// The component directory is created first because the working directory is its child;
			// failures in these two calls propagate, unlike the two logged steps after them.
			this.mFileSystem.CreateDirectoryIfNotExists(MaxIntegrationSettings.ComponentDirectory);
			this.mFileSystem.CreateDirectoryIfNotExists(MaxIntegrationSettings.WorkingDirectory);
			this.InitializeLogDirectory();
			this.DeleteOldDropScriptFiles();
		}

		private void InitializeLogDirectory()
		{
			try
			{
				this.mFileSystem.CreateDirectoryIfNotExists(MaxIntegrationSettings.ConnecterScriptLogFilePath.DirectoryPath);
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
				// Only the top level of the component directory is searched, and an enumeration or
				// delete error is logged rather than thrown.
				string[] array = this.mFileSystem.EnumerateFiles(MaxIntegrationSettings.ComponentDirectory.FullPath, "*.ds", SearchOption.TopDirectoryOnly).ToArray<string>();
				this.mFileSystem.DeleteFilesAsync(array, false);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while removing old drop script files");
			}
		}

		private readonly IFileSystem mFileSystem;
	}
}
