/*
 * Picks, once at construction, which preview-image store the application uses, and forwards every
 * IItemPreviewImagesDataProvider call to it unchanged. The constructor reads the active team
 * workspace. A hosted team workspace gets the hosted provider built from settings. Any other team
 * workspace gets the folder provider over its own full-size previews directory. Because every
 * member only delegates, results, returned tasks and cancellation behaviour are those of the
 * chosen inner provider.
 */
namespace Connecter.Teamwork.DataAccess
{
    #region using...

    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using Connecter.Cryptography;
    using Connecter.DataAccess;
    using Connecter.DataAccess.Items;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Teamwork;
    using Connecter.Model.BusinessObjects;
    using Connecter.Personal;
    using sybelio.IO;

    #endregion

    /// <summary>
    /// Exported as a shared part, so one instance per composition container holds the chosen
    /// provider. The workspace is read only in the constructor, so a later workspace switch in the
    /// same container does not change which store is used.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemPreviewImagesDataProvider))]
    internal class ItemPreviewImagesDataProvider : IItemPreviewImagesDataProvider
    {
        #region Private members

        /// <summary>
        /// Inner provider set by the constructor and never reassigned; every public member goes
        /// through it.
        /// </summary>
        private readonly IItemPreviewImagesDataProvider mProvider;

        #endregion

        [ImportingConstructor]
        public ItemPreviewImagesDataProvider
            (IFileSystem fileSystem, ITeamworkModuleState teamworkModuleState, ISettingsManager settingsManager,
             IPreviewsGenerator previewsGenerator, IPersonalModuleState personalModuleState)
        {
            // Read once here. The final else casts any workspace that is not HostedTeamwork to
            // IServerlessTeamworkWorkspace, so such a workspace must implement that interface or
            // the cast throws InvalidCastException.
            ITeamworkWorkspace workspace = teamworkModuleState.ActiveWorkspace;

            // No team workspace is active in a personal session: its previews folder is used, as
            // the personal ItemPreviewImagesDataProvider (left out, all parts share one container) did.
            if (workspace == null)
                mProvider = new InFolderItemPreviewImagesDataProvider(fileSystem, previewsGenerator,
                                                                      personalModuleState.ActiveWorkspace.FullSizePreviewsDirectoryPath);
            else if (workspace.WorkspaceType == WorkspaceType.HostedTeamwork)
                mProvider = new HostedWorkspace.ItemPreviewImagesDataProvider
                    (settingsManager, previewsGenerator, (IHostedTeamworkWorkspace)workspace);
            else
                mProvider = new InFolderItemPreviewImagesDataProvider(fileSystem, previewsGenerator, 
                                                                      ((IServerlessTeamworkWorkspace)workspace).FullSizePreviewsDirectoryPath);
        }

        #region IItemPreviewImagesDataProvider members

        /// <summary>
        /// This and the four members below each return the inner provider's result directly, with
        /// no extra checks on the preview, item or options.
        /// </summary>
        public ImageStorageType GetStorageType(ICustomImagePreview preview)
        {
            return mProvider.GetStorageType(preview);
        }

        public string GetStorageLocation(ICustomImagePreview preview)
        {
            return mProvider.GetStorageLocation(preview);
        }

        public Task<BitmapSource> GetThumbnailAsync(ICustomImagePreview preview, CancellationToken cancellation)
        {
            return mProvider.GetThumbnailAsync(preview, cancellation);
        }

        public Task<BitmapSource> GetFullSizeImageAsync(ICustomImagePreview preview,
                                                        ImageGenerationOptions imageGenerationOptions,
                                                        CancellationToken cancellation)
        {
            return mProvider.GetFullSizeImageAsync(preview, imageGenerationOptions, cancellation);
        }

        public Task<IEnumerable<MD5Hash>> GetStoredImagesHashesForItemAsync(IBaseItem item)
        {
            return mProvider.GetStoredImagesHashesForItemAsync(item);
        }

        #endregion
    }
}
