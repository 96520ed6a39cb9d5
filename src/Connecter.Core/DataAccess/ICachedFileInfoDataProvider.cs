namespace Connecter.DataAccess
{
    using System.Threading;
    using System.Threading.Tasks;

    using sybelio.IO;

    using Connecter.Cryptography;
    using Connecter.IO;

    /// <summary>
    /// Data-provider for the <code>CachedFileInfo</code> used to store additional information about a
    /// file that can be computed once and cached for latter usage. This information is associated to a
    /// context to acknoewledge the possibilty of a change with the software or application used to compute it.
    /// </summary>
    public interface ICachedFileInfoDataProvider
    {
        /// <summary>
        /// Gets an existing cached <see cref="C4dCachedFileInfo"/>.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="cancellation">Token of cancellation of the operation.</param>
        /// <returns><code>Task<<see cref="C4dCachedFileInfo"/>></code> to temporize the acquisition of the cached file info;
        /// may be <code>null</code> if the file is not cached or if the cache context does not match the current context.</returns>
        Task<C4dCachedFileInfo> GetC4dFileInfoAsync(FilePath filePath, CancellationToken cancellation);

        /// <summary>
        /// Gets an existing cached <see cref="MaxCachedFileInfo"/>.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="cancellation">Token of cancellation of the operation.</param>
        /// <returns><code>Task<<see cref="MaxCachedFileInfo"/>></code> to temporize the acquisition of the cached file info;
        /// may be <code>null</code> if the file is not cached or if the cache context does not match the current context.</returns>
        Task<MaxCachedFileInfo> GetMaxFileInfoAsync(FilePath filePath, CancellationToken cancellation);

        /// <summary>
        /// Gets a cached <see cref="ContentHashFileInfo"/> associated with a specific hash-algorithm.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="cancellation">Token of cancellation of the operation.</param>
        /// <returns><code>Task<<see cref="ContentHashFileInfo"/>></code> to temporize the acquisition of the cached file info;
        /// may be <code>null</code> if the file is not cached or if the cache context does not match the current context.</returns>
        Task<ContentHashFileInfo> GetContentHashFileInfoAsync(FilePath filePath, CancellationToken cancellation);

        /// <summary>
        /// Updates the cached-file-info associated with the specified <see cref="FilePath"/>
        /// for the <see cref="MaxCachedFileInfo"/> with the specified data.
        /// </summary>
        /// <param name="filePath">The <see cref="FilePath"/> of the file to update.</param>
        /// <param name="identity">The identity corresponding to the file (version of the file).</param>
        /// <param name="maxVersion">The 3ds-Max version used for caching file-info.</param>
        /// <param name="renderer">The 3ds-Max renderer associated with the <code>maxVersion</code>.</param>
        /// <returns>Returns <code>Task</code> to temporize the updating.</returns>
        Task UpdateMaxFileInfoAsync(FilePath filePath, FileIdentity identity, string maxVersion, string renderer);

        /// <summary>
        /// Updates the cached-file-info associated with the specified <see cref="FilePath"/>
        /// for the <see cref="C4dCachedFileInfo"/> with the specified data.
        /// </summary>
        /// <param name="filePath">The <see cref="FilePath"/> of the file to update.</param>
        /// <param name="identity">The identity corresponding to the file (version of the file).</param>
        /// <param name="initials">The Cinema 4D initials (first ID characters) of the license used to parse the file during caching.</param>
        /// <returns>Returns <code>Task</code> to temporize the updating.</returns>
        Task UpdateC4dFileInfoAsync(FilePath filePath, FileIdentity identity, string initials);

        /// <summary>
        /// Updates the cached-file-info associated with the specified <see cref="FilePath"/>
        /// for the <see cref="ContentHashFileInfo"/> with the specified data.
        /// </summary>
        /// <param name="filePath">The <see cref="FilePath"/> of the file to update.</param>
        /// <param name="identity">The identity corresponding to the file (version of the file).</param>
        /// <param name="hash">The hash of the file.</param>
        /// <returns>Returns <code>Task</code> to temporize the updating.</returns>
        Task UpdateContentHashFileInfoAsync(FilePath filePath, FileIdentity identity, SHA256Hash hash);

        /// <summary>
        /// Updates the <see cref="ICacheItem.FullPathEnc"/> of the <see cref="ICacheItem"/> associated for the
        /// file with the specified <see cref="FilePath"/> with the new <see cref="FilePath"/>.
        /// If the cache-item does not exists, nothing is done.
        /// </summary>
        /// <param name="filePath">The old <see cref="FilePath"/> of the file.</param>
        /// <param name="newItemPath">The new <see cref="FilePath"/> of the file.</param>
        /// <returns>Returns <code>Task</code> to temporize the updating.</returns>
        Task UpdateCacheItemFullPathAsync(FilePath filePath, FilePath newItemPath);

        /// <summary>
        /// For all <see cref="ICacheItem"/> having a <see cref="FilePath"/> under the specified directory,
        /// updates the current <see cref="DirectoryPath"/> to a new directory <see cref="DirectoryPath"/>.
        /// </summary>
        /// <param name="directoryPath">The <see cref="DirectoryPath"/> to update.</param>
        /// <param name="newDirectoryPath">The new <see cref="DirectoryPath"/> of the specified items.</param>
        /// <returns>Returns <code>Task</code> to temporize the updating.</returns>
        Task UpdateCacheItemsDirectoryAsync(DirectoryPath directoryPath, DirectoryPath newDirectoryPath);
    }
}
