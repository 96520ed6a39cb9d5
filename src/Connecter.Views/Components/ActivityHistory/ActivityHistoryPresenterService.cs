/*
 * Opens a non-modal window that shows a process's activity history. It builds the window's view
 * model from the icon, the process name, the activity list and the injected message dialog. The
 * window is owned by the application's main window and is returned to the caller as the dialog
 * handle.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Connecter.Services;
using Connecter.UI;
using Connecter.ViewModels;

namespace Connecter.Components.ActivityHistory
{
    [Export(typeof(IActivityHistoryPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ActivityHistoryPresenterService : DispatcherObjectBase<IActivityHistoryPresenterService>, IActivityHistoryPresenterService
    {
        [ImportingConstructor]
        public ActivityHistoryPresenterService(IMessageDialog messageDialog, IDispatcherService dispatcherService)
            : base(dispatcherService)
        {
            mMessageDialog = messageDialog;
        }

        public IActivityHistoryDialog Show(IconID iconID, string processName, IEnumerable<ProcessActivity> activityHistory)
        {
            // The icon ID is converted to its string form with an explicit cast before it is
            // handed to the view model.
            var vm = new ProcessActivityHistoryViewModel(mMessageDialog, (string)iconID, processName, activityHistory);

            var dialog = new ProcessActivityHistoryWindow(vm);
            // An owned window stays above its owner and is minimized and closed together with it.
            dialog.Owner = EvleVolication.CurrentDCApp.MainWindow;
            // Show returns at once and does not wait for the window to close.
            dialog.Show();

            // The window itself is the returned handle, so the caller can act on the dialog while
            // it is open.
            return dialog;
        }

        private readonly IMessageDialog mMessageDialog;
    }
}
