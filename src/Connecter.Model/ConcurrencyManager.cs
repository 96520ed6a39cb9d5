/*
 * Hands out async locks that callers take before they work on items, tags or repositories. Each
 * kind of object has its own lock field, and each method only forwards to that field's
 * AcquireLockAsync and returns its IDisposable task. Callers such as UndoManager hold such a
 * result in a using block. Because the class is exported as Shared, every importer in the
 * container meets the same lock fields.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Threading;
using System.ComponentModel.Composition;

namespace Connecter.Model
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IConcurrencyManager))]
    internal class ConcurrencyManager : IConcurrencyManager
    {
        private readonly AsyncLock<ITag> mTagsLock = new AsyncLock<ITag>();
        private readonly AsyncLock<IBaseItem> mItemsLock = new AsyncLock<IBaseItem>();
        /// <summary>
        /// Repositories use a separate locker type whose call also takes includeSubRepositories,
        /// which is passed through unchanged.
        /// </summary>
        private readonly RepositoryLocker mRepositoriesLock = new RepositoryLocker();

        public Task<System.IDisposable> AcquireLockForItemAsync(IBaseItem item)
        {
            return mItemsLock.AcquireLockAsync(item);
        }

        public Task<System.IDisposable> AcquireLockForItemAsync(IBaseItem item, CancellationToken cancellation)
        {
            return mItemsLock.AcquireLockAsync(item, cancellation);
        }

        public Task<System.IDisposable> AcquireLockForTagAsync(ITag tag)
        {
            return mTagsLock.AcquireLockAsync(tag);
        }

        public Task<System.IDisposable> AcquireLockForTagAsync(ITag tag, CancellationToken cancellation)
        {
            return mTagsLock.AcquireLockAsync(tag, cancellation);
        }

        public Task<System.IDisposable> AcquireLockForRepositoryAsync(IRepository repository, bool includeSubRepositories)
        {
            return mRepositoriesLock.AcquireLockAsync(repository, includeSubRepositories);
        }
    }
}
