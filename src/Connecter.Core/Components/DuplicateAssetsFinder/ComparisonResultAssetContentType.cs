/*
 * Closed set of duplicate-comparison result kinds, each a shared singleton with a display name and
 * an ordering priority. The internal constants hold the priorities, from -2 for not available and
 * -1 for not matched, through 0 for the original and 1 for a duplicate, up to 5 for other
 * variations. Subclasses return one of these values.
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
	public abstract class ComparisonResultAssetContentType
	{
		/// <summary>
		/// The values run consecutively from -2 to 5, so each of the eight kinds has its own
		/// distinct priority.
		/// </summary>
		internal const int OrderingPriorityNotAvailable = -2;
		internal const int OrderingPriorityNotMatched = -1;
		internal const int OrderingPriorityOriginal = 0;
		internal const int OrderingPriorityDuplicate = 1;
		internal const int OrderingPriorityVariationWithouFlipRotate = 2;
		internal const int OrderingPriorityVariationWithRotate = 3;
		internal const int OrderingPriorityVariationWithFlip = 4;
		internal const int OrderingPriorityVariationOther = 5;
		
		
		/// <summary>
		/// Each kind exists once as a static instance, so kinds can be compared by reference.
		/// </summary>
		public static readonly ComparisonResultAssetTypeNotAvailable NotAvailable = new ComparisonResultAssetTypeNotAvailable();
		public static readonly ComparisonResultAssetTypeNotMatched NotMatched = new ComparisonResultAssetTypeNotMatched();
		public static readonly ComparisonResultAssetTypeOriginal Original = new ComparisonResultAssetTypeOriginal();
		public static readonly ComparisonResultAssetTypeDuplicate Duplicate = new ComparisonResultAssetTypeDuplicate();
		public static readonly ComparisonResultAssetTypeVariationWithoutFlipRotate VariationWithoutFlipRotate = new ComparisonResultAssetTypeVariationWithoutFlipRotate();
		public static readonly ComparisonResultAssetTypeVariationWithRotate VariatioWithRotation = new ComparisonResultAssetTypeVariationWithRotate();
		public static readonly ComparisonResultAssetTypeVariationWithFlip VariationWithFlip = new ComparisonResultAssetTypeVariationWithFlip();
		public static readonly ComparisonResultAssetTypeVariationOther VariationOther = new ComparisonResultAssetTypeVariationOther();
		
		
		public abstract string DisplayName { get; }
		public abstract int OrderingPriority { get; }
	}
}
