/*
 * Contract for reading, setting and clearing the stored DedicatedSyncerInfo; only the read call
 * accepts a cancellation token.
 */
using Connecter.Components.WebCatalogsEventsDispatcher;

using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    interface IDedicatedSyncerStorage
    {
        Task<DedicatedSyncerInfo> GetDedicatedSyncerAsync(CancellationToken cancellation);

        Task SetDedicatedSyncerAsync(DedicatedSyncerInfo dedicatedSyncer);

        Task ClearSyncerAsync();
    }
}
