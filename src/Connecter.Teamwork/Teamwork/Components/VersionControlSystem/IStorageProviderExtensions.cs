/*
 * Convenience overloads on IStorageProvider that gather loose arguments and forward them to the
 * provider's own methods.
 */
using Connecter;
using Connecter.Cryptography;
using Connecter.Model.Items;
using Connecter.Model.BusinessObjects;
using System;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal static class IStorageProviderExtensions
    {
        public static Task<DownloadFileContentResult> GetContentAsync(
            this IStorageProvider storageProvider,
            Guid itemGuid,
            SHA256Hash contentHash,
            ContentStorageOptions storageOptions,
            StorageLocation storageLocation)
        {
            // Packs the four values into one ItemContentData and delegates the lookup to the
            // provider.
            return storageProvider.GetContentAsync(new ItemContentData(itemGuid, contentHash, storageOptions, storageLocation));
        }

        public static Task<bool> IsContentAvailableAsync(this IStorageProvider storageProvider, Guid itemGuid, IVersionVariant variant)
        {
            // Takes the hash and storage location from the version variant, so callers need not
            // unpack it.
            return storageProvider.IsContentAvailableAsync(itemGuid, variant.Hash, variant.StorageLocation);
        }
    }
}
