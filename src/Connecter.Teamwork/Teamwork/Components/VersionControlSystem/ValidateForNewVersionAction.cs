/*
 * Decides whether an item may receive a new version from a chosen content source, and returns a
 * result code for expected failures rather than throwing. ExecuteAsync picks a check by source
 * type. File and Item sources are checked on the file system: first that the file exists, then its
 * SHA-256 hash against the item's last version. A Variant source has its stored hash compared to
 * the last version, then is looked up in storage. The item, source and cancellation token arrive
 * through ValidateForNewVersionActionParams.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    using Connecter.IO;
    using Connecter.Model.Items;
    using sybelio;
    using sybelio.Diagnostics;
    using sybelio.IO;
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Connecter.Cryptography;
    using Connecter.Model.BusinessObjects;

    internal class ValidateForNewVersionAction
    {
        private readonly IFileSystem mFileSystem;

        private readonly IStorageProvider mStorageProvider;

        private readonly ValidateForNewVersionActionParams mParams;

        public ValidateForNewVersionAction(
            IFileSystem fileSystem,
            IStorageProvider storageProvider,
            ValidateForNewVersionActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mStorageProvider = storageProvider;
            this.mParams = prms;
        }

        public async Task<ValidateForNewVersionResult> ExecuteAsync()
        {
            ValidateForNewVersionResult result;
            try
            {
                // File and Item share one check because both point to a file on disk and differ
                // only in which path is read. Any other type throws NotSupportedException, which
                // the catch below logs and rethrows like any other failure.
                switch (this.mParams.ContentSource.Type)
                {
                    case AddNewVersionContentSourceType.File:
                    case AddNewVersionContentSourceType.Item:
                        result = await this.ValidateItemOrFileAsync().ConfigureAwait(false);
                        break;
                    case AddNewVersionContentSourceType.Variant:
                        result = await this.ValidateVariantAsync().ConfigureAwait(false);
                        break;
                    default:
                        throw new NotSupportedException("AddNewVersionContentSourceType not supported");
                }
            }
            catch (Exception ex)
            {
                // The log call is queued on the thread pool, so the rethrow is not held up by
                // logging, and throw; keeps the original stack trace for the caller.
                Task.Run(() => Log.Error(ex, "Error while validating new version"));
                throw;
            }

            return result;
        }

        private async Task<ValidateForNewVersionResult> ValidateItemOrFileAsync()
        {
            var contentSource = this.mParams.ContentSource;
            // Item (the working copy) validates the item's own file on disk, while File validates the path
            // chosen in the content source.
            var srcFilePath = contentSource.Type == AddNewVersionContentSourceType.Item ? this.mParams.Item.FilePath : contentSource.FilePath;
            // Existence is checked before hashing, so a missing file yields ItemIsMissingInFS
            // instead of an exception from reading it.
            var exists = await this.mFileSystem.FileExistsAsync(srcFilePath).ConfigureAwait(false);
            if (!exists)
            {
                return ValidateForNewVersionResult.ItemIsMissingInFS;
            }

            // The hash comes from the file's current bytes, read through the same file system. A
            // match means the content is unchanged, so a new version would add nothing.
            var hash = await SHA256HashGenerator.Instance.GenerateFileHashAsync(this.mFileSystem, srcFilePath).ConfigureAwait(false);
            if (hash == this.mParams.Item.GetLastVersion().Hash)
            {
                return ValidateForNewVersionResult.FileContentSameAsLastVersion;
            }

            return ValidateForNewVersionResult.Successful;
        }

        private async Task<ValidateForNewVersionResult> ValidateVariantAsync()
        {
            var variant = this.mParams.ContentSource.Variant;
            var hash = variant.Hash;
            // The hash comparison comes first, so content identical to the last version is
            // reported without a storage query.
            if (hash == this.mParams.Item.GetLastVersion().Hash)
            {
                return ValidateForNewVersionResult.VariantContentSameAsLastVersion;
            }
            // Storage is queried with the item's Guid together with the variant.
            var result = await this.mStorageProvider.IsContentAvailableAsync(this.mParams.Item.Guid, variant).ConfigureAwait(false);
            if (!result)
            {
                return ValidateForNewVersionResult.VariantContentIsMissingInStorage;
            }
            return ValidateForNewVersionResult.Successful;
        }
    }

    internal class ValidateForNewVersionActionParams
    {
        public IBaseItem Item { get; set; }

        public AddNewVersionContentSource ContentSource { get; set; }

        public CancellationToken Cancellation { get; private set; }

        public ValidateForNewVersionActionParams(
            IBaseItem item,
            AddNewVersionContentSource contentSource,
            CancellationToken cancellation)
        {
            this.Item = item;
            this.ContentSource = contentSource;
            this.Cancellation = cancellation;
        }

        /// <summary>
        /// Takes the item and content source from the pair, so callers that hold a pair need not
        /// split it.
        /// </summary>
        public ValidateForNewVersionActionParams(ItemNewVersionContentSourcePair item, CancellationToken cancellation)
        {
            this.Item = item.Item;
            this.ContentSource = item.ContentSource;
            this.Cancellation = cancellation;
        }
    }
}
