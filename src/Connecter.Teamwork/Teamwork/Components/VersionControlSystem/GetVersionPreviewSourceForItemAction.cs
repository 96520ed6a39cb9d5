/*
 * Builds a VersionPreviewSource for one item. It first asks the previews manager to load the
 * item's previews with NativePreviewLoadOptions.DoNotInitialize, then lets
 * DefaultPreviewTypePolicy pick a preview kind. From that kind it builds the source from the
 * native preview's full-size image, from the custom preview, or from a thumbnail of the item's own
 * file, or it returns VersionPreviewSource.None. The action keeps its collaborators and a params
 * object holding the item, and ExecuteAsync is its only public entry point.
 */
using System;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class GetVersionPreviewSourceForItemAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly GetVersionPreviewSourceForItemActionParams mParams;

        public GetVersionPreviewSourceForItemAction(IFileSystem fileSystem, IPreviewsGenerator previewsGenerator,
            IItemPreviewsManager itemPreviewsManager, GetVersionPreviewSourceForItemActionParams prms)
        {
            mFileSystem = fileSystem;
            mPreviewsGenerator = previewsGenerator;
            mItemPreviewsManager = itemPreviewsManager;
            mParams = prms;
        }

        public async Task<VersionPreviewSource> ExecuteAsync()
        {
            // The load runs before the type is resolved, so the NativePreview and MainImagePreview
            // read by the branches below have already been requested from the previews manager.
            await EnsureItemPreviewsAreLoadedAsync().ConfigureAwait(false);

            var type = DefaultPreviewTypePolicy.Resolve(mParams.Item);

            return await GetSourceAsync(type).ConfigureAwait(false);
        }

        private Task EnsureItemPreviewsAreLoadedAsync()
        {
            return mItemPreviewsManager.LoadItemPreviewsAsync(mParams.Item, NativePreviewLoadOptions.DoNotInitialize);
        }

        private async Task<VersionPreviewSource> GetSourceAsync(DefaultVersionPreviewType type)
        {
            // Each case reads the item held in mParams, so the same item drives policy resolution
            // and source creation.
            switch (type)
            {
                case DefaultVersionPreviewType.NativePreview:
                    return await GetFromNativePreviewAsync(mParams.Item.NativePreview).ConfigureAwait(false);

                case DefaultVersionPreviewType.CustomPreview:
                    // The cast relies on the CustomPreview kind meaning MainImagePreview
                    // implements ICustomImagePreview; any other preview object here throws
                    // InvalidCastException.
                    var customPreview = (Connecter.Model.BusinessObjects.ICustomImagePreview)mParams.Item.MainImagePreview;

                    // Only a workspace-stored custom preview is tried through the previews manager
                    // first; for other locations, or when that full-size request is unsuccessful,
                    // control falls through to the file read below.
                    if (customPreview.StorageLocation.IsWorkspace())
                    {
                        var customPreviewResult =
                            await mItemPreviewsManager.GetPreviewFullSizeAsync(customPreview,
                                UnsupportedFullSizeResolutionStrategy.None, ImageGenerationOptions.None, System.Threading.CancellationToken.None).ConfigureAwait(false);

                        if (customPreviewResult.IsSuccessful)
                            return PreviewSourceService.GetPreviewSourceFromImage(customPreview.FilePath.FileName, customPreviewResult.Image);
                    }

                    // Fallback path builds the source from the custom preview's file path, using
                    // the file system and previews generator.
                    return await PreviewSourceService.GetPreviewSourceFromFileAsync(mFileSystem, mPreviewsGenerator, customPreview.FilePath).ConfigureAwait(false);

                case DefaultVersionPreviewType.None:
                    // Returns the shared None value, not null, unlike an unsuccessful native
                    // preview.
                    return VersionPreviewSource.None;

                case DefaultVersionPreviewType.Item:
                    return await GetForItemAsync().ConfigureAwait(false);

                // Any DefaultVersionPreviewType value without a case here throws, so a new enum
                // member needs its own branch.
                default:
                    throw new NotSupportedException("VersionPreviewType not supported");
            }
        }

        private async Task<VersionPreviewSource> GetForItemAsync()
        {
            // This branch thumbnails the item's own file rather than any stored preview, and names
            // the source after that file.
            var thumbnailData = await PreviewSourceService.GetThumbnailAsync(mPreviewsGenerator, mParams.Item.FilePath).ConfigureAwait(false);

            return PreviewSourceService.CreateVersionPreviewSourceForItem(mParams.Item.FilePath.FileName, thumbnailData);
        }

        private async Task<VersionPreviewSource> GetFromNativePreviewAsync(Connecter.Model.BusinessObjects.INativeImagePreview nativePreview)
        {
            VersionPreviewSource result = null;

            // None takes the full-size image only as it stands; an unsuccessful result leaves
            // the source null rather than falling back to another picture.
            var previewResult =
                await mItemPreviewsManager.GetPreviewFullSizeAsync(nativePreview,
                    UnsupportedFullSizeResolutionStrategy.None, ImageGenerationOptions.None, System.Threading.CancellationToken.None).ConfigureAwait(false);

            if (previewResult.IsSuccessful)
            {
                var image = previewResult.Image;
                result = PreviewSourceService.GetPreviewSourceFromImage(nativePreview.FilePath.FileName, image);
            }

            return result;
        }
    }

    /// <summary>
    /// Carries the single item the action works on; Item is assigned only in the constructor.
    /// </summary>
    internal class GetVersionPreviewSourceForItemActionParams
    {
        public Connecter.Model.BusinessObjects.IBaseItem Item { get; private set; }

        public GetVersionPreviewSourceForItemActionParams(Connecter.Model.BusinessObjects.IBaseItem item)
        {
            Item = item;
        }
    }
}
