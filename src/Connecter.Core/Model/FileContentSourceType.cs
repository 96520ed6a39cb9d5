namespace Connecter.Model
{
    /// <summary>
    /// Tells where file content is read from.
    /// </summary>
    public enum FileContentSourceType
    {
        /// <summary>
        /// From an item (item.Path)
        /// </summary>
        Item,
        FilePath,
        Bitmap,
        ArchiveEntry
    }
}
