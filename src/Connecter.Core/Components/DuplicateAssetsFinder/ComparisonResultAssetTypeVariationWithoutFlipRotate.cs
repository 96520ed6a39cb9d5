/*
 * Shares the label "Variation" with three sibling kinds; its ordering priority 2 is the lowest of
 * the variation kinds, just after Duplicate (1).
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
	public class ComparisonResultAssetTypeVariationWithoutFlipRotate : ComparisonResultAssetContentType
	{
		#region Properties

		public override string DisplayName
		{
			get
			{
				return "Variation";
			}
		}

		public override int OrderingPriority
		{
			get
			{
				return 2;
			}
		}
		#endregion
	}
}
