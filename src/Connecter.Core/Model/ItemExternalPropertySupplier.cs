/*
 * Supplies a named external property value for an item by building a SupplyExternalPropertyAction
 * from the stored file system, content service, property name and value getter, then running it.
 * Each call first waits on mLock for the given item, then on a slot of mSephor. Both handles are
 * held until the action's task finishes and are disposed at the end of the using blocks.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Threading;
using sybelio.IO;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public class ItemExternalPropertySupplier<TPropertyValue> where TPropertyValue : class
    {
        /// <summary>
        /// Sizes mSephor, so at most four actions run at once across all items.
        /// </summary>
        private const int MaxConcurrentActionsCount = 4;
        private readonly IFileSystem mFileSystem;
        private readonly IFileContentService mFileContentService;
        private readonly string mExternalPropertyName;
        private readonly Func<IBaseItem, CancellationToken, Task<TPropertyValue>> mGetValue;
        private readonly SemaphoreSlim mSephor = new SemaphoreSlim(MaxConcurrentActionsCount);
        private readonly AsyncLock<IBaseItem> mLock = new AsyncLock<IBaseItem>();
        
        public ItemExternalPropertySupplier(IFileSystem fileSystem, IFileContentService fileContentService,
           string externalPropertyName, Func<IBaseItem, CancellationToken, Task<TPropertyValue>> getValue)
        {
            mFileSystem = fileSystem;
            mFileContentService = fileContentService;
            mGetValue = getValue;
            mExternalPropertyName = externalPropertyName;
        }

        public async Task<ReadMetadataFromFileResult<TPropertyValue>> SupplyAsync(IBaseItem item, CancellationToken cancellation)
        {
            // The item lock is taken before the semaphore slot, so a caller still waiting on the
            // same item does not hold one of the four slots while it waits.
            using (await mLock.AcquireLockAsync(item, cancellation).ConfigureAwait(false))
            using (await mSephor.AcquireSlotAsync(cancellation).ConfigureAwait(false))

            return await new SupplyExternalPropertyAction<TPropertyValue>(mFileSystem, mFileContentService, 
                mExternalPropertyName, mGetValue, item, cancellation).ExecuteAsync().ConfigureAwait(false);
        }
    }
}
