/*
 * Match settings taken by MatchPreviewsAsync_v2: a list of pattern pairs added on top of the
 * shared base settings.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Connecter.Components.AutoAssignPreviews
{
	public interface IItemPreviewsMatchSettings_v2 : IItemPreviewsMatchSettingsBase, INotifyPropertyChanged
	{
		IEnumerable<PreviewsMatchPatternPair_v2> MatchPatternPairs
		{
			get;
			set;
		}
	}
}
