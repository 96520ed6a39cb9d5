/*
 * Resolves the family types of a Revit file, either from a cache keyed by the file path or by
 * asking a Revit service. ExecuteAsync first checks that the file exists. GetFamilyTypesAsync then
 * reads the cache when the caching options allow it. It falls back to GetTypesFromRevit when the
 * cached entry is invalid or its file identity no longer matches, provided the content is on disk.
 * A successful Revit answer is written back to the cache in a background task unless caching is
 * switched off. All settings come from a GetRevitFamilyTypesActionParams object at construction,
 * so each instance works on one file with one set of options.
 */
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.Revit
{
    internal class GetRevitFamilyTypesAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IRevitMessageSender mRevitMessageSender;
        private readonly IFileContentService mFileContentService;
        private readonly ICachedRevitFileInfoDataProvider mCachedRevitFileInfoDataProvider;
        private readonly FilePath mFilePath;
        private readonly ServiceMode mServiceMode;
        private readonly ServiceCachingOptions mCachingOptions;
        /// <summary>
        /// Checked between steps and passed to the cache read, the disk check and the Revit call;
        /// the background cache write does not receive it.
        /// </summary>
        private readonly CancellationToken mCancellation;

        public GetRevitFamilyTypesAction(IFileSystem fileSystem, IRevitMessageSender revitMessageSender,
            IFileContentService fileContentService, ICachedRevitFileInfoDataProvider cachedRevitFileInfoDataProvider,
            GetRevitFamilyTypesActionParams prms)
        {
            mFileSystem = fileSystem;
            mRevitMessageSender = revitMessageSender;
            mFileContentService = fileContentService;
            mCachedRevitFileInfoDataProvider = cachedRevitFileInfoDataProvider;

            mFilePath = prms.FilePath;
            mServiceMode = prms.ServiceMode;
            mCancellation = prms.Cancellation;
            mCachingOptions = prms.CachingOptions;
        }

        /// <summary>
        /// Each branch assigns a result; a missing file yields Failed with only the file name, not
        /// the full path.
        /// </summary>
        public async Task<GetRevitFamilyTypesResult> ExecuteAsync()
        {
            GetRevitFamilyTypesResult result = null;

            var fileExists = await mFileSystem.FileExistsAsync(mFilePath).ConfigureAwait(false);
            if (fileExists)
            {
                result = await GetFamilyTypesAsync().ConfigureAwait(false);
            }
            else
            {
                result = GetRevitFamilyTypesResult.Failed(string.Format("{0} is missing", mFilePath.FileName));
            }

            return result;
        }

        private async Task<GetRevitFamilyTypesResult> GetFamilyTypesAsync()
        {
            GetRevitFamilyTypesResult result = null;

            //try get types from cache.
            var fromCacheSuccess = false;
            // Both IgnoreCache and DoNotCache skip the read, but only DoNotCache also skips the
            // later write. With IgnoreCache, a fresh Revit answer still replaces the cached entry.
            if (mCachingOptions != ServiceCachingOptions.IgnoreCache && mCachingOptions != ServiceCachingOptions.DoNotCache)
            {
                var cachedFileInfo = await mCachedRevitFileInfoDataProvider.GetRevitCachedFamilyTypesDataAsync(mFilePath, mCancellation).ConfigureAwait(false);
                if (cachedFileInfo.IsValidCacheObject)
                {
                    // The cached entry stores the identity the file had when it was written. A
                    // different identity now means the file changed, so the cached types are
                    // dropped and the code falls through to the lookup below.
                    var fileIdentity = mFileSystem.GetFileIdentity(mFilePath);
                    mCancellation.ThrowIfCancellationRequested();

                    //if the file hasn't changed, get the types from cache, otherwise get the types from the revit file.
                    if (fileIdentity == cachedFileInfo.Data.FileIdentity)
                    {
                        fromCacheSuccess = true;
                        result = GetRevitFamilyTypesResult.Successful(cachedFileInfo.Data.FamilyTypes);
                    }
                }
            }

            if (!fromCacheSuccess)
            {
                mCancellation.ThrowIfCancellationRequested();
                // Revit is only contacted when the content is on disk. Otherwise a distinct
                // FileContentNotAvailableOnDisk result is returned instead of Failed.
                var contentInRCS = await mFileContentService.IsContentAvailableOnDiskAsync(mFilePath, mCancellation).ConfigureAwait(false);

                if (contentInRCS)
                {
                    result = await GetTypesFromRevit().ConfigureAwait(false);
                }
                else
                {
                    result = GetRevitFamilyTypesResult.FileContentNotAvailableOnDisk;
                }
            }

            return result;
        }

        private async Task<GetRevitFamilyTypesResult> GetTypesFromRevit()
        {
            GetRevitFamilyTypesResult result = null;
            // Only NotAvailable short-circuits; any other sender status goes on to send the
            // request.
            if (mRevitMessageSender.Status == MessageSenderStatus.NotAvailable)
            {
                result = GetRevitFamilyTypesResult.ServiceNotAvailable;
            }
            else
            {
                var integrationMessage = IntegrationMessage.FromObject(new GetFamilyData(mFilePath.FullPath));

                var revitResult = await mRevitMessageSender.SendMessageAsync<GetFamilyDataResponse>(integrationMessage, mServiceMode, mCancellation).ConfigureAwait(false);

                if (revitResult.IsSuccessful)
                {
                    result = GetRevitFamilyTypesResult.Successful(revitResult.Response.FamilyTypes.ToFamilyData());
                    // The returned task is not awaited, so the caller gets its result without
                    // waiting for the cache write.
                    CacheFamiliesAsync(result.Families);
                }
                else
                {
                    // The caller sees the error message from Revit's error response as the failure
                    // text.
                    result = GetRevitFamilyTypesResult.Failed(revitResult.ErrorResponse.ErrorMessage);
                }
            }

            return result;
        }

        /// <summary>
        /// For DoNotCache this returns an already completed task. Otherwise the write runs on the
        /// thread pool and reads the file identity at write time, after Revit has answered.
        /// </summary>
        private Task CacheFamiliesAsync(IEnumerable<RevitFamilyData> families)
        {
            return mCachingOptions == ServiceCachingOptions.DoNotCache
                ? Task.FromResult(true)
                : Task.Run(async () =>
                {
                    try
                    {
                        var fileIdentity = mFileSystem.GetFileIdentity(mFilePath);
                        var data = RevitCachedFamilyTypesData.WithFamilyTypes(families, fileIdentity);
                        await mCachedRevitFileInfoDataProvider.UpdateRevitCachedFamilyTypesDataAsync(mFilePath, data).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        // A failure while storing is logged and swallowed inside the task, so it
                        // never reaches the caller that already has its result.
                        Log.Error(e, "Error while caching revit families");
                    }
                });
        }
    }

    /// <summary>
    /// Carries the per-request inputs; the private setters fix them once the constructor has run.
    /// </summary>
    internal class GetRevitFamilyTypesActionParams
    {
        public FilePath FilePath { get; private set; }
        public ServiceMode ServiceMode { get; private set; }
        public ServiceCachingOptions CachingOptions { get; private set; }
        public CancellationToken Cancellation { get; private set; }

        public GetRevitFamilyTypesActionParams(FilePath filePath, ServiceMode serviceMode, ServiceCachingOptions cachingOptions, CancellationToken cancellation)
        {
            FilePath = filePath;
            ServiceMode = serviceMode;
            CachingOptions = cachingOptions;
            Cancellation = cancellation;
        }
    }
}
