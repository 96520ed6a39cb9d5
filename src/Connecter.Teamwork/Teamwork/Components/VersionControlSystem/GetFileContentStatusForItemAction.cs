/*
 * Works out how an item's file on disk relates to its stored versions: missing, not versioned,
 * modified, identical to the newest version, or identical to an older one. ExecuteAsync checks
 * that the file exists, GetStatusForContentAsync hashes it with SHA-256 only when versions exist,
 * and GetStatus matches that hash against the version hashes. Options chooses between reusing a
 * cached hash, checked against the file identity, and rehashing then refreshing the cache. The
 * item, options and cancellation token all come from the params object given to the constructor.
 */
using Connecter.Cryptography;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class GetFileContentStatusForItemAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly ICachedFileInfoDataProvider mCachedFileInfoDataProvider;
        private readonly GetFileContentStatusForItemActionParams mParams;

        private IBaseItem Item => mParams.Item;

        private CancellationToken Cancellation => mParams.Cancellation;

        public GetFileContentStatusOptions Options => mParams.Options;

        public GetFileContentStatusForItemAction(IFileSystem fileSystem, ICachedFileInfoDataProvider cachedFileInfoDataProvider, GetFileContentStatusForItemActionParams prms)
        {
            mFileSystem = fileSystem;
            mCachedFileInfoDataProvider = cachedFileInfoDataProvider;
            mParams = prms;
        }

        public async Task<FileContentStatusResult> ExecuteAsync()
        {
            FileContentStatusResult result = null;

            try
            {
                // A missing file short-circuits to MissingContent without looking at versions.
                bool fileExists = await mFileSystem.FileExistsAsync(Item.FilePath).ConfigureAwait(false);

                if (fileExists)
                {
                    result = await GetStatusForContentAsync().ConfigureAwait(false);
                }
                else
                {
                    result = FileContentStatusResult.MissingContent;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown without logging, so only other failures reach the error
                // log.
                throw;
            }
            catch (Exception ex)
            {
                // Logging runs on a separate task and the original exception is rethrown
                // unchanged.
                Task.Run(() => Log.Error(ex, "Error while checking file content status"));
                throw;
            }

            return result;
        }

        private async Task<FileContentStatusResult> GetStatusForContentAsync()
        {
            FileContentStatusResult result;
            var versions = Item.GetVersions();
            // Items with no versions report NotVersioned without the file ever being hashed.
            if (versions.Any())
            {
                // Cancellation is checked before and after hashing, the slow step, because the
                // file hashing calls are not passed the token.
                Cancellation.ThrowIfCancellationRequested();
                
                var currentContentHash = await GenerateFileHashAsync().ConfigureAwait(false);

                Cancellation.ThrowIfCancellationRequested();
                
                result = GetStatus(versions, currentContentHash);
            }
            else
            {
                result = FileContentStatusResult.NotVersioned;
            }

            return result;
        }

        private async Task<SHA256Hash> GenerateFileHashAsync()
        {
            // None consults the cache first. ForceRefresh always hashes the file and then refreshes
            // the cache. Any other value throws.
            switch (Options)
            {
                case GetFileContentStatusOptions.None:
                    return await GetFileContentWithCachingAsync().ConfigureAwait(false);
                case GetFileContentStatusOptions.ForceRefresh:
                    return await GetFileContentWithoutCachingAsync().ConfigureAwait(false);
                default:
                    throw new NotSupportedException("GetFileContentStatusOptions not supported");
            }
        }

        private async Task<SHA256Hash> GetFileContentWithCachingAsync()
        {
            // The current identity is read before the cache lookup so that a cache entry with a
            // different identity is rejected below and the file is rehashed.
            var fileIdentity = mFileSystem.GetFileIdentity(Item.FilePath);
            var fileInfo = await mCachedFileInfoDataProvider.GetContentHashFileInfoAsync(Item.FilePath, Cancellation).ConfigureAwait(false);
            SHA256Hash hash;

            if (fileInfo.IsValidCacheObject && fileInfo.FileIdentity == fileIdentity)
            {
                hash = fileInfo.Hash;
            }
            else
            {
                hash = HashGenerators.SHA256.GenerateFileHash(mFileSystem, Item.FilePath);
                mCachedFileInfoDataProvider.UpdateContentHashFileInfoAsync(Item.FilePath, fileIdentity, hash);
            }
            return hash;
        }

        private async Task<SHA256Hash> GetFileContentWithoutCachingAsync()
        {
            var hash = await HashGenerators.SHA256.GenerateFileHashAsync(mFileSystem, Item.FilePath).ConfigureAwait(false);

            // UpdateCachedHash is async void, so the hash is returned without waiting for the
            // cache write, and a failed write does not fail this call.
            UpdateCachedHash(hash);

            return hash;
        }

        private async void UpdateCachedHash(SHA256Hash hash)
        {
            try
            {
                var fileIdentity = await Task.Run(() => mFileSystem.GetFileIdentity(Item.FilePath)).ConfigureAwait(false);
                mCachedFileInfoDataProvider.UpdateContentHashFileInfoAsync(Item.FilePath, fileIdentity, hash);
            }
            catch (Exception)
            {
                // Ignore update error - it's not important if it fails
            }
        }

        private FileContentStatusResult GetStatus(IEnumerable<IVersionDetails> versions, SHA256Hash currentContentHash)
        {
            // Takes the last version in sequence order whose hash matches. For example, with
            // versions listed 1, 2, 3 and hashes A, B, A, a current hash A gives version 3, which
            // equals the maximum, so the result is LatestVersion. Hash B gives version 2 and
            // OlderVersion. Any other hash gives ContentModified.
            var currentFileVersion = versions.Reverse().FirstOrDefault(r => r.Hash == currentContentHash);

            return currentFileVersion == null ? FileContentStatusResult.ContentModified :
                currentFileVersion.VersionNumber == versions.Max(r => r.VersionNumber) ? FileContentStatusResult.LatestVersion(currentFileVersion) :
                FileContentStatusResult.OlderVersion(currentFileVersion);
        }
    }
}
