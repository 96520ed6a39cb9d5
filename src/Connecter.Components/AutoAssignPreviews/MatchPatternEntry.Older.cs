/*
 * Pairs a descriptor with its value; both are set only in the constructor.
 */
namespace Connecter.Components.AutoAssignPreviews
{
	internal class MatchPatternEntry : IMatchPatternEntry
	{
		public IMatchPatternEntryDescriptor Descriptor { get; private set; }
		public string Value { get; private set; }

		public MatchPatternEntry(IMatchPatternEntryDescriptor descriptor, string value)
		{
			Descriptor = descriptor;
			Value = value;
		}
	}
}
