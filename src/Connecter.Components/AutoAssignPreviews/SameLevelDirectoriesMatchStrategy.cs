/*
 * Matches an item's previews against image files in the subdirectories of the previews directory's
 * parent, the directories on the same level, leaving the matching itself to the base class.
 */
namespace Connecter.Components.AutoAssignPreviews
{
    internal class SameLevelDirectoriesMatchStrategy : MatchStrategyBase
    {
        public SameLevelDirectoriesMatchStrategy(IImageFilesToItemMatchStrategy matchStrategy)
            : base(matchStrategy)
        {
        }

        public override void Match(ItemPreviewsMatch match, MatchPreviewsDirectoryEnumerator previewsDirectoryEnumerator)
        {
            MatchImageFilesFromDirectories(match, previewsDirectoryEnumerator.ParentDirectoryEnumerator.SubdirectoriesEnumerators);
        }
    }
}
