/*
 * Holds auto-assign state: the v2 match settings, the pattern-pair history and the start-of-tool
 * info dialog flag.
 */
using System.Collections.Generic;

namespace Connecter.Components.AutoAssignPreviews
{
	public interface IAutoAssignSettingsProvider
    {
		ItemPreviewsMatchSettings_v2 Settings
		{
			get;
			set;
        }

		IEnumerable<PatternPairHistoryEntry> PatternHistory
		{
			get;
			set;
		}

		bool ShowInfoDialogWhenStartingTool
		{
			get;
			set;
		}
	}
}
