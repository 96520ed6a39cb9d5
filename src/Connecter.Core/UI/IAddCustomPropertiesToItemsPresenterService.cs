/*
 * Dispatcher-bound service that asynchronously presents the adding of custom properties to a set
 * of items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Connecter.Model.BusinessObjects;

namespace Connecter.UI
{
    public interface IAddCustomPropertiesToItemsPresenterService : IDispatcherObject
    {
        Task ShowAsync(IEnumerable<IBaseItem> items);
    }
}
