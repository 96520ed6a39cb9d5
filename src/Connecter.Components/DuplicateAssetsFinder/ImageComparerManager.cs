/*
 * Wraps an image comparer so that a full comparison of two bitmaps runs on a thread-pool thread.
 * It also exposes a fixed set of image extensions as FileExtension values, which the constructor
 * builds once.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Model;


namespace Connecter.Components.DuplicateAssetsFinder
{
	public class ImageComparerManager
	{
		private readonly IImageComparer mImageComparer;
		/// <summary>
		/// Extensions are compared case-insensitively, so ".JPG" and ".jpg" are the same entry. The
		/// set is used only to build mSupportedImageExtensions.
		/// </summary>
		readonly HashSet<string> mSupportedImageFormats = new HashSet<string>(StringComparer.OrdinalIgnoreCase) 
		{ 
			".jpg", 
			".jpeg", 
			".png", 
			".bmp", 
			".gif", 
			".tiff", 
			".tif", 
			".psd" 
		};
		readonly ImmutableArray<FileExtension> mSupportedImageExtensions;

		public IReadOnlyList<FileExtension> SupportedImageFormats
		{
			get
			{
				return mSupportedImageExtensions;
			}
		}

		public ImageComparerManager(IImageComparer imageComparer)
		{
			mImageComparer = imageComparer;
			mSupportedImageExtensions = mSupportedImageFormats.Select(e => FileExtension.Create(e)).ToImmutableArray();
		}

		/// <summary>
		/// Task.Run moves all of the comparer's work off the caller's thread, including any
		/// synchronous part before its first await. The result is captured in a local and returned
		/// once that task completes.
		/// </summary>
		public async Task<ComparisonResult> CompareImagesAsync(BitmapSource firstBitmapSource, BitmapSource secondBitmapSource, ComparisonOptions comparisonOptions)
		{
			ComparisonResult comparisonResult = null;

			await Task.Run(async () =>
			{
				comparisonResult = await mImageComparer.GetFullComparisonAsync(firstBitmapSource, secondBitmapSource, comparisonOptions).ConfigureAwait(false);
			}).ConfigureAwait(false);

			return comparisonResult;
		}
	}
}
