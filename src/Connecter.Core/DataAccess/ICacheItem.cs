namespace Connecter.DataAccess
{
    /// <summary>
    /// Cache entry linking a database ID to a file path.
    /// </summary>
    public interface ICacheItem
    {
        /// <summary>
        /// Database identifier of the cache entry.
        /// </summary>
        long ID { get; }

        /// <summary>
        /// Gets the file's item-path in the file-system (plateform-encoded, relative to repository root item path).
        /// May be <code>null</code> if the item's database-entity has not been loaded in memory yet or if the
        /// file's parent directory has been renamed and the associated item is no more in the current user repository.
        /// </summary>
        string FullPathEnc { get; }
    }
}
