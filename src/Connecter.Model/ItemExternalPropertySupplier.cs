/*
 * Supplies a per-item property value computed by a delegate given by the caller, and caches it in
 * the item's ExternalProperties. The identity of the item's file is stored next to it, under the
 * property name plus "Timestamp". A cached value is reused while the file identity is unchanged
 * and recomputed otherwise. SupplyAsync builds an unstarted task for the lookup and hands it,
 * keyed by the item, to a QueuePerObjectTaskFactory that starts it; the caller awaits the returned
 * task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using sybelio.Diagnostics;
using sybelio.IO;

using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    /// <summary>
    /// The class constraint lets the code use null checks and the as operator on TPropertyValue.
    /// </summary>
    class ItemExternalPropertySupplier<TPropertyValue> where TPropertyValue : class
    {
        #region Fields

        readonly IFileSystem                                                        mFileSystem;
        readonly string                                                             mExternalPropertyName;
        readonly string                                                             mExternalPropertyTimestampName;
        readonly Func<IBaseItem, TPropertyValue>                                    mGetValue;
        QueuePerObjectTaskFactory<IBaseItem> mTaskFactory;
        #endregion Fields

        #region Constructor(s)

        public ItemExternalPropertySupplier(IFileSystem                   fileSystem,
                                            string                        externalPropertyName,
                                            Func<IBaseItem, TPropertyValue>    getValue)
        {
            mFileSystem                    = fileSystem;

            mGetValue                          = getValue;
            mExternalPropertyName              = externalPropertyName;
            // For a property named Thumbnail, the identity is stored as ThumbnailTimestamp.
            mExternalPropertyTimestampName     = $"{externalPropertyName}Timestamp";
            mTaskFactory                   = new QueuePerObjectTaskFactory<IBaseItem>(maxConcurrentTasks: 4);
        }
        #endregion Constructor(s)

        /**************************************************************************************************/

        #region Public methods

        public Task<TPropertyValue> SupplyAsync(IBaseItem item, CancellationToken cancellation)
        {
            var task = CreateTask(item, cancellation);

            // The task is created but not started, so the factory decides when it runs; the same
            // task object is returned for the caller to await.
            mTaskFactory.Start(item, task);

            return task;
        }

        #endregion Public methods

        /**************************************************************************************************/

        #region Utility methods

        Task<TPropertyValue> CreateTask(IBaseItem item, CancellationToken cancellation)
        {
            // The cast throws for any IBaseItem that is not a BaseItem; the concrete type is
            // needed for ExternalProperties and FilePath.
            var thisItem = (BaseItem)item;

            var task = new Task<TPropertyValue>(() =>
            {
                var res = GetPropertyValue(thisItem);

                // Cancellation is checked only after the value is computed, so a cancelled request
                // may still compute and cache a value before the task ends as cancelled. A token
                // that is cancelled before the task starts keeps the body from running at all.
                cancellation.ThrowIfCancellationRequested();

                return res;

            }, cancellation);

            return task;
        }

        TPropertyValue GetPropertyValue(BaseItem thisItem)
        {
            TPropertyValue propertyValue = default(TPropertyValue);

            // cached result not exists
            if (!thisItem.ExternalProperties.Contains(mExternalPropertyName))
            {
                // thus retrieve value and cache it
                propertyValue = mGetValue(thisItem);
                // Null results are not cached, so the next call runs the delegate again. If
                // reading the file identity fails, the value is still returned but nothing is
                // stored.
                if (propertyValue != null)
                {
                    try
                    {
                        var timestamp = mFileSystem.GetFileIdentity(thisItem.FilePath.FullPath);

                        thisItem.ExternalProperties.Add(mExternalPropertyTimestampName, timestamp, false);
                        thisItem.ExternalProperties.Add(mExternalPropertyName,          propertyValue);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while trying to cache external property {0} value for {1}", mExternalPropertyName, thisItem.FilePath);
                    }
                }
            }
            // cached result exists
            else
            {
                var externalProperty = thisItem.ExternalProperties.GetByName(mExternalPropertyName);
                
                FileIdentity currentTimestamp = null;
                try
                {
                    currentTimestamp = mFileSystem.GetFileIdentity(thisItem.FilePath.FullPath);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while trying to get current identity for {0}", thisItem.FilePath.FullPath);
                    // When the current identity cannot be read, the cached value is returned
                    // without being checked or refreshed.
                    return externalProperty.Value as TPropertyValue;
                }

                var cachedTimestamp = thisItem.ExternalProperties.GetByName(mExternalPropertyTimestampName);
                // The cache is used only if a timestamp entry exists and equals the file's current
                // identity; a missing timestamp entry forces recomputation.
                if (cachedTimestamp != null &&
                    ((FileIdentity)currentTimestamp).Equals((FileIdentity)cachedTimestamp.Value))
                {
                    propertyValue = externalProperty.Value as TPropertyValue;
                }
                else
                {
                    // thus retrieve new value and cache it
                    propertyValue = mGetValue(thisItem);

                    if (propertyValue != null)
                    {
                        // The existing value entry is updated in place and the timestamp is
                        // updated or added, so both entries match the current file.
                        externalProperty.Value = propertyValue;

                        if (cachedTimestamp != null)
                            cachedTimestamp.Value = currentTimestamp;
                        else
                            thisItem.ExternalProperties.Add(mExternalPropertyTimestampName, currentTimestamp, false);
                    }
                    else
                    {
                        // A null recomputation drops both entries, so the next call takes the
                        // uncached branch.
                        thisItem.ExternalProperties.Remove(mExternalPropertyName);
                        thisItem.ExternalProperties.Remove(mExternalPropertyTimestampName);
                    }
                }
            }

            return propertyValue;
        }

        #endregion Utility methods
    }
}
