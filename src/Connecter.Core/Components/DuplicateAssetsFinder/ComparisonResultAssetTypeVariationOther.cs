/*
 * Shares the label "Variation" with three sibling kinds; only its ordering priority, 5, sets it
 * after flip (4).
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
	public class ComparisonResultAssetTypeVariationOther : ComparisonResultAssetContentType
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
				return 5;
			}
		}
		#endregion
	}
}
