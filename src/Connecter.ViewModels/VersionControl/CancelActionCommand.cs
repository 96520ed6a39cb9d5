/*
 * Cancels each selected queue action that reports CanCancelAction, and is enabled only while at
 * least one such action is selected. It reads the selection from the parent queue view model it
 * was given at construction.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.ViewModels.VersionControl
{
    internal class CancelActionCommand : ViewModelCommand
    {
        private readonly VersionControlSyncQueueViewModel mParent;


        public CancelActionCommand(VersionControlSyncQueueViewModel parent) : base("CANCEL")
        {
            mParent = parent;

            mIconConfiguration = new IconConfiguration("CloseIconBigGeometry");
        }


        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();

            IsEnabled = mParent.SelectedActionsInternal.Any(a => a.CanCancelAction);
        }


        protected async override void Execute()
        {
            try
            {
                // The matching actions are copied to an array first, so the loop works on a fixed
                // snapshot while each cancellation is awaited in turn. If one cancellation throws,
                // the remaining actions are not cancelled and the error is logged instead.
                foreach (var action in mParent.SelectedActionsInternal.Where(a => a.CanCancelAction).ToArray())
                    await action.CancelActionASync();
            }
            catch (Exception ex)
            {
                Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error while canceling actions"));
            }
        }
    }
}
