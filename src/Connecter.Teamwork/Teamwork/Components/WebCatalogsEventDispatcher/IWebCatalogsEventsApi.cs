/*
 * Sends event objects asynchronously, either one at a time or as a read-only batch.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal interface IWebCatalogsEventsApi
    {
        Task SendEventAsync(object evnt);

        Task SendEventsAsync(IReadOnlyList<object> batch);
    }
}
