/*
 * Labels the original comparison-result kind "Original" with ordering priority 0, between Not
 * Matched (-1) and Duplicate (1).
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
	public class ComparisonResultAssetTypeOriginal : ComparisonResultAssetContentType
	{
		#region Properties

		public override string DisplayName
		{
			get
			{
				return "Original";
			}
		}

		public override int OrderingPriority
		{
			get
			{
				return 0;
			}
		}
		#endregion
	}
}
