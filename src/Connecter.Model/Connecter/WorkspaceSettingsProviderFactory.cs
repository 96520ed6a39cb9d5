/*
 * Creates workspace settings providers on demand. Each CreateProvider call builds a new
 * WorkspaceSettingsProvider around the one file system injected into this shared factory.
 */
using sybelio.IO;
using JetBrains.Annotations;
using System.ComponentModel.Composition;

namespace Connecter
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IWorkspaceSettingsProviderFactory))]
    internal class WorkspaceSettingsProviderFactory : IWorkspaceSettingsProviderFactory
    {
        private readonly IFileSystem mFileSystem;

        [ImportingConstructor]
        public WorkspaceSettingsProviderFactory(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        public IWorkspaceSettingsProvider CreateProvider()
        {
            return new WorkspaceSettingsProvider(mFileSystem);
        }
    }
}
