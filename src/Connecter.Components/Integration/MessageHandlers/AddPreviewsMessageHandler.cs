/*
 * Handles "AddPreviewsToAsset" messages by casting the message content to a payload and checking
 * that the asset's folder is in a supported location, then optionally deleting the asset item's
 * custom image previews and adding new ones from the given file paths. Each step runs in order
 * inside one try block, so a failure at any point stops the remaining steps. Every outcome,
 * including an exception, ends as a response wrapped in a HandleMessageResult. The class is
 * exported as a shared part, so one instance serves all messages and keeps only the injected
 * services as state.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Integration;
using Connecter.Services;
using sybelio.IO;
using Log = sybelio.Diagnostics.Log;

namespace Connecter.Components.Integration.MessageHandlers
{
    [Export(typeof(IMessageHandler))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class AddPreviewsMessageHandler : IMessageHandler
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly ISettingsManager mSettingsManager;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        [ImportingConstructor]
        public AddPreviewsMessageHandler(
            IFileSystem fileSystem,
            ITagsManager tagsManager,
            IItemsManager itemsManager,
            IMessageDialog messageDialog,
            ISettingsManager settingsManager,
            IItemPreviewsManager itemPreviewsManager,
            ICurrentStateService currentStateService,
            IRepositoriesManager repositoriesManager,
            IPopupNotificationsQueue popupNotificationsQueue
            )
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mSettingsManager = settingsManager;
            mItemPreviewsManager = itemPreviewsManager;
            mCurrentStateService = currentStateService;
            mRepositoriesManager = repositoriesManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        public bool CanHandle(MessageMetadata messageMetadata)
        {
            // The type name must match in full but case is ignored, so "addpreviewstoasset" is
            // accepted as well.
            return StringMatcher.ExactMatchNoCase(messageMetadata.Type, "AddPreviewsToAsset");
        }

        public Type ExpectedContentBodyType(MessageMetadata messageMetadata)
        {
            // Returns the same payload type for every message without looking at the metadata.
            return typeof(AddPreviewsToAssetMessagePayload);
        }

        public async Task<HandleMessageResult> HandleAsync(Message message)
        {
            AddPreviewsToAssetMessagePayload payload = null;

            IMessageResponse response = null;

            try
            {
                // parse payload
                payload = (AddPreviewsToAssetMessagePayload)message.Content;

                // Only the folder that contains the asset is checked for support, not the asset
                // file itself.
                var assetDirectory = payload.AssetFullPath.ToFilePath().DirectoryPath;

                // make sure asset directory is contained in a valid bonus path
                var ensureAssetDirectoryAction = await EnsureAssetDirectoryIsContainedAsync(assetDirectory).ConfigureAwait(false);

                // Any result other than Success replies with error 51 and skips both removing and
                // adding previews.
                if (ensureAssetDirectoryAction != EnsureAssetDirectoryResult.Success)
                {
                    response = new ErrorResponse(51, "This folder is not supported");
                }
                else
                {
                    // The item is looked up from the full asset path, and the preview steps below
                    // use that item.
                    var item = await mItemsManager.GetItemForAsync(payload.AssetFullPath).ConfigureAwait(false);

                    // Remove old preview if needed
                    if (payload.RemoveOldPreviews)
                    {
                        // Old previews are deleted before new ones are added, so previews added by
                        // this same message are never removed.
                        await mItemPreviewsManager.DeleteAllCustomImagePreviewsAsync(item).ConfigureAwait(false);
                    }


                    // A null or empty preview list is allowed: the message then only removes old
                    // previews (if asked) and still reports success.
                    if (payload.Previews != null && payload.Previews.Any())
                    {
                        await this.AddPreviewsAsync(payload, item).ConfigureAwait(false);
                    }

                    // return success
                    response = GenericResponse.Success();
                }
            }
            catch (Exception e)
            {
                // A failed cast of the content, or a failure from any of the awaited steps, ends
                // up here as error 1.
                Log.Error(e, "Error while processing message");
                response = new ErrorResponse(1, "Sorry... something went wrong");
            }

            return HandleMessageResult.WithResponse(response);
        }

        private async Task<EnsureAssetDirectoryResult> EnsureAssetDirectoryIsContainedAsync(DirectoryPath assetDirectory)
        {
            // A new action object is built for each call, carrying the services it needs and the
            // folder to check.
            var action = new EnsureAssetDirectoryIsContainedAction(
                this.mMessageDialog,
                this.mCurrentStateService,
                this.mRepositoriesManager,
                this.mPopupNotificationsQueue,
                new EnsureAssetDirectoryIsContainedActionParams(assetDirectory)
            );

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        private async Task AddPreviewsAsync(AddPreviewsToAssetMessagePayload payload, IBaseItem item)
        {
            // Each preview's FullPath is converted to a file path and passed along with the
            // auto-hide flag from the payload.
            var action = new AddPreviewsToItemAction(
                this.mFileSystem,
                this.mMessageDialog,
                this.mSettingsManager,
                this.mItemPreviewsManager,
                new AddPreviewsToItemActionParams(
                    item,
                    payload.Previews.Select(p => p.FullPath.ToFilePath()).ToArray(),
                    payload.AutoHidePreviews,
                    false
                )
            );

            await action.ExecuteAsync();
        }
    }

    /// <summary>
    /// Message body for AddPreviewsToAsset; HandleAsync reads all four properties.
    /// </summary>
    class AddPreviewsToAssetMessagePayload
    {
        public string AssetFullPath { get; set; }
        public Previews[] Previews { get; set; }
        /// <summary>
        /// When true, the item's existing custom image previews are deleted before any new ones are
        /// added.
        /// </summary>
        public bool RemoveOldPreviews { get; set; }
        public bool AutoHidePreviews { get; set; }
    }
}
