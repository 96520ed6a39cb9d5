/*
 * Exposes, as one shared MEF part, the file and directory locations used by the integration
 * components. Some are plain settable properties. Others are computed on each read from the
 * settings manager and the preview manager. The client sessions directory is resolved once from
 * the Windows registry or, failing that, from ComponentDirectory, and is then stored in the
 * registry.
 */
using System.ComponentModel.Composition;
using Connecter.Components.GeneratePreviewsWithStudios;
using Connecter.Integration;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.Integration
{
    [Export(typeof(IIntegrationSettings))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class IntegrationSettings : IIntegrationSettings
    {
        private const string IntegrationDirectoryName = "integration";
        private const string SessionsDirectoryName = "ActiveCliendSessions";

        private readonly ISettingsManager mSettingsManager;
        private readonly IItemPreviewWithStudioGenerationManager mItemPreviewWithStudioGenerationManager;

        private DirectoryPath mClientSessionsDirectoryPath;

        public FilePath TagsFilePath { get; set; }
        public FilePath RootFoldersFilePath { get; set; }
        public FilePath SettingsDocumentFilePath { get; set; }
        public DirectoryPath ComponentDirectory { get; set; }

        public DirectoryPath IntegrationDirectory
        {
            get
            {
                // The integration directory is a sibling of the buffer directory: for a buffer at
                // root/buffer it is root/integration. It is computed on every read, so it follows
                // the settings manager's current buffer directory.
                return this.IntegrationBufferDirectory.Parent.GetChildDirectoryPath(IntegrationDirectoryName);
            }
        }

        public DirectoryPath IntegrationBufferDirectory
        {
            get
            {
                return mSettingsManager.IntegrationBufferDirectory;
            }
        }

        public DirectoryPath ClientSessionsDirectoryPath
        {
            get
            {
                // The result is cached after the first read. A value already in the registry wins
                // over ComponentDirectory. When the registry holds nothing, ComponentDirectory
                // must already be set, because the derived path is written to the registry and
                // kept from then on.
                if (mClientSessionsDirectoryPath.IsNullOrEmpty())
                {
                    //Try to get the directory from Windows registry
                    mClientSessionsDirectoryPath = WIndowsRegistryIntegrationService.GetSessionsDirectoryFullPath();

                    //If not defined, get the directory from settings and store it in Windows registry
                    if (mClientSessionsDirectoryPath.IsNullOrEmpty())
                    {
                        mClientSessionsDirectoryPath = this.ComponentDirectory.GetChildDirectoryPath(SessionsDirectoryName);
                        WIndowsRegistryIntegrationService.SetSessionsDirectoryFullPath(mClientSessionsDirectoryPath);
                    }
                }

                return mClientSessionsDirectoryPath;
            }
        }

        /// <summary>
        /// Read through to the preview manager each time and not cached, unlike the client sessions
        /// path.
        /// </summary>
        public DirectoryPath PreviewStudiosLibraryDirectoryPath { get { return mItemPreviewWithStudioGenerationManager.StudiosDirectoryPath; } }

        [ImportingConstructor]
        public IntegrationSettings(ISettingsManager settingsManager,
            IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager)
        {
            mSettingsManager = settingsManager;
            mItemPreviewWithStudioGenerationManager = itemPreviewWithStudioGenerationManager;
        }
    }
}
