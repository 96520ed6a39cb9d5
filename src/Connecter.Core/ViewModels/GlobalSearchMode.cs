namespace Connecter.ViewModels
{
    /// <summary>
    /// The scope that a global search covers.
    /// </summary>
    public enum GlobalSearchMode
    {
        Files,
        FilesInTags,
        FilesInSelectedTags,
        FilesInSelectedFolder,
        WebProducts,
        // Selected tags, items in all of them (FilesInSelectedTags is in any of them).
        InSelectedTagsIntersection
    }
}
