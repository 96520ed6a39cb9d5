/*
 * Shares the label "Variation" with three sibling kinds; its ordering priority 4 places it between
 * rotate (3) and other (5).
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
	public class ComparisonResultAssetTypeVariationWithFlip : ComparisonResultAssetContentType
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
				return 4;
			}
		}
		#endregion
	}
}
