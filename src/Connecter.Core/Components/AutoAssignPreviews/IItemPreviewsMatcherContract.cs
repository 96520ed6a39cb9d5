/*
 * Abstract class implementing IItemPreviewsMatcher. Its two matching methods take
 * IItemPreviewsMatchSettings and IItemPreviewsMatchSettings_v2 respectively, do no work, and
 * return default(Task), which is null.
 */
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
	internal abstract class IItemPreviewsMatcherContract : IItemPreviewsMatcher
	{
		public System.Threading.Tasks.Task MatchPreviewsAsync(IEnumerable<DirectoryPath> directories, IItemPreviewsMatchSettings settings, IPreviewsMatchProgress progress)
		{
			return default(System.Threading.Tasks.Task);
		}

		public System.Threading.Tasks.Task MatchPreviewsAsync_v2(IEnumerable<DirectoryPath> directories, IItemPreviewsMatchSettings_v2 settings, IPreviewsMatchProgress progress)
		{
			return default(System.Threading.Tasks.Task);
		}
	}
}
