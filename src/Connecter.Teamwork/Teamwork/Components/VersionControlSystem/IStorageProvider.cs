/*
 * Contract for a version-control content store that addresses each piece of content by item GUID,
 * SHA-256 hash and StorageLocation, and can store, copy, fetch, size-check, share and delete it.
 */
using System.Threading.Tasks;
using Connecter.Cryptography;
using Connecter.Model.Items;
using System;
using System.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    interface IStorageProvider
    {
        /// <summary>
        /// Callers can check this flag before calling ShareContentAsync.
        /// </summary>
        bool SupportsSharingContent { get; }
        Task<string> ShareContentAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation);
        Task<GetContentSizeResult> GetContentSizeAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation);
        Task<bool> IsContentAvailableAsync(Guid itemGuid, SHA256Hash hash, StorageLocation storageLocation);
        Task StoreContentAsync(ItemContentData contentData, Stream contentStream, IProgress<StoreFileContentProgressData> progress);
        Task CopyContentAsync(Guid itemGuid, CopyContentSource sourceContentData, StorageLocation destinationLocation);
        Task<DownloadFileContentResult> GetContentAsync(ItemContentData contentData);
        Task DeleteAllStoredContentForItemAsync(Guid itemGuid);
        Task DeleteFolderAsync(Guid itemGuid, StorageLocation storageLocation);
    }
}
