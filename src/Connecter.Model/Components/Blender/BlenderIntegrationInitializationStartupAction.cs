/*
 * Prepares the Blender integration when the application starts. The constructor passes the
 * settings manager to BlenderIntegrationSettings. ExecuteAsync then starts a background task that
 * creates the component root directory if needed and removes leftover .ctrdrop files from its top
 * level. ExecuteAsync returns an already finished task, so the startup sequence does not wait for
 * this directory work.
 */
using sybelio;
using sybelio.Diagnostics;
using System;
using System.Threading.Tasks;
using sybelio.ComponentModel;
using sybelio.IO;
using Connecter.Model.Components.Blender;
using Connecter.Model;
using Connecter.Extensibility;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
namespace Connecter.Model.Components.Blender
{
    internal class BlenderIntegrationInitializationStartupAction : IStartupAction
    {
        private readonly IFileSystem mFileSystem;
        public double OrderingPriority
        {
            get
            {
                // absolute last
                return double.MaxValue;
            }
        }
        [ImportingConstructor]
        public BlenderIntegrationInitializationStartupAction(IFileSystem fileSystem, ISettingsManager settingsManager)
        {
            mFileSystem = fileSystem;
            // Settings are initialized in the constructor, so ComponentRootDirectory is set before
            // ExecuteAsync reads it.
            BlenderIntegrationSettings.Initialize(settingsManager);
        }
        public Task ExecuteAsync()
        {
            Task.Run(() =>
            {
                // The directory is created first, so the file enumeration in the next step runs on
                // a folder that exists.
                EnsureDirectories();
                DeleteOldDropScriptFiles();
            });
            return Task.FromResult(true);
        }
        private void EnsureDirectories()
        {
            mFileSystem.CreateDirectoryIfNotExists(BlenderIntegrationSettings.ComponentRootDirectory);
        }
        private void DeleteOldDropScriptFiles()
        {
            try
            {
                var dropScriptFiles = mFileSystem.EnumerateFiles(BlenderIntegrationSettings.ComponentRootDirectory.FullPath,
                        "*.ctrdrop", SearchOption.TopDirectoryOnly).ToArray();
                // When no file matches, the delete call is skipped.
                if(dropScriptFiles.Any())
                {
                    mFileSystem.DeleteFilesAsync(dropScriptFiles, throwExceptions: false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while removing old drop script files");
            }
        }
    }
}
