/*
 * Describes a personal web products workspace rooted at a directory, and derives its media folder
 * and webproducts.dcdb database paths from that root.
 */
using Connecter.IO;

namespace Connecter.Personal
{
    internal class PersonalWebProductsWorkspace : IPersonalWebProductsWorkspace
    {
        private const string WebProductsDatabaseName = "webproducts.dcdb";

        public WorkspaceType WorkspaceType => WorkspaceType.Personal;

        public DirectoryPath WorkspacePath { get; private set; }

        public DirectoryPath MediaDirectoryPath => WorkspacePath.GetChildDirectoryPath("media");

        public FilePath WebProductsDatabasePath => WorkspacePath.GetFilePath(WebProductsDatabaseName);

        public IWorkspaceSettingsProvider SettingsProvider { get; private set; }

        public PersonalWebProductsWorkspace(IWorkspaceSettingsProvider settingsProvider, DirectoryPath workspacePath)
        {
            WorkspacePath = workspacePath;
            SettingsProvider = settingsProvider;
            // Points the injected settings provider at settings.xml in the workspace root, so the
            // provider is ready once construction finishes.
            SettingsProvider.Initialize(WorkspacePath.GetFilePath("settings.xml").FullPath);
        }
    }
}
