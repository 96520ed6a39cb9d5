namespace Connecter
{
    /// <summary>
    /// Stored under the TagsTreeViewMode settings key.
    /// </summary>
    public enum TagsTreeViewMode { Normal, Pinned }
}
