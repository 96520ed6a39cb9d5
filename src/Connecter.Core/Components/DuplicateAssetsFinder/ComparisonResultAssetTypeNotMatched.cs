/*
 * Labels the not-matched comparison-result kind "Not Matched" with ordering priority -1, below
 * every sibling kind's priority of 0 to 5.
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
	public class ComparisonResultAssetTypeNotMatched : ComparisonResultAssetContentType
	{
		#region Properties

		public override string DisplayName
		{
			get
			{
				return "Not Matched";
			}
		}

		public override int OrderingPriority
		{
			get
			{
				return -1;
			}
		}
		#endregion
	}
}
