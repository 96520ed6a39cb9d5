/*
 * Startup action that writes the embedded plugin installer executable into the temporary data
 * directory. It publishes the executable's path through the static PluginInstallerTool.ToolPath,
 * which the installer runs later.
 */
using Connecter.Extensibility;
using Connecter.IO;
using sybelio.IO;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using CoreIntegrationResources = Connecter.Integration.Properties.Resources;

namespace Connecter.Components.Integration
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IStartupAction))]
    internal class InitializePluginInstallerToolAction : IStartupAction, IOrderable
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;

        private const string ToolName = "ConnecterPluginInstaller.exe";

        public double OrderingPriority => double.MaxValue;

        [ImportingConstructor]
        public InitializePluginInstallerToolAction(IFileSystem fileSystem, ISettingsManager settingsManager)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
        }

        public Task ExecuteAsync()
        {
            // ExecuteAsync returns a completed task at once; the path assignment and the file
            // write run on a thread-pool task that is not awaited.
            Task.Run(() =>
            {
                FilePath installerToolPath = mSettingsManager.TemporaryDataDirectory.GetFilePath(ToolName);

                // Set before CreateFile runs; RunProcess later starts whatever file is at this
                // path.
                PluginInstallerTool.ToolPath = installerToolPath.FullPath;
                mFileSystem.CreateFile(installerToolPath, CoreIntegrationResources.IntegrationPluginInstaller);
            });

            return Task.FromResult(true);
        }
    }
}
