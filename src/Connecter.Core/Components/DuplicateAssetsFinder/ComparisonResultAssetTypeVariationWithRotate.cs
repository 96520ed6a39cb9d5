/*
 * Shares the label "Variation" with three sibling kinds; its ordering priority 3 places it between
 * no flip or rotate (2) and flip (4).
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
	public class ComparisonResultAssetTypeVariationWithRotate : ComparisonResultAssetContentType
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
				return 3;
			}
		}
		#endregion
	}
}
