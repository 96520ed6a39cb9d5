/*
 * Holds one file reported by the duplicate finder: its path, asset type, size, image size, dates
 * and the content type of its comparison result. Instances are created only through the two static
 * factories, because the constructor is private. Every property except ComparisonResultContentType
 * has a private setter, so only that one can change after creation. Sorting a list of results uses
 * CompareTo, which orders them by the content type's ordering priority.
 */
using System;
using System.Drawing;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.DuplicateAssetsFinder
{
	public class DuplicateAssetsFinderResult : IComparable
	{
		#region Fields

		private ComparisonResultAssetContentType mComparisonResultContentType;
		#endregion

		#region Properties

		#region Static 

		/// <summary>
		/// The image size stays at its default (empty) for non-image results.
		/// </summary>
		public static DuplicateAssetsFinderResult CreateNonImageDuplicateAssetsFinderResult(FilePath filePath, ItemType assetType, long fileSize, DateTime created, DateTime modified, ComparisonResultAssetContentType comparisonResultContentType)
		{
			// The object initializer runs after the private constructor has set AssetType, and it
			// may assign the private setters because it runs inside the class.
			return new DuplicateAssetsFinderResult(assetType)
					{
						FilePath = filePath,
						FileSize = fileSize,
						Created = created,
						Modified = modified,
						ComparisonResultContentType = comparisonResultContentType
					};
		}

		public static DuplicateAssetsFinderResult CreateImageDuplicateAssetsFinderResult(FilePath filePath, ItemType assetType, long fileSize, Size imageSize, DateTime created, DateTime modified, ComparisonResultAssetContentType comparisonResultContentType)
		{
			return new DuplicateAssetsFinderResult(assetType)
					{
						FilePath = filePath,
						FileSize = fileSize,
						ImageSize = imageSize,
						Created = created,
						Modified = modified,
						ComparisonResultContentType = comparisonResultContentType
					};
		}
		#endregion

		public ItemType AssetType { get; private set; }
		
		public FilePath FilePath { get; private set; }

		public string FileTypeDisplayName
		{
			get 
			{ 
				// Model types get a fixed display name, and every other type uses its own
				// DisplayName.
				if (AssetType.TypeID == ItemTypeID.Model)
				{
					return "3d Model";
				}
				else
				{
					return AssetType.DisplayName;
				}
			}
		}

		public long FileSize { get; private set; }

		public Size ImageSize { get; private set; }

		public DateTime Created { get; private set; }

		public DateTime Modified { get; private set; }

		public ComparisonResultAssetContentType ComparisonResultContentType
		{
			get { return mComparisonResultContentType; }
			set
			{
				if(mComparisonResultContentType == value)
				{
					return;
				}

				mComparisonResultContentType = value;
			}
		}
		#endregion

		#region Constructors

		private DuplicateAssetsFinderResult(ItemType assetType)
		{
			AssetType = assetType;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Orders only by the content type's OrderingPriority. Null and other types sort before
		/// this one. It throws if either result's content type is null.
		/// </summary>
		public int CompareTo(object obj)
		{
			if(obj == null)
			{
				return 1;
			}

			var otherResult = obj as DuplicateAssetsFinderResult;

			if(otherResult != null)
			{
				// For example, priorities of 1 here and 3 on the other result give a negative
				// value, so this result sorts first.
				return this.ComparisonResultContentType.OrderingPriority.CompareTo(otherResult.ComparisonResultContentType.OrderingPriority);
			}

			return 1;
		}
		#endregion
	}
}
