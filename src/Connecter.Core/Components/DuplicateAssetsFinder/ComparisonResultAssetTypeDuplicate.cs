/*
 * Gives the duplicate comparison-result kind the label "Duplicate" and ordering priority 1,
 * between Original (0) and the variation kinds (2 to 5).
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
	public class ComparisonResultAssetTypeDuplicate : ComparisonResultAssetContentType
	{
		#region Properties

		public override string DisplayName
		{
			get
			{
				return "Duplicate";
			}
		}

		public override int OrderingPriority
		{
			get
			{
				return 1;
			}
		}
		#endregion
	}
}
