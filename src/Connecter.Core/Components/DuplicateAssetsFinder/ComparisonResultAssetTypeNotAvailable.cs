/*
 * Kind for results with no comparison available; it shows "N / A" and has -2, the lowest of the
 * priorities.
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
	public class ComparisonResultAssetTypeNotAvailable : ComparisonResultAssetContentType
	{
		public override string DisplayName
		{
			get { return @"N / A"; }
		}

		public override int OrderingPriority
		{
			get { return OrderingPriorityNotAvailable; }
		}
	}
}
