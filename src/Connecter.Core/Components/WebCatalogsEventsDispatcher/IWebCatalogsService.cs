/*
 * Contract for a web catalog's sync service. It exposes the service state, this instance's syncer
 * and the catalog details. It can asynchronously refresh the status, start syncing from this
 * instance, switch to this instance, or fetch progress.
 */
namespace Connecter.Components.WebCatalogsEventsDispatcher
{
    using System.Threading.Tasks;

    using Connecter.Teamwork;

    public interface IWebCatalogsService
    {
        ServiceState ServiceState { get; }

        SyncerInfo ThisInstanceSyncer { get; }

        bool IsStartingSyncFromThisInstnce { get; }

        bool IsSwitchingToThisInstance { get; }

        WebCatalogDetails WebCatalog { get; }

        Task RefreshStatusAsync();

        Task StartSyncingFromThisInstanceAsync();

        Task SwithToThisInstanceAsync();

        Task<GetWebCatalogSyncProgressResult> GetProgressAsync();
    }
}
