/*
 * Processes "CatalogueAsset" messages: it makes sure the asset's folder is contained, then
 * resolves the item for the asset path and applies any previews, description and tags from the
 * payload. The class is a shared MEF export, so one instance serves every message. It keeps only
 * injected services and builds a new action object for each step. Every outcome, exceptions
 * included, becomes a response inside a HandleMessageResult instead of being thrown to the caller.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using sybelio.IO;
using Connecter.Integration;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Integration;
using Connecter.Services;


namespace Connecter.Components.Integration.MessageHandlers
{
    [Export(typeof(IMessageHandler))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CatalogueAssetMessageHandler : IMessageHandler
    {
        private readonly IFileSystem mFileSystem;
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly ISettingsManager mSettingsManager;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        [ImportingConstructor]
        public CatalogueAssetMessageHandler(IFileSystem fileSystem, ITagsManager tagsManager, IItemsManager itemsManager, IMessageDialog messageDialog, ISettingsManager settingsManager, IItemPreviewsManager itemPreviewsManager, ICurrentStateService currentStateService, IRepositoriesManager repositoriesManager, IPopupNotificationsQueue popupNotificationsQueue)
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

        /// <summary>
        /// Accepts both the British and the American spelling of the message type.
        /// </summary>
        public bool CanHandle(MessageMetadata messageMetadata)
        {
            return messageMetadata.Type.ExactMatchNoCase("CatalogueAsset") ||
                   messageMetadata.Type.ExactMatchNoCase("CatalogAsset");
        }

        /// <summary>
        /// The content type does not depend on the metadata, and HandleAsync casts the content
        /// straight to this type.
        /// </summary>
        public Type ExpectedContentBodyType(MessageMetadata messageMetadata)
        {
            return typeof(CatalogueAssetMessagePayload);
        }

        public async Task<HandleMessageResult> HandleAsync(Message message)
        {
            IMessageResponse response = null;

            try
            {
                // Content of any other type makes this cast throw, and the catch below reports it
                // as error 1.
                var payload = (CatalogueAssetMessagePayload)message.Content;

                // Only the folder that holds the asset is checked, not the asset file itself.
                var assetDirectoryPath = payload.AssetFullPath.ToFilePath().DirectoryPath;
                // Any result other than Success returns error 51 and leaves the item untouched.
                EnsureAssetDirectoryResult status = await EnsureAssetDirectoryIsContainedAsync(assetDirectoryPath).ConfigureAwait(false);

                if (status == EnsureAssetDirectoryResult.Success)
                {
                    // Previews, description and tags are applied in this order. Each step runs
                    // only when the payload carries data for it, so null or empty arrays and an
                    // empty description are skipped. If a step throws, the later steps do not run,
                    // but changes already made by earlier steps stay in place.
                    IBaseItem item = await mItemsManager.GetItemForAsync(payload.AssetFullPath).ConfigureAwait(false);

                    if (payload.Previews != null && payload.Previews.Any())
                    {
                        await AddPreviewsAsync(payload, item).ConfigureAwait(false);
                    }

                    if (!payload.Description.IsNullOrEmpty())
                    {
                        await SetDescriptionAsync(payload, item).ConfigureAwait(false);
                    }

                    if (payload.Tags != null && payload.Tags.Any())
                    {
                        await TagItemAsync(payload, item).ConfigureAwait(false);
                    }

                    response = GenericResponse.Success();
                }
                else
                {
                    response = new ErrorResponse(51, "This folder is not supported");
                }
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while processing message");
                response = new ErrorResponse(1, "Sorry... something went wrong");
            }

            return HandleMessageResult.WithResponse(response);
        }

        private async Task<EnsureAssetDirectoryResult> EnsureAssetDirectoryIsContainedAsync(DirectoryPath assetDirectory)
        {
            // A new action is built for each call, so no state from the check is kept between
            // messages.
            var action = new EnsureAssetDirectoryIsContainedAction(mMessageDialog, mCurrentStateService, mRepositoriesManager, mPopupNotificationsQueue,
                new EnsureAssetDirectoryIsContainedActionParams(assetDirectory));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        private Task SetDescriptionAsync(CatalogueAssetMessagePayload payload, IBaseItem item)
        {
            return mItemsManager.SetItemDescriptionAsync(item, payload.Description);
        }

        private async Task AddPreviewsAsync(CatalogueAssetMessagePayload payload, IBaseItem item)
        {
            // Each preview's FullPath string is turned into a file path, and the payload's
            // AutoHidePreviews flag is passed through to the action.
            var addPreviewsActionParams = new AddPreviewsToItemActionParams(item, payload.Previews.Select(p => p.FullPath.ToFilePath()).ToArray(), payload.AutoHidePreviews, false);
            var addPreviewToItemAction = new AddPreviewsToItemAction(mFileSystem, mMessageDialog, mSettingsManager, mItemPreviewsManager, addPreviewsActionParams);

            await addPreviewToItemAction.ExecuteAsync();
        }

        private async Task TagItemAsync(CatalogueAssetMessagePayload payload, IBaseItem item)
        {
            // Each tag is identified only by its Guid string, which is converted to a Guid before
            // the action runs.
            var actionParams = new TagItemActionParams(item, payload.Tags.Select(t => t.Guid.ToGuid()).ToArray(), false);
            var action = new TagItemAction(mTagsManager, mItemsManager, actionParams);
            await action.ExecuteAsync().ConfigureAwait(false);
        }
    }

    internal class Tag
    {
        public string Guid { get; set; }
    }

    internal class Previews
    {
        public string FullPath { get; set; }
    }

    /// <summary>
    /// Message body for a catalogue request. Only AssetFullPath is required for the containment
    /// check. Previews, Tags and Description are optional, and each is used only when it is
    /// non-empty.
    /// </summary>
    internal class CatalogueAssetMessagePayload
    {
        public string AssetFullPath { get; set; }

        public string Description { get; set; }

        public Previews[] Previews { get; set; }

        public Tag[] Tags { get; set; }

        public bool AutoHidePreviews { get; set; }
    }
}
