/*
 * Groups related results and answers questions about them. HasMatches needs at least two results.
 * HasOriginal is true when any result is typed Original or NotAvailable. IsImagesGroup reads only
 * the first result's asset type and throws InvalidOperationException when the group is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.DuplicateAssetsFinder
{
	public class DuplicateAssetsFinderResultsGroup
	{
		public bool HasMatches
		{
			get
			{
				var result = false;

				if(Results.Count > 1)
				{
					result = true;
				}

				return result;
			}
		}

		public bool HasOriginal
		{
			get
			{
				var result = false;

				if(Results.Any(o => o.ComparisonResultContentType == ComparisonResultAssetContentType.Original || o.ComparisonResultContentType == ComparisonResultAssetContentType.NotAvailable))
				{
					result = true;
				}

				return result;
			}
		}

		public bool IsImagesGroup
		{
			get
			{
				var assetType = Results.First().AssetType;
				return assetType.TypeID == Model.ItemTypeID.Image;
			}
		}

		public List<DuplicateAssetsFinderResult> Results { get; private set; }

		public DuplicateAssetsFinderResultsGroup()
		{
			Results = new List<DuplicateAssetsFinderResult>();
		}
	}
}
