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
        WebProducts
    }
}
