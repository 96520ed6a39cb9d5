/*
 * Creates an inactive pattern that can never take entries, since None is always excluded.
 */
namespace Connecter.Components.AutoAssignPreviews
{
	internal class EmptyMatchPattern : MatchPattern
	{
		public EmptyMatchPattern()
			: base(new PatternEntryType[] { PatternEntryType.None })
		{
			IsActive = false;
		}
	}
}
