/*
 * Holds the outcome of matching two assets: a match flag and, when images were actually compared,
 * both image sizes and a content-type classification. Instances come only from the three static
 * factories. CopyImageDataFrom moves the image part of one result into another and leaves
 * IsMatched untouched, so a caller can keep its own match decision.
 */
using Sybelio.Graphics;
using System.Drawing;

namespace Connecter.Components.DuplicateAssetsFinder
{
	public class MatchedResult
	{
		private bool mIsImagesCompared;
		private ComparisonResultAssetContentType mComparisonResultContentType;

		internal bool IsMatched
		{
			get;
			set;
		}

		internal bool IsImagesCompared
		{
			get
			{
				return mIsImagesCompared;
			}
			set
			{
				mIsImagesCompared = value;
			}
		}

		internal Size OriginalImageSize
		{
			get;
			set;
		}

		internal Size OtherImageSize
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the pixel area, so 1920x1080 gives 2073600. It returns 0 whenever
		/// IsImagesCompared is false, so results built by either empty factory report no size even
		/// though their Size values are default.
		/// </summary>
		internal int OriginalImageFaceSize
		{
			get
			{
				int size = 0;

				if (IsImagesCompared)
				{
					size = OriginalImageSize.Width * OriginalImageSize.Height;
				}

				return size;
			}
		}

		internal int OtherImageFaceSize
		{
			get
			{
				int size = 0;

				if (IsImagesCompared)
				{
					size = OtherImageSize.Width * OtherImageSize.Height;
				}

				return size;
			}
		}

		internal ComparisonResultAssetContentType ComparisonResultContentType
		{
			get
			{
				return mComparisonResultContentType;
			}
			set
			{
				// Assigning the value it already holds is a no-op.
				if (mComparisonResultContentType == value)
				{
					return;
				}

				mComparisonResultContentType = value;
			}
		}

		/// <summary>
		/// Returns a matched result with no image data. IsImagesCompared stays false and the
		/// content type keeps its enum default.
		/// </summary>
		internal static MatchedResult CreateEmptyMatchedResult()
		{
			return new MatchedResult()
			{
				IsMatched = true
			};
		}

		/// <summary>
		/// Unlike the matched empty result, this one sets its content type to NotMatched
		/// explicitly.
		/// </summary>
		internal static MatchedResult CreateEmptyNotMatchedResult()
		{
			return new MatchedResult()
			{
				IsMatched = false,
				ComparisonResultContentType = ComparisonResultAssetContentType.NotMatched
			};
		}

		/// <summary>
		/// Always marks the images as compared, so both face-size properties compute real areas
		/// from the given sizes.
		/// </summary>
		internal static MatchedResult CreateImageResult(bool isMatched, Size originalImageSize, Size otherImageSize, ComparisonResultAssetContentType comparisonResultContentType)
		{
			return new MatchedResult(isMatched, true, originalImageSize, otherImageSize, comparisonResultContentType);
		}

		private MatchedResult()
		{
			// Do not use--use static methods
		}

		private MatchedResult(bool isMatched, bool isImagesCompared, Size originalImageSize, Size otherImageSize, ComparisonResultAssetContentType comparisonResultContentType)
		{
			IsMatched = isMatched;
			IsImagesCompared = isImagesCompared;
			OriginalImageSize = originalImageSize;
			OtherImageSize = otherImageSize;
			ComparisonResultContentType = comparisonResultContentType;
		}

		/// <summary>
		/// Copies everything except IsMatched, so the target keeps its own match decision while
		/// taking on the other result's image details.
		/// </summary>
		internal void CopyImageDataFrom(MatchedResult imageMatchedResult)
		{
			IsImagesCompared = imageMatchedResult.IsImagesCompared;
			OriginalImageSize = imageMatchedResult.OriginalImageSize;
			OtherImageSize = imageMatchedResult.OtherImageSize;
			ComparisonResultContentType = imageMatchedResult.ComparisonResultContentType;
		}
	}
}
