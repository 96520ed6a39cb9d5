/*
 * Contract for fetching the current web catalog synchronisation progress asynchronously.
 */
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.Components.WebCatalogsEventsDispatcher
{
    public interface IWebCatalogsSyncProgressProvider
    {
        Task<GetWebCatalogSyncProgressResult> GetAsync();
    }
}
