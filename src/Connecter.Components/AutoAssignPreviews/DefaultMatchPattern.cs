/*
 * Builds an active pattern with a single WordChars entry, matching names of letters, digits,
 * underscores and non-word characters, including empty names.
 */
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
	internal class DefaultMatchPattern : MatchPattern
	{
		public DefaultMatchPattern()
			: base(new PatternEntryType[] { PatternEntryType.WordChars })
		{
			var descr =
				PatternEntryDescriptors.Descriptors.First(
					d => d.EntryType == PatternEntryType.WordChars);

			Append(descr, string.Empty);
		}
	}
}
