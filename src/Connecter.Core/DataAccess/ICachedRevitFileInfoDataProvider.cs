namespace Connecter.DataAccess
{
    using System.Threading;
    using System.Threading.Tasks;

    using sybelio.IO;

    using Connecter.IO;

    /// <summary>
    /// Data-provider for the <code>CachedFileInfo</code> used to store additional information about a
    /// file that can be computed once and cached for latter usage. This information is associated to a
    /// context to acknoewledge the possibilty of a change with the software or application used to compute it.
    /// </summary>
    public interface ICachedRevitFileInfoDataProvider
    {
        /// <summary>
        /// Gets an existing cached <see cref="RevitCachedFamilyDetails"/>.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="cancellation">Token of cancellation of the operation.</param>
        /// <returns><code>Task<<see cref="RevitCachedFamilyDetails"/>></code> to temporize the acquisition of the cached file info;
        /// may be <code>null</code> if the file is not cached or if the cache context does not match the current context.</returns>
        Task<RevitCachedFileInfo<RevitCachedFamilyDetails>> GetRevitCachedFamilyDetailsAsync(FilePath filePath, CancellationToken cancellation);

        /// <summary>
        /// Gets an existing cached <see cref="CachedFileFormatData"/>.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="cancellation">Token of cancellation of the operation.</param>
        /// <returns><code>Task<<see cref="CachedFileFormatData"/>></code> to temporize the acquisition of the cached file info;
        /// may be <code>null</code> if the file is not cached or if the cache context does not match the current context.</returns>
        Task<RevitCachedFileInfo<CachedFileFormatData>> GetCachedFileFormatDataAsync(FilePath filePath, CancellationToken cancellation);

        /// <summary>
        /// Gets an existing cached <see cref="RevitCachedFamilyTypesData"/>.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="cancellation">Token of cancellation of the operation.</param>
        /// <returns><code>Task<<see cref="RevitCachedFamilyTypesData"/>></code> to temporize the acquisition of the cached file info;
        /// may be <code>null</code> if the file is not cached or if the cache context does not match the current context.</returns>
        Task<RevitCachedFileInfo<RevitCachedFamilyTypesData>> GetRevitCachedFamilyTypesDataAsync(FilePath filePath, CancellationToken cancellation);

        /// <summary>
        /// Gets existing cached <see cref="RevitCachedFamilyTypesThumbnailsData"/>.
        /// </summary>
        /// <param name="filePath">Path of the file.</param>
        /// <param name="cancellation">Token of cancellation of the operation.</param>
        /// <returns><code>Task<<see cref="RevitCachedFamilyTypesThumbnailsData"/>></code> to temporize the acquisition of the cached file info;
        /// may be <code>null</code> if the file is not cached or if the cache context does not match the current context.</returns>
        Task<RevitCachedFileInfo<RevitCachedFamilyTypesThumbnailsData>> GetCachedFamilyTypesThumbnailsAsync(FilePath filePath,
            CancellationToken cancellation);

        /// <summary>
        /// Updates the cached-file-info associated with the specified <see cref="FilePath"/>
        /// for the <see cref="RevitCachedFamilyDetails"/> with the specified data.
        /// </summary>
        /// <param name="filePath">The <see cref="FilePath"/> of the file to update.</param>
        /// <param name="details">The <see cref="RevitCachedFamilyDetails"/> containing the data to update.</param>
        /// <returns>Returns <code>Task</code> to temporize the updating.</returns>
        Task UpdateRevitCachedFamilyDetailsAsync(FilePath filePath, RevitCachedFamilyDetails details);

        /// <summary>
        /// Updates the cached-file-info associated with the specified <see cref="FilePath"/>
        /// for the <see cref="CachedFileFormatData"/> with the specified data.
        /// </summary>
        /// <param name="filePath">The <see cref="FilePath"/> of the file to update.</param>
        /// <param name="data">The <see cref="CachedFileFormatData"/> containing the data to update.</param>
        /// <returns>Returns <code>Task</code> to temporize the updating.</returns>
        Task UpdateCachedFileFormatDataAsync(FilePath filePath, CachedFileFormatData data);

        /// <summary>
        /// Updates the cached-file-info associated with the specified <see cref="FilePath"/>
        /// for the <see cref="RevitCachedFamilyTypesData"/> with the specified data.
        /// </summary>
        /// <param name="filePath">The <see cref="FilePath"/> of the file to update.</param>
        /// <param name="data">The <see cref="RevitCachedFamilyTypesData"/> instance containing the data to update.</param>
        /// <returns>Returns <code>Task</code> to temporize the updating.</returns>
        Task UpdateRevitCachedFamilyTypesDataAsync(FilePath filePath, RevitCachedFamilyTypesData data);


        /// <summary>
        /// Updates the cached-file-info associated with the specified <see cref="FilePath"/>
        /// for the <see cref="RevitCachedFamilyTypesThumbnailsData"/> with the specified data.
        /// </summary>
        /// <param name="filePath">The <see cref="FilePath"/> of the file to update.</param>
        /// <param name="data">The <see cref="RevitCachedFamilyTypesThumbnailsData"/> instance to update.</param>
        /// <returns>Returns <code>Task</code> to temporize the updating.</returns>
        Task UpdateRevitFamilyTypesThumbnailsAsync(FilePath filePath,
            RevitCachedFamilyTypesThumbnailsData data);
    }
}
