/*
 * Builds an inactive pattern whose only allowed type, None, blocks every append.
 */
namespace Connecter.Components.AutoAssignPreviews
{
	internal class DefaultExcludePattern : MatchPattern
	{
		public DefaultExcludePattern()
			: base(new PatternEntryType[] { PatternEntryType.None })
		{
			IsActive = false;
		}
	}
}
