/*
 * Loads product preview images for web products. Thumbnails come from an in-memory block cache
 * when possible; otherwise the image is read from a file saved earlier in the media directory, or
 * downloaded through the DC REST API. Thumbnail and full-size requests both go through
 * GetPreviewImageAsync, which runs on a task factory limited to one task at a time, so image loads
 * are processed one after another. The nested helper writes downloaded bytes to the media
 * directory in the background, so later requests find the file on disk. Login and logout events
 * swap the thumbnail cache block: login allocates a real block and logout puts back the null
 * block.
 */
using Connecter.Composition;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Personal;
using sybelio.api.Rest.DC;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Media;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;

using UriBuilder = System.UriBuilder;
using Uri = System.Uri;
using System.ComponentModel.Composition;
using System.IO;
using System.Windows.Media.Imaging;

namespace Connecter.Model.Web
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[ExportService(ServiceType.Runtime, typeof(IWebProductPreviewsManager))]
	class WebProductPreviewsManager : IWebProductPreviewsManager
	{
		/// <summary>
		/// Longest side, in pixels, that thumbnails are scaled to before they are returned and
		/// cached.
		/// </summary>
		private const int ThumbnailPreviewBigSide = 184;

		private readonly IDcRestAPI mDcApi;
		private readonly IFileSystem mFileSystem;
		/// <summary>
		/// Not readonly because the login and logout handlers replace it; it holds the null block
		/// until the first login event.
		/// </summary>
		private IBitmapCacheBlock mThumbnailsCache;
		private readonly IWebProductPreviewsCache mPreviewsCache;
		private readonly DirectoryPath mMediaDirectory;
		
		/// <summary>
		/// Created with a concurrency level of 1, so only one preview read, download or resize runs
		/// at a time across all callers.
		/// </summary>
		private readonly TaskFactory mImageDownloadTaskFactory;

		private readonly PreviewsHelper mHelper;

		[ImportingConstructor]
		public WebProductPreviewsManager(IDcRestAPI dcRestApi, IFileSystem fileSystem, IPersonalModuleState moduleState, IWebProductPreviewsCache bitmapCache, IDCWebAccountManager dcWebAccountManager)
		{
			mDcApi = dcRestApi;
			mFileSystem = fileSystem;
			mPreviewsCache = bitmapCache;
			// Read once here from the active workspace; the same path is then handed to the helper
			// for both lookups and writes.
			mMediaDirectory = moduleState.ActiveWebProductsWorkspace.MediaDirectoryPath;
			dcWebAccountManager.UserLoggedIn += OnUserLoggedInEventHandler;
			dcWebAccountManager.UserLoggedOut += OnUserLoggedOutEventHandler;
			mImageDownloadTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);

			// Makes sure the folder exists before any preview file is read from or written into
			// it.
			if (!mFileSystem.DirectoryExists(mMediaDirectory))
			{
				mFileSystem.CreateDirectory(mMediaDirectory);
			}
			
			mThumbnailsCache = mPreviewsCache.NullBlock;
			mHelper = new PreviewsHelper(mFileSystem, mDcApi, mMediaDirectory);
		}

		/// <summary>
		/// A cache hit returns at once without queuing work. A miss goes through the serialized
		/// loader with the thumbnail size, which also caches the result when this is the product's
		/// first preview. A preview that is not a ProductPreview throws an InvalidCastException at
		/// the cast.
		/// </summary>
		public async Task<ImageResult> GetPreviewThumbnailAsync(IImagePreview preview, CancellationToken cancellation)
		{
			ImageResult res = null;

			var dcProductImagePreview = (ProductPreview)preview;

			var thumbnail = GetPreviewThumbnailFromCache(dcProductImagePreview);

			if (thumbnail != null)
			{
				res = new ImageResult(thumbnail);
			}
			else
			{
				var imageResult = await GetPreviewImageAsync(dcProductImagePreview, PreviewSize.Thumbnail, cancellation).ConfigureAwait(false);

				res = new ImageResult(imageResult.Image);
			}
			return res;
		}

		public Task<GetPreviewImageResult> GetPreviewFullSizeAsync(IImagePreview preview, UnsupportedFullSizeResolutionStrategy resolutionStrategy, ImageGenerationOptions imageGenerationOptions, CancellationToken cancellation)
		{
			var dcProductImagePreview = (ProductPreview)preview;

			return GetPreviewImageAsync(dcProductImagePreview, PreviewSize.FullSize, cancellation);
		}

		private Task<GetPreviewImageResult> GetPreviewImageAsync(ProductPreview preview, PreviewSize previewSize, CancellationToken ct)
		{
			return mImageDownloadTaskFactory.StartNew(() =>
																		{
																			// The path is derived from the preview's link, so
																			// the same link always maps to the same file in the
																			// media directory.
																			var fullPath = mHelper.GetPreviewFullPath(preview, previewSize);

																			// Checked before any disk or network work, so a
																			// request cancelled while waiting in the
																			// one-at-a-time queue does nothing.
																			ct.ThrowIfCancellationRequested();

																			BitmapSource bmpSource = null;

																			// A file saved by an earlier download is reused
																			// instead of being downloaded again.
																			if (mFileSystem.FileExists(fullPath))
																			{
																				bmpSource = sybelio.Presentation.WPF.Media.BitmapUtil.ReadImage(new Uri(fullPath));
																			}
																			else
																			{
																				// Downloads the image, normalises its DPI and starts
																				// a background write to disk; only the encoded bytes
																				// of the result are used here and decoded again.
																				var downloadResult = mHelper.DownloadPreview(preview, ct, previewSize);

																				bmpSource = sybelio.Presentation.WPF.Media.BitmapUtil.ReadImage(downloadResult.Item1);
																			}

																			// Resized whether the image came from disk or from
																			// the network, so every returned or cached thumbnail
																			// has the same size bound.
																			if (previewSize == PreviewSize.Thumbnail)
																			{
																				bmpSource = bmpSource.Resize(ThumbnailPreviewBigSide);
																			}

																			// Runs before the final cancellation check, so a
																			// cancelled request can still leave its thumbnail in
																			// the cache.
																			CachePreview(preview, bmpSource, previewSize);

																			ct.ThrowIfCancellationRequested();
																			
																			return GetPreviewImageResult.Successful(bmpSource);
																		}, ct);
		}

		private void OnUserLoggedInEventHandler(object sender, EventArgs e)
		{
			mThumbnailsCache = mPreviewsCache.AllocateBlock(WebProductsPreviewsCacheIDs.WebProductThumbnails);
		}

		private void OnUserLoggedOutEventHandler(object sender, EventArgs e)
		{
			// The field is switched to the null block first so lookups stop using the old block.
			// The old block is then released on a thread-pool task, and a failure there is only
			// logged.
			var tempPtr = mThumbnailsCache;
			mThumbnailsCache = mPreviewsCache.NullBlock;

			Task.Run(() => mPreviewsCache.DeallocateBlock(tempPtr)).OnError(ex => Log.Error(ex, "Error while clrearing web products thumbnails cache"), TaskScheduler.Default);
		}

		private BitmapSource GetPreviewThumbnailFromCache(ProductPreview preview)
		{
			BitmapSource thumbnail = null;

			if (mThumbnailsCache.TryGet(preview.ID, out thumbnail))
			{
				return thumbnail;
			}

			return null;
		}

		/// <summary>
		/// Only thumbnails are cached, and only for the first preview in the product's preview
		/// list. A product's other previews are loaded again on each request, from disk if their
		/// file was saved.
		/// </summary>
		private void CachePreview(ProductPreview preview, BitmapSource bmp, PreviewSize previewSize)
		{
			if (previewSize == PreviewSize.Thumbnail)
			{
				var firstPreview = preview.Product.ProductPreviews.FirstOrDefault();

				if (firstPreview != null && preview.Equals(firstPreview))
				{
					mThumbnailsCache.Add(preview.ID, bmp);
				}
			}
		}

		/// <summary>
		/// Maps preview links to local file paths and downloads previews. Its disk writes are
		/// queued on its own scheduler, which allows two writes at once.
		/// </summary>
		private class PreviewsHelper
		{
			private readonly IDcRestAPI mDcApi;
			private readonly IFileSystem mFileSystem;
			private readonly DirectoryPath mMediaDirectory;
			private readonly TaskFactory mTaskFactory;

			public PreviewsHelper(IFileSystem fileSystem, IDcRestAPI dcApi, DirectoryPath mediaDirectory)
			{
				mDcApi = dcApi;
				mMediaDirectory = mediaDirectory;
				mFileSystem = fileSystem;

				var taskScheduler = new LimitedConcurrencyLevelTaskScheduler(2);
				mTaskFactory = new TaskFactory(taskScheduler);
			}

			public string GetPreviewFullPath(ProductPreview preview, PreviewSize previewSize)
			{
				if (previewSize == PreviewSize.FullSize)
				{
					return GetFullSizePreviewFullPath(preview);
				}

				return GetThumbnailFullPath(preview);
			}

			/// <summary>
			/// Falls back to the thumbnail path when there is no full-size link, matching the link
			/// choice in DownloadPreview.
			/// </summary>
			private string GetFullSizePreviewFullPath(ProductPreview preview)
			{
				if (string.IsNullOrEmpty(preview.LinkFullsize))
				{
					return GetThumbnailFullPath(preview);
				}
				else
				{
					return GetPreviewFullPathFromLink(preview.LinkFullsize);
				}
			}

			private string GetThumbnailFullPath(ProductPreview preview)
			{
				return GetPreviewFullPathFromLink(preview.LinkThumbnail);
			}

			public Tuple<byte[], BitmapSource> DownloadPreview(ProductPreview preview, CancellationToken ct, PreviewSize previewSize)
			{
				string downloadLink = string.Empty;

				if (previewSize == PreviewSize.FullSize)
				{
					// Same fallback as GetFullSizePreviewFullPath, so the file is written at the
					// path that later lookups check.
					downloadLink = string.IsNullOrEmpty(preview.LinkFullsize) ? preview.LinkThumbnail : preview.LinkFullsize;
				}
				else
				{
					downloadLink = preview.LinkThumbnail;
				}

				var res = DownloadPreview(downloadLink, ct);

				ct.ThrowIfCancellationRequested();

				// The write is not awaited: the caller gets the image at once, and a write that
				// does not run to completion only leads to the log entry in the continuation
				// below.
				var writeToFsTask = mTaskFactory.StartNew(() =>
								 {
										ct.ThrowIfCancellationRequested();

									 var fullPath = GetPreviewFullPathFromLink(downloadLink);
									 mFileSystem.CreateFile(fullPath, res.Item1);
								 }, ct);

				writeToFsTask.ContinueWith(t => Log.Error(t.Exception, "exception while trying to write product preview thumbnail to FS"), CancellationToken.None, TaskContinuationOptions.NotOnRanToCompletion, TaskScheduler.Default);

				return res;
			}

			private Tuple<byte[], BitmapSource> DownloadPreview(string link, CancellationToken ct)
			{
				var bytes = mDcApi.DownloadImage(link);

				ct.ThrowIfCancellationRequested();

				BitmapSource bmp = null;

				var firstLoadBitmap = sybelio.Presentation.WPF.Media.BitmapUtil.ReadImage(bytes);

				//Adjusting DC web image DPI. This requires that we redraw the image.
				{
					const double DC_PRODUCT_PREVIEW_DPI = 96;

					// Images already at 96 DPI on both axes are used as decoded; any other DPI is
					// redrawn.
					if (!(sybelio.DoubleUtil.AreClose(firstLoadBitmap.DpiX, DC_PRODUCT_PREVIEW_DPI) && sybelio.DoubleUtil.AreClose(firstLoadBitmap.DpiY, DC_PRODUCT_PREVIEW_DPI)))
					{
						var width = firstLoadBitmap.PixelWidth;
						var height = firstLoadBitmap.PixelHeight;
						// Rounds each row up to whole bytes; e.g. a 100 px wide Bgra32 image gives a
						// stride of (100 * 32 + 7) / 8 = 400 bytes.
						var stride = (width * firstLoadBitmap.Format.BitsPerPixel + 7) / 8;
						var pixelData = new byte[stride * height];
						firstLoadBitmap.CopyPixels(pixelData, stride, 0);


						// Keeps the same pixels, format and palette and changes only the DPI. At
						// 96 DPI, WPF's device-independent size equals the pixel size.
						bmp = BitmapSource.Create(width, height, DC_PRODUCT_PREVIEW_DPI, DC_PRODUCT_PREVIEW_DPI, firstLoadBitmap.Format, firstLoadBitmap.Palette, pixelData, stride);

						bmp.Freeze(); // let's not consume resources

						var bbmpSrc = BitmapFrame.Create(bmp);

						// Re-encodes the bytes from the 96 DPI bitmap so the file written to disk
						// carries the adjusted DPI as well.
						bytes = bbmpSrc.ToByteArray();
					}
					else
					{
						bmp = firstLoadBitmap;
					}

				}

				ct.ThrowIfCancellationRequested();

				return Tuple.Create(bytes, bmp);
			}

			private string GetPreviewFullPathFromLink(string link)
			{
				var uri = new Uri(link);

				// Flattens the URL path into a single file name by removing slashes. For example,
				// a link whose path is /img/p/12.jpg becomes imgp12.jpg in the media directory.
				// The query string is not part of LocalPath.
				return Path.Combine(mMediaDirectory.FullPath, uri.LocalPath.Replace("/", string.Empty));
			}
		}
	}
}
