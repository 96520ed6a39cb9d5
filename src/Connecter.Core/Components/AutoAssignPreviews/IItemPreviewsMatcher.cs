/*
 * Matches preview images to items in the given folders. There is one method per settings form, and
 * each takes a progress object for reporting, pausing and cancellation.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Components.AutoAssignPreviews
{
	public interface IItemPreviewsMatcher
    {
        Task MatchPreviewsAsync(IEnumerable<DirectoryPath> directories, IItemPreviewsMatchSettings settings, IPreviewsMatchProgress progress);

        Task MatchPreviewsAsync_v2(IEnumerable<DirectoryPath> directories, IItemPreviewsMatchSettings_v2 settings, IPreviewsMatchProgress progress);
	}
}
