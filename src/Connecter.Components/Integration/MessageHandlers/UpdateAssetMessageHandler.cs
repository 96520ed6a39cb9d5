/*
 * Applies an "UpdateAsset" message to an item. First the asset's folder must pass
 * EnsureAssetDirectoryIsContainedAction; if it does, the item for the path is fetched and optional
 * steps run in a fixed order: clear previews, add previews, set description, clear tags, add tags.
 * The sender always gets a reply: GenericResponse on success, or an ErrorResponse for an
 * unsupported folder or any exception. The shared instance keeps only the injected services, so
 * calls share no per-message state.
 */
using Connecter.IO;
using System.ComponentModel.Composition;

namespace Connecter.Components.Integration.MessageHandlers
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Connecter.Integration;
    using sybelio;
    using sybelio.IO;
    using sybelio.Diagnostics;
    using Model;
    using Model.BusinessObjects;
    using Model.Integration;
    using Services;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IMessageHandler))]
    internal class UpdateAssetMessageHandler : IMessageHandler
    {
        /// <summary>
        /// MEF fills every parameter from the container; the services are only stored here and are
        /// passed on to the actions built by the helper methods.
        /// </summary>
        [ImportingConstructor]
        public UpdateAssetMessageHandler(IFileSystem fileSystem,
            ITagsManager tagsManager,
            IItemsManager itemsManager,
            IMessageDialog messageDialog,
            ISettingsManager settingsManager,
            IItemPreviewsManager itemPreviewsManager,
            ICurrentStateService currentStateService,
            IRepositoriesManager repositoriesManager,
            IPopupNotificationsQueue popupNotificationsQueue)
        {
            mFileSystem = fileSystem;
            mTagsManager = tagsManager;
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
            return messageMetadata.Type.ExactMatchNoCase("UpdateAsset");
        }

        public Type ExpectedContentBodyType(MessageMetadata messageMetadata)
        {
            return typeof (UpdateAssetMessagePayload);
        }

        public async Task<HandleMessageResult> HandleAsync(Message message)
        {
            // Every path assigns this (success, unsupported folder, or exception), so the result
            // always carries a response.
            IMessageResponse response = null;

            try
            {
                // The cast relies on the content having been built as the type named by
                // ExpectedContentBodyType; any other type throws here and is reported through the
                // catch below.
                var updateAssetMessagePayload = (UpdateAssetMessagePayload) message.Content;
                // Only the folder that holds the asset is checked, not the asset file itself.
                var assetDirectory = updateAssetMessagePayload
                    .AssetFullPath
                    .ToFilePath()
                    .DirectoryPath;

                var ensureResult = await EnsureAssetDirectoryIsContainedAsync(assetDirectory)
                        .ConfigureAwait(false);

                // Any result other than Success ends with FolderNotSupported and leaves the item
                // untouched, since no later step runs.
                if (ensureResult == EnsureAssetDirectoryResult.Success)
                {
                    var item = await mItemsManager.GetItemForAsync(updateAssetMessagePayload.AssetFullPath)
                        .ConfigureAwait(false);

                    // Old previews are removed before new ones are added, so a message that does
                    // both keeps only the new previews.
                    if (updateAssetMessagePayload.RemoveOldPreviews)
                    {
                        await mItemPreviewsManager.DeleteAllCustomImagePreviewsAsync(item)
                            .ConfigureAwait(false);
                    }

                    // A null or empty Previews array skips the step, so existing previews stay
                    // unless RemoveOldPreviews is set.
                    if (updateAssetMessagePayload.Previews != null && updateAssetMessagePayload.Previews.Any())
                    {
                        await AddPreviewsAsync(updateAssetMessagePayload, item)
                            .ConfigureAwait(false);
                    }

                    // A null or empty Description is skipped rather than written, so this message
                    // can never clear an existing description.
                    if (updateAssetMessagePayload.Description.IsNullOrEmpty() == false)
                    {
                        await SetDescriptionAsync(updateAssetMessagePayload, item)
                            .ConfigureAwait(false);
                    }

                    // Clearing comes before tagging for the same reason as with previews: the tags
                    // in this message survive it.
                    if (updateAssetMessagePayload.RemoveOldTags)
                    {
                        await mItemsManager.UntagItemFromAllTagsAsync(item)
                            .ConfigureAwait(false);
                    }

                    if (updateAssetMessagePayload.Tags != null && updateAssetMessagePayload.Tags.Any())
                    {
                        await TagItemAsync(updateAssetMessagePayload, item)
                            .ConfigureAwait(false);
                    }

                    response = GenericResponse.Success();
                }
                else
                {
                    response = new ErrorResponse(CommonErrorCodes.Folders.FolderNotSupported, "This folder is not supported");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while processing message");
                response = new ErrorResponse(CommonErrorCodes.UnexcpectedError, "Sorry... something went wrong");
            }

            return HandleMessageResult.WithResponse(response);
        }

        /// <summary>
        /// The returned result alone decides whether HandleAsync goes on to change the item.
        /// </summary>
        private async Task<EnsureAssetDirectoryResult> EnsureAssetDirectoryIsContainedAsync(DirectoryPath assetDirectory)
        {
            var action = new EnsureAssetDirectoryIsContainedAction(
                            mMessageDialog,
                            mCurrentStateService,
                            mRepositoriesManager,
                            mPopupNotificationsQueue,
                            new EnsureAssetDirectoryIsContainedActionParams(assetDirectory));

            return await action.ExecuteAsync()
                .ConfigureAwait(false);
        }

        private Task SetDescriptionAsync(UpdateAssetMessagePayload payload, IBaseItem item)
        {
            return mItemsManager.SetItemDescriptionAsync(item, payload.Description);
        }

        /// <summary>
        /// Each preview's FullPath becomes a FilePath for the action, and AutoHidePreviews is
        /// passed through unchanged.
        /// </summary>
        private async Task AddPreviewsAsync(UpdateAssetMessagePayload payload, IBaseItem item)
        {
            var addPreviewsActionParams = new AddPreviewsToItemActionParams(item,
                payload.Previews.Select(p => p.FullPath.ToFilePath()).ToArray(),
                payload.AutoHidePreviews,
                false);

            var action = new AddPreviewsToItemAction(mFileSystem, mMessageDialog, mSettingsManager,
                mItemPreviewsManager, addPreviewsActionParams);

            await action.ExecuteAsync();
        }

        private async Task TagItemAsync(UpdateAssetMessagePayload payload, IBaseItem item)
        {
            // Each tag is identified only by its Guid string, turned into a Guid with ToGuid; the
            // other payload fields of a tag are not used.
            var tagItemActionParams = new TagItemActionParams(item, payload.Tags.Select(t => t.Guid.ToGuid()).ToArray(), false);
            var action = new TagItemAction(mTagsManager, mItemsManager, tagItemActionParams);

            await action.ExecuteAsync()
                .ConfigureAwait(false);
        }

        private readonly IFileSystem mFileSystem;
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly ISettingsManager mSettingsManager;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
    }

    /// <summary>
    /// The message body: HandleAsync reads the path, the optional new previews, description and
    /// tags, and the flags that clear old previews and tags first.
    /// </summary>
    internal class UpdateAssetMessagePayload
    {
        public string AssetFullPath { get; set; }
        public string Description { get; set; }
        public Previews[] Previews { get; set; }
        public Tag[] Tags { get; set; }
        public bool AutoHidePreviews { get; set; }
        public bool RemoveOldPreviews { get; set; }
        public bool RemoveOldTags { get; set; }
    }
}
