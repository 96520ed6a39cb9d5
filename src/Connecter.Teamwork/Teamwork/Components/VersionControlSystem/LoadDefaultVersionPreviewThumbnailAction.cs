/*
 * Produces the default thumbnail for an item's version as a BitmapSource, or null when there is
 * nothing to show. It first loads the item's previews without initializing native previews.
 * DefaultPreviewTypePolicy then chooses the source: the item's own file, its native preview, or
 * its first custom preview. Each branch passes the cancellation token from the params to the
 * previews generator or the previews manager.
 */
using Connecter.Model;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class LoadDefaultVersionPreviewThumbnailAction
    {
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IItemPreviewsManager mItemPreviewsManager;

        private readonly LoadDefaultVersionPreviewThumbnailActionParams mParams;

        public LoadDefaultVersionPreviewThumbnailAction(IPreviewsGenerator previewsGenerator, IItemPreviewsManager itemPreviewsManager, LoadDefaultVersionPreviewThumbnailActionParams prms)
        {
            this.mPreviewsGenerator = previewsGenerator;
            this.mItemPreviewsManager = itemPreviewsManager;
            this.mParams = prms;
        }

        public async Task<BitmapSource> ExecuteAsync()
        {
            // This load runs before the policy is resolved and before NativePreview or
            // GetFirstCustomPreview is read, so those steps see the item's loaded previews.
            await this.mItemPreviewsManager.LoadItemPreviewsAsync(this.mParams.Item, NativePreviewLoadOptions.DoNotInitialize).ConfigureAwait(false);

            var defaultPreviewType = DefaultPreviewTypePolicy.Resolve(this.mParams.Item);

            switch (defaultPreviewType)
            {
                case DefaultVersionPreviewType.None:
                    return null;
                case DefaultVersionPreviewType.Item:
                    // The Item branch renders a thumbnail from the item's file on disk, not from a
                    // stored preview.
                    var itemThumbnailResult = await this.mPreviewsGenerator.GenerateThumbnailPreviewForAsync(this.mParams.Item.FilePath, this.mParams.Cancellation)
                                                                            .ConfigureAwait(false);
                    return itemThumbnailResult.Bitmap;
                case DefaultVersionPreviewType.NativePreview:

                    // An absent native preview yields null instead of a call to the previews
                    // manager.
                    if (this.mParams.Item.NativePreview == null)
                    {
                        return null;
                    }

                    var nativePreviewResult = await this.mItemPreviewsManager.GetPreviewThumbnailAsync(this.mParams.Item.NativePreview, this.mParams.Cancellation)
                                                                               .ConfigureAwait(false);

                    return nativePreviewResult.Image;

                case DefaultVersionPreviewType.CustomPreview:
                    // Only the first custom preview is considered; if there is none, the result is
                    // null.
                    var customPreview = this.mParams.Item.GetFirstCustomPreview();

                    if (customPreview == null)
                    {
                        return null;
                    }

                    var customThumbnailResult = await this.mItemPreviewsManager.GetPreviewThumbnailAsync(customPreview, this.mParams.Cancellation)
                                                                              .ConfigureAwait(false);

                    return customThumbnailResult.Image;
                default:
                    // A preview type without a case here throws NotSupportedException, which
                    // propagates to the caller because this method catches nothing.
                    throw new System.NotSupportedException("VersionPreviewType not supported");
            }
        }
    }

    /// <summary>
    /// Immutable input for the thumbnail action: the item and the token that cancels thumbnail
    /// generation or loading.
    /// </summary>
    internal class LoadDefaultVersionPreviewThumbnailActionParams
    {
        public Connecter.Model.BusinessObjects.IBaseItem Item { get; private set; }
        public CancellationToken Cancellation { get; private set; }

        public LoadDefaultVersionPreviewThumbnailActionParams(Connecter.Model.BusinessObjects.IBaseItem item, CancellationToken cancellation)
        {
            this.Item = item;
            this.Cancellation = cancellation;
        }
    }
}
