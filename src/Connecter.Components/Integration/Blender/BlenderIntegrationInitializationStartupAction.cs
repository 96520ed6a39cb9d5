/*
 * Startup action that initializes the Blender integration settings and prepares its component
 * directory. The constructor hands the settings manager to BlenderIntegrationSettings, so the
 * settings are ready before Execute reads ComponentRootDirectory. Execute creates that directory
 * synchronously. It then removes leftover drop files on a thread-pool task.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.Blender
{
  [Export(typeof (IInitializationAction)),
   PartCreationPolicy(CreationPolicy.NonShared)]
  class BlenderIntegrationInitializationStartupAction : IInitializationAction, IOrderable
  {
    /// <summary>
    /// Reports the largest possible double as this action's priority to the ordering of
    /// initialization actions.
    /// </summary>
    public double OrderingPriority
    {
      get { return double.MaxValue; }
    }

    private readonly IFileSystem mFileSystem;

    [ImportingConstructor]
    public BlenderIntegrationInitializationStartupAction(IFileSystem fileSystem,
      ISettingsManager settingsManager)
    {
      mFileSystem = fileSystem;
      BlenderIntegrationSettings.Initialize(settingsManager);
    }

    public void Execute()
    {
      EnsureDirectories();

      Task.Run(() => DeleteOldDropScriptFiles());
    }

    private void EnsureDirectories()
    {
      mFileSystem.CreateDirectoryIfNotExists(BlenderIntegrationSettings.ComponentRootDirectory);
    }

    /// <summary>
    /// Deletes all old drop script files. Since we switch components or uninstall them, we should not
    /// store those drop files inside the component dir.
    /// </summary>
    private void DeleteOldDropScriptFiles()
    {
      try
      {
        // Only files directly in the root matching the ctrdrop pattern are found, not files in
        // subdirectories.
        var dropScriptFiles =
          mFileSystem.EnumerateFiles(
            BlenderIntegrationSettings.ComponentRootDirectory.FullPath, "*.ctrdrop",
            SearchOption.TopDirectoryOnly).ToArray();

        if (dropScriptFiles.Any())
        {
          mFileSystem.DeleteFilesAsync(dropScriptFiles,false);
        }
      }
      catch (System.Exception e)
      {
        Log.Error(e,"Error while removing old drop script files");
      }
    }
  }
}
