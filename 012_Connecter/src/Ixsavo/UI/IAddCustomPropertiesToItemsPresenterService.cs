using System.Collections.Generic;
using System.Threading.Tasks;

using Ixsavo.Model.BusinessObjects;

namespace Ixsavo.UI
{
    /// <summary>
    /// Shows the dialog for adding custom properties to the given items.
    /// </summary>
    public interface IAddCustomPropertiesToItemsPresenterService : IDispatcherObject
    {
        Task ShowAsync(IEnumerable<IBaseItem> items);
    }
}
