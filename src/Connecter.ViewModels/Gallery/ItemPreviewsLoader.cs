using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Gallery
{
  /// <summary>
  /// Loads the thumbnail of an item's main preview (or of a given preview) through the previews
  /// cache and manager, and reports the bitmap and its status back through two callbacks.
  /// Only the latest load counts: a new load cancels the unfinished one.
  /// </summary>
  internal class ItemPreviewsLoader : IDisposable
  {
    private readonly IItemPreviewsCache mCache;
    private readonly IItemPreviewsManager mManager;
    private readonly Action<BitmapSource> mSetThumbnail;
    private readonly Action<ImageStatus> mSetStatus;
    private readonly IBaseItem mItem;
    private CancellationTokenSource mCancellation = new CancellationTokenSource();
    private ImageStatus mPreviewThumbnailStatus = ImageStatus.NotLoaded;

    public ItemPreviewsLoader(IItemPreviewsCache cache, IItemPreviewsManager manager, Action<BitmapSource> setThumbnail, Action<ImageStatus> setStatus, IBaseItem item)
    {
      mCache = cache;
      mManager = manager;
      mSetThumbnail = setThumbnail;
      mSetStatus = setStatus;
      mItem = item;
    }

    public ImageStatus PreviewThumbnailStatus
    {
      get { return mPreviewThumbnailStatus; }
      private set
      {
        mPreviewThumbnailStatus = value;
        mSetStatus(value);
      }
    }

    /// <summary>
    /// True while the item's native preview is being initialized by a metadata load.
    /// </summary>
    public bool IsInitializingNativePreview { get; private set; }

    public void LoadThumbnail(ItemPreviewsLoaderOptions options)
    {
      if (options == ItemPreviewsLoaderOptions.LoadMetaOnlyIfPreviewIsNotLoaded && PreviewThumbnailStatus == ImageStatus.Loaded)
      {
        return;
      }

      CancellationToken token = Restart();
      LoadThumbnailAsync(token);
    }

    public void LoadThumbnailFromCache()
    {
      IImagePreview preview = mItem.MainImagePreview;
      BitmapSource thumbnail;
      if (preview != null && mCache.TryGetThumbnail(preview, out thumbnail))
      {
        mSetThumbnail(thumbnail);
        PreviewThumbnailStatus = ImageStatus.Loaded;
      }
    }

    public void CancelUnfinishedThumbnailLoading()
    {
      mCancellation.Cancel();
      if (PreviewThumbnailStatus == ImageStatus.Loading)
      {
        PreviewThumbnailStatus = ImageStatus.NotLoaded;
      }
    }

    /// <summary>
    /// Loads the thumbnail of the given preview, or of the item's main preview when none is given.
    /// </summary>
    public void LoadPreviewThumbnailCore(IImagePreview preview = null)
    {
      CancellationToken token = Restart();
      LoadPreviewThumbnailAsync(preview ?? mItem.MainImagePreview, token);
    }

    /// <summary>
    /// The file changed on disk: its cached thumbnail is stale, so it is dropped and reloaded.
    /// </summary>
    public void HandleChangedInFS()
    {
      IImagePreview preview = mItem.MainImagePreview;
      if (preview != null)
      {
        mCache.RemoveThumbnail(preview);
      }
      LoadThumbnail(ItemPreviewsLoaderOptions.LoadPreviewAndMetadata);
    }

    public void UnloadThubmnail(ImageStatus status = ImageStatus.NotLoaded)
    {
      mCancellation.Cancel();
      mSetThumbnail(null);
      PreviewThumbnailStatus = status;
    }

    public void Dispose()
    {
      mCancellation.Cancel();
      mCancellation.Dispose();
    }

    private CancellationToken Restart()
    {
      mCancellation.Cancel();
      mCancellation.Dispose();
      mCancellation = new CancellationTokenSource();
      return mCancellation.Token;
    }

    private async void LoadThumbnailAsync(CancellationToken token)
    {
      PreviewThumbnailStatus = ImageStatus.Loading;
      try
      {
        IsInitializingNativePreview = mItem.NativePreviewState == NativePreviewState.RequiresInitialization;
        await mManager.LoadItemPreviewsAsync(mItem, NativePreviewLoadOptions.Initialize, token);
      }
      catch (OperationCanceledException)
      {
        return;
      }
      catch (Exception)
      {
        if (!token.IsCancellationRequested)
        {
          PreviewThumbnailStatus = ImageStatus.Failed;
        }
        return;
      }
      finally
      {
        IsInitializingNativePreview = false;
      }

      if (!token.IsCancellationRequested)
      {
        await LoadPreviewThumbnailAsync(mItem.MainImagePreview, token);
      }
    }

    private async Task LoadPreviewThumbnailAsync(IImagePreview preview, CancellationToken token)
    {
      if (preview == null)
      {
        mSetThumbnail(null);
        PreviewThumbnailStatus = ImageStatus.NotAvailable;
        return;
      }

      BitmapSource thumbnail;
      if (mCache.TryGetThumbnail(preview, out thumbnail))
      {
        mSetThumbnail(thumbnail);
        PreviewThumbnailStatus = ImageStatus.Loaded;
        return;
      }

      PreviewThumbnailStatus = ImageStatus.Loading;
      try
      {
        GetPreviewImagesResult result = await mManager.GetPreviewImagesAsync(preview, UnsupportedFullSizeResolutionStrategy.ProvideThumbnailInstead, token);
        if (token.IsCancellationRequested)
        {
          return;
        }
        if (result.IsImageMissing || result.ThumbnailImage == null)
        {
          mSetThumbnail(null);
          PreviewThumbnailStatus = ImageStatus.Missing;
          return;
        }
        mCache.AddOrUpdateThumbnail(preview, result.ThumbnailImage);
        mSetThumbnail(result.ThumbnailImage);
        PreviewThumbnailStatus = ImageStatus.Loaded;
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception)
      {
        if (!token.IsCancellationRequested)
        {
          PreviewThumbnailStatus = ImageStatus.Failed;
        }
      }
    }
  }
}
