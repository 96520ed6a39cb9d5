/*
 * Builds an active pattern with a single ItemName entry, so preview matching requires the image
 * name to equal the item name, ignoring case.
 */
using System.Linq;

namespace Connecter.Components.AutoAssignPreviews
{
	internal class DefaultImageFilesMatchPattern : MatchPattern
	{
		public DefaultImageFilesMatchPattern()
			: base(new PatternEntryType[] { PatternEntryType.ItemName })
		{
			var descr =
				PatternEntryDescriptors.Descriptors.First(
					d => d.EntryType == PatternEntryType.ItemName);

			Append(descr, string.Empty);
		}
	}
}
