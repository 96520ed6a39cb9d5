/*
 * Dispatcher-bound service that opens an activity history dialog for a named process and returns
 * the dialog for later refreshing or closing.
 */
using System.Collections.Generic;

using Connecter;

namespace Connecter.UI
{
    public interface IActivityHistoryPresenterService : IDispatcherObject<IActivityHistoryPresenterService>
    {
        IActivityHistoryDialog Show(IconID iconID, string processName, IEnumerable<ProcessActivity> activityHistory);
    }
}
