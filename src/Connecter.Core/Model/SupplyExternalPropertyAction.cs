/*
 * Supplies one external property value for an item and caches it in the item's external
 * properties, next to the file identity it was read from. When a cached value exists and the
 * file's current identity can be read, the cached value is returned if that identity equals the
 * stored one. Otherwise the value is recomputed and both entries are refreshed. If the identity
 * cannot be read, the cached value is returned unchecked. With no cached entry, the value is
 * computed only when the file content is on disk, then cached together with its identity.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model
{
    internal class SupplyExternalPropertyAction<TPropertyValue>
    {
        private readonly IFileSystem mFileSystem;
        private readonly IFileContentService mFileContentService;
        private readonly string mExternalPropertyName;
        private readonly string mFileIdentityPropertyName;
        private readonly Func<IBaseItem, CancellationToken, Task<TPropertyValue>> mGetValue;
        private readonly IBaseItem mItem;
        private readonly CancellationToken mCancellation;

        public SupplyExternalPropertyAction(IFileSystem fileSystem,
                                            IFileContentService fileContentService,
                                            string externalPropertyName,
                                            Func<IBaseItem, CancellationToken, Task<TPropertyValue>> getValue,
                                            IBaseItem item,
                                            CancellationToken cancellation)
        {
            mFileSystem = fileSystem;
            mFileContentService = fileContentService;
            mGetValue = getValue;
            mExternalPropertyName = externalPropertyName;
            // The identity entry is keyed by the property name plus "Timestamp"; for example,
            // "Preview" pairs with "PreviewTimestamp".
            mFileIdentityPropertyName = string.Format("{0}Timestamp", externalPropertyName);
            mItem = item;
            mCancellation = cancellation;
        }

        public async Task<ReadMetadataFromFileResult<TPropertyValue>> ExecuteAsync()
        {
            // Only the presence of the value entry selects the cached path. A missing identity
            // entry is handled later as stale.
            if (mItem.ExternalProperties.Contains(mExternalPropertyName))
            {
                var value = await GetCachedPropertyValueAsync().ConfigureAwait(false);

                return ReadMetadataFromFileResult.Successful(value);
            }
            else
            {
                return await GetNonCachedPropertyValueAsync().ConfigureAwait(false);
            }
        }

        private async Task<TPropertyValue> GetCachedPropertyValueAsync()
        {
            FileIdentity currentFileIdentity;
            // If the identity cannot be read, the stored value is returned as is rather than
            // recomputed.
            if (mFileSystem.TryGetFileIdentity(mItem.FilePath, out currentFileIdentity))
            {
                return await GetCachedPropertyValueAsync(currentFileIdentity).ConfigureAwait(false);
            }

            return mItem.ExternalProperties.GetValue<TPropertyValue>(mExternalPropertyName);
        }

        private async Task<TPropertyValue> GetCachedPropertyValueAsync(FileIdentity currentFileIdentity)
        {
            TPropertyValue cachedValue = default(TPropertyValue);

            var propertyTimestamp = mItem.ExternalProperties.GetByName(mFileIdentityPropertyName);

            if (CanReturnCachedValue(currentFileIdentity, propertyTimestamp))
            {
                cachedValue = mItem.ExternalProperties.GetValue<TPropertyValue>(mExternalPropertyName);
            }
            else
            {
                cachedValue = await GetValueAndUpdateCache(currentFileIdentity, propertyTimestamp)
                                  .ConfigureAwait(false);
            }

            return cachedValue;
        }

        private async Task<TPropertyValue> GetValueAndUpdateCache(FileIdentity currentFileIdentity,
                                                                  ExternalProperty fileIdentityProperty)
        {
            // Recomputing passes the action's cancellation token through to the value function.
            var cachedValue = await mGetValue(mItem, mCancellation)
                                  .ConfigureAwait(false);

            // For a non-nullable value type this test is always true. A null result removes both
            // entries, so the next call takes the non-cached path and checks the disk again.
            if (cachedValue != null)
            {
                mItem.ExternalProperties.UpdateValue(mExternalPropertyName, cachedValue);

                if (fileIdentityProperty != null)
                {
                    // An existing identity entry is updated in place instead of being added a
                    // second time.
                    fileIdentityProperty.Value = currentFileIdentity;
                }
                else
                {
                    mItem.ExternalProperties.Add(mFileIdentityPropertyName,
                                                 currentFileIdentity);
                }
            }
            else
            {
                mItem.ExternalProperties.Remove(mExternalPropertyName);
                mItem.ExternalProperties.Remove(mFileIdentityPropertyName);
            }

            return cachedValue;
        }

        private async Task<ReadMetadataFromFileResult<TPropertyValue>> GetNonCachedPropertyValueAsync()
        {
            var isContentAvailableOnDisk = await mFileContentService.IsContentAvailableOnDiskAsync(mItem.FilePath,
                                                                                                    mCancellation)
                                                                    .ConfigureAwait(false);

            // When the content is not on disk, nothing is computed or cached, and the result
            // carries the default value.
            if (!isContentAvailableOnDisk)
            {
                return ReadMetadataFromFileResult<TPropertyValue>
                    .FileContentNotAvailableOnDisk(default(TPropertyValue));
            }

            var value = await mGetValue(mItem, mCancellation)
                            .ConfigureAwait(false);

            if (value != null)
            {
                // Caching failures are logged and swallowed, and the computed value is still
                // reported as successful.
                try
                {
                    var fileIdentity = mFileSystem.GetFileIdentity(mItem.FilePath, false);

                    mItem.ExternalProperties.Add(mFileIdentityPropertyName, fileIdentity);
                    mItem.ExternalProperties.Add(mExternalPropertyName, value);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while trying to cache external property {0} value for {1}",
                              mExternalPropertyName,
                              mItem.FilePath);
                }
            }

            return ReadMetadataFromFileResult.Successful(value);
        }

        private bool CanReturnCachedValue(FileIdentity currentFileIdentity, ExternalProperty cachedFileIdentityProperty)
        {
            // A recompute is forced unless a stored identity exists, the current identity is
            // non-null and the two are equal. The cast throws if the stored Value is not a
            // FileIdentity.
            return cachedFileIdentityProperty != null &&
                   currentFileIdentity != null &&
                   currentFileIdentity.Equals((FileIdentity)cachedFileIdentityProperty.Value);
        }
    }
}
