/*
 * Ordering keys for tag context menu commands: distinct multiples of ten from 10 to 90, with gaps
 * left for new entries.
 */
namespace Connecter.Model.Tags
{
    public static class TagsContextMenuCommandOrdering
    {
        public const double RenameTagTags = 10d;
        public const double DeleteSelectedTags = 20d;
        public const double ChangeColorTags = 30d;
        public const double ChangeIconTags = 40d;
        public const double CreateNewSubtagTags = 50d;
        public const double ExportTagsTags = 60d;
        public const double ToggleShowFilesInSubtags = 70d;
        public const double ToggleShowFilesInSubtagsApplyOnChildren = 80d;
        public const double AddTagsToIgnoreList = 90d;
    }
}
