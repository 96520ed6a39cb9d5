/*
 * A process manager that raises requests, each carrying a view model, to show process details,
 * errors and activity history. The errors and history views share one type, which refreshes from a
 * sequence of activities.
 */
using System.Collections.Generic;

namespace Connecter.ViewModels
{
    public interface IProcessActivityHistoryViewModel
    {
        void Refresh(IEnumerable<ProcessActivity> activityHistory);    
    }

    public interface IProcessManagerViewModel
    {
        IViewModelRequest<IProcessDetailsViewModel> ShowProcessDetailsRequest { get; }
        IViewModelRequest<IProcessActivityHistoryViewModel> ShowProcessErrorsRequest { get; }
        IViewModelRequest<IProcessActivityHistoryViewModel> ShowProcessActivityHistroryRequest { get; }

        void Dispose();
    }
}
