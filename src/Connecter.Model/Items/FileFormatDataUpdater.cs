/*
 * Fills in format-specific metadata (renderer, Max version, Revit version) on an item's
 * FileFormatData. It first applies values cached for the file path, then re-reads the file itself
 * unless the cache entry's file identity matches the file's current identity, and stores what it
 * read back in the cache. The public entry point filters items, limits concurrent work through a
 * semaphore shared by the instance, and dispatches to one of three private updaters by file type.
 * Each updater follows the same order: apply cached values, get the file identity, stop if the
 * cache is current, otherwise read the file and update the cache.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.IO;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.Items {

    internal class FileFormatDataUpdater {

        /// <summary>
        /// Caps concurrent updates; with 2, a third simultaneous call waits in WaitAsync until one
        /// of the first two releases its slot.
        /// </summary>
        private const int MaxUpdateFileDescriptionActionsCount = 2;

        private readonly IFileSystem mFileSystem;
        private readonly IMaxFilesManager mMaxFilesManager;
        private readonly IC4dFilesManager mC4dFilesManager;
        private readonly IRevitFilesReader mRevitFilesReader;
        private readonly ICachedFileInfoDataProvider mCachedFileInfoProvider;
        private readonly ICachedRevitFileInfoDataProvider mCachedRevitFileInfoDataProvider;

        /// <summary>
        /// One semaphore per updater instance, so the limit covers all items processed through the
        /// same instance.
        /// </summary>
        private readonly SemaphoreSlim mUpdateFileFormatDataSemaphore = new SemaphoreSlim(MaxUpdateFileDescriptionActionsCount);

        public FileFormatDataUpdater(
            IFileSystem fileSystem,
            IMaxFilesManager maxFilesManager,
            IC4dFilesManager c4DFilesManager,
            IRevitFilesReader revitFilesReader,
            ICachedFileInfoDataProvider cachedFileInfoDataProvider,
            ICachedRevitFileInfoDataProvider cachedRevitFileInfoDataProvider) {

            mFileSystem = fileSystem;
            mMaxFilesManager = maxFilesManager;
            mC4dFilesManager = c4DFilesManager;
            mRevitFilesReader = revitFilesReader;
            mCachedFileInfoProvider = cachedFileInfoDataProvider;
            mCachedRevitFileInfoDataProvider = cachedRevitFileInfoDataProvider;
        }

        public async Task UpdateFileFormatDataAsync (
            IBaseItem item,
            CancellationToken cancellation) {

            // Missing files and unhandled formats return before taking a semaphore slot, so they
            // never wait behind other items.
            if (item.IsFileMissingInFS) return;

            if (!(item.IsMaxFile() || item.IsC4DFile() || item.IsRFAFile() || item.IsRVTFile())) return;

            // If the token is cancelled while waiting, WaitAsync throws before the try block is
            // entered, so no Release runs for a slot that was never taken.
            await mUpdateFileFormatDataSemaphore.WaitAsync(cancellation).ConfigureAwait(false);
            try {

                // Max is tested first, then C4D, then RFA or RVT; the format check above
                // guarantees that exactly one of these branches runs.
                if (item.IsMaxFile()) await UpdateMaxFileFormatDataAsync(item, cancellation).ConfigureAwait(false);
                else if (item.IsC4DFile()) await UpdateC4dFileFormatDataAsync(item, cancellation).ConfigureAwait(false);
                else if (item.IsRFAFile() || item.IsRVTFile()) await UpdateRevitFileFormatDataAsync(item, cancellation).ConfigureAwait(false);

                // Surfaces a cancellation even when an updater returned early without checking the
                // token itself.
                cancellation.ThrowIfCancellationRequested();
            }
            finally {
                // Frees the slot whether the updater completes, returns early or throws.
                mUpdateFileFormatDataSemaphore.Release();
            }
        }

        private async Task UpdateC4dFileFormatDataAsync(
            IBaseItem item,
            CancellationToken cancellation) {

            // The cast assumes a C4D item carries C4dFileFormatData; any other type throws
            // InvalidCastException.
            var fileFormatData = (C4dFileFormatData)item.FileFormatData;

            var cachedFileInfo = await mCachedFileInfoProvider.GetC4dFileInfoAsync(item.FilePath, cancellation).ConfigureAwait(false);
            C4dCachedFileInfo c4dCachedFileInfo = cachedFileInfo;
            var cachedFileDataAvailable = false;

            // A cached renderer only counts when its initials resolve to a known RendererInfo;
            // unknown initials leave cachedFileDataAvailable false and force a read from the file.
            if (c4dCachedFileInfo.IsValidCacheObject && !c4dCachedFileInfo.Renderer.IsNullOrEmpty()) {
                RendererInfo renderer = null;
                if (Model.Renderers.TryGetRendererInfoForInitials(c4dCachedFileInfo.Renderer, out renderer)) {
                    fileFormatData.Renderer = renderer;
                    cachedFileDataAvailable = true;
                }
            }

            cancellation.ThrowIfCancellationRequested();

            var fileIdentity = mFileSystem.GetFileIdentity(item.FilePath.FullPath);
            // Without an identity the cache can be neither validated nor updated, so the method
            // stops and keeps any cached renderer already applied.
            if (fileIdentity == null) return;

            cancellation.ThrowIfCancellationRequested();

            // The cache is trusted only when its stored identity equals the current one; a changed
            // file gives a different identity and falls through to re-reading.
            if (cachedFileDataAvailable && c4dCachedFileInfo.IsValidCacheObject && c4dCachedFileInfo.HasCachedRenderer && c4dCachedFileInfo.FileIdentity.Equals(fileIdentity)) {
                return;
            }

            var readMetadataFromFileResult = await mC4dFilesManager.GetActiveRendererAsync(item.FilePath, cancellation).ConfigureAwait(false);
            if (readMetadataFromFileResult.IsSuccessful) {
                fileFormatData.Renderer = readMetadataFromFileResult.Value;
                // Stores the renderer's initials under the current identity so a later call for an
                // unchanged file can skip the read.
                mCachedFileInfoProvider.UpdateC4dFileInfoAsync(item.FilePath, fileIdentity, readMetadataFromFileResult.Value.Initials);
            }
        }

        private async Task UpdateMaxFileFormatDataAsync(
            IBaseItem item,
            CancellationToken cancellation) {

            var cachedFileInfo = await mCachedFileInfoProvider.GetMaxFileInfoAsync(item.FilePath, cancellation).ConfigureAwait(false);
            MaxCachedFileInfo maxCachedFileInfo = cachedFileInfo;

            var fileFormatData = (MaxFileFormatData)item.FileFormatData;
            var cachedFileDataAvailable = false;

            if (maxCachedFileInfo.IsValidCacheObject) {
                // The cached version is applied from any valid entry, even when the cached
                // renderer cannot be resolved.
                fileFormatData.MaxVersion = maxCachedFileInfo.MaxVersion;

                if (!maxCachedFileInfo.Renderer.IsNullOrEmpty()) {
                    RendererInfo cachedRenderer = null;
                    if (Model.Renderers.TryGetRendererInfoForInitials(maxCachedFileInfo.Renderer, out cachedRenderer)) {
                        fileFormatData.Renderer = cachedRenderer;
                        cachedFileDataAvailable = true;
                    }
                }
            }

            cancellation.ThrowIfCancellationRequested();

            var fileIdentity = mFileSystem.GetFileIdentity(item.FilePath.FullPath);
            if (fileIdentity == null) return;

            // Needs both renderer and version cached; for example, a valid entry with a matching
            // identity but no cached version still re-reads the file.
            if (cachedFileDataAvailable && maxCachedFileInfo.IsValidCacheObject && maxCachedFileInfo.HasCachedRenderer && maxCachedFileInfo.HasCachedMaxVersion && maxCachedFileInfo.FileIdentity.Equals(fileIdentity)) {
                return;
            }

            cancellation.ThrowIfCancellationRequested();

            var readMaxFileVersionResult = await mMaxFilesManager.GetMaxFileVersionAsync(item.FilePath, cancellation).ConfigureAwait(false);
            // Version and renderer are read separately; if either read fails, neither the item nor
            // the cache is changed, and the cached values applied above remain.
            if (!readMaxFileVersionResult.IsSuccessful) return;

            var readMaxRendererResult = await mMaxFilesManager.GetMaxFileRendererAsync(item.FilePath, cancellation).ConfigureAwait(false);
            if (!readMaxRendererResult.IsSuccessful) return;

            var maxVersion = readMaxFileVersionResult.Value;
            var renderer = readMaxRendererResult.Value;

            fileFormatData.MaxVersion = maxVersion;
            fileFormatData.Renderer = renderer;

            mCachedFileInfoProvider.UpdateMaxFileInfoAsync(item.FilePath, fileIdentity, maxVersion, renderer.Initials);
        }

        private async Task UpdateRevitFileFormatDataAsync (
            IBaseItem item,
            CancellationToken cancellation) {

            var fileFormatData = (RevitFileFormatData)item.FileFormatData;
            var revitCachedFileInfo = await mCachedRevitFileInfoDataProvider.GetCachedFileFormatDataAsync(item.FilePath, cancellation).ConfigureAwait(false);

            // Only a non-empty cached version is applied; otherwise RevitVersion keeps its current
            // value until the file is read.
            if (revitCachedFileInfo.IsValidCacheObject && revitCachedFileInfo.Data.Version.IsNotNullOrEmpty()) {
                fileFormatData.RevitVersion = revitCachedFileInfo.Data.Version;
            }

            cancellation.ThrowIfCancellationRequested();

            var fileIdentity = mFileSystem.GetFileIdentity(item.FilePath.FullPath);
            if (fileIdentity == null) return;

            cancellation.ThrowIfCancellationRequested();

            if (revitCachedFileInfo.IsValidCacheObject && revitCachedFileInfo.Data.HasCachedVersion && revitCachedFileInfo.Data.FileIdentity.Equals(fileIdentity)) {
                return;
            }

            var result = await mRevitFilesReader.GetRevitVersionAsync(item.FilePath, cancellation).ConfigureAwait(false);

            // Unlike the other updaters, a read without a version sets RevitVersion to null,
            // replacing any cached version applied above.
            if (result.HasVersion) {
                fileFormatData.RevitVersion = result.Version;
            }
            else {
                fileFormatData.RevitVersion = null;
            }

            // Whatever the read produced, including a null version, is cached together with the
            // current identity.
            var cachedFileFormatData = CachedFileFormatData.WithVersion(fileFormatData.RevitVersion, fileIdentity);

            mCachedRevitFileInfoDataProvider.UpdateCachedFileFormatDataAsync(item.FilePath, cachedFileFormatData);
        }
    }

}
