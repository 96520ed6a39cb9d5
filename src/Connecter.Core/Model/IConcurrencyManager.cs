using System;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    /// <summary>
    /// Per-object async locks; dispose the returned token to release the lock.
    /// </summary>
    public interface IConcurrencyManager
    {
        /// <summary>
        /// Acquires lock on an item.
        /// Throws OperationCanceledException if the asynchronous operation got cancelled.
        /// </summary>
        /// <param name="item">The item for which to acquire lock.</param>
        /// <returns>The lock token.</returns>
        Task<IDisposable> AcquireLockForItemAsync(IBaseItem item);
        /// <summary>
        /// The cancellation overloads throw OperationCanceledException when cancelled.
        /// </summary>
        Task<IDisposable> AcquireLockForItemAsync(IBaseItem item, CancellationToken cancellation);
        Task<IDisposable> AcquireLockForTagAsync(ITag tag);
        Task<IDisposable> AcquireLockForTagAsync(ITag tag, CancellationToken cancellation);
        /// <summary>
        /// With includeSubRepositories the lock also covers nested folders.
        /// </summary>
        Task<IDisposable> AcquireLockForRepositoryAsync(IRepository repository, bool includeSubRepositories);
    }
}
