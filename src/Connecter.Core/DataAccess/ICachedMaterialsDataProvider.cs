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
    public interface ICachedMaterialsDataProvider
    {
        /// <summary>
        /// Gets an existing cached <see cref="CachedMatFileInfo"/>.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="cancellation">Token of cancellation of the operation.</param>
        /// <returns><code>Task<<see cref="CachedMatFileInfo"/>></code> to temporize the acquisition of the cached file info;
        /// may be <code>null</code> if the file is not cached or if the cache context does not match the current context.</returns>
        Task<CachedMatFileInfo> GetMatFileInfoAsync(FilePath filePath, CancellationToken cancellation);

        /// <summary>
        /// Updates the cached-file-info associated with the material in <see cref="CachedMatFileInfo"/>.
        /// </summary>
        /// <param name="matFileInfo">An instance of the <see cref="CachedMatFileInfo"/> containing the data to update</param>
        /// <returns>Returns <code>Task</code> to temporize the updating.</returns>
        Task UpdateMatFileInfoAsync(CachedMatFileInfo matFileInfo);

        /// <summary>
        /// Deletes the cached-file-info associated with the material at the specified <see cref="FilePath"/>.
        /// </summary>
        /// <param name="filePath">The <see cref="FilePath"/> of the material for which MAT info cache will be removed.</param>
        /// <returns>Returns <code>Task</code> to temporize the deleting.</returns>
        Task DeleteMatFileInfoAsync(FilePath filePath);
    }
}
