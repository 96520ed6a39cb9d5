/*
 * Opens the version history view for the item behind the single selected queue action. Its enabled
 * state combines the selection count with the presenter service's CanShowFor check. It subscribes
 * to the service's opened and closed events so that this state is recomputed whenever a history
 * view appears or goes away. Disposing removes both subscriptions; until then, the service keeps a
 * reference to this command through its handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.UI.Items;

namespace Connecter.ViewModels.VersionControl
{
    internal class OpenVersionControlDetailsCommand : ViewModelCommand
    {
        private readonly VersionControlSyncQueueViewModel mParent;


        internal IVersionHistoryPresenterService VersionHistoryPresenterService => mParent.VersionHistoryPresenterService;


        public OpenVersionControlDetailsCommand(VersionControlSyncQueueViewModel parent) : base("DETAILS")
        {
            mParent = parent;

            mTooltip = "Open the “Version Control Details” interface related to the selected process";
            mIconConfiguration = new IconConfiguration("VersionControlIconGeometry");

            VersionHistoryPresenterService.VersionHistoryOpened +=
                OnVersionHistoryOpenedClosedEventHandler;
            VersionHistoryPresenterService.VersionHistoryClosed +=
                OnVersionHistoryOpenedClosedEventHandler;

            // Runs once here so that IsEnabled reflects the current selection and service state
            // before any event fires.
            RefreshProperties();
        }


        protected override void Execute()
        {
            try
            {
                var action = mParent.SelectedActionsInternal.FirstOrDefault();

                if (action != null)
                    VersionHistoryPresenterService.Show(action.Action.Item);
            }
            catch(Exception ex)
            {
                Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error while canceling actions"));
            }
        }


        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();

            // The count check comes first, and && short-circuits, so First() is reached only when
            // exactly one action is selected and cannot throw on an empty selection.
            IsEnabled = mParent.SelectedActionsInternal.Count == 1 && VersionHistoryPresenterService.CanShowFor(mParent.SelectedActionsInternal.First().Action.Item);
        }


        private void OnVersionHistoryOpenedClosedEventHandler(object sender, EventArgs e) => RefreshProperties();


        protected override void OnDispose()
        {
            base.OnDispose();

            VersionHistoryPresenterService.VersionHistoryOpened -=
                OnVersionHistoryOpenedClosedEventHandler;
            VersionHistoryPresenterService.VersionHistoryClosed -=
                OnVersionHistoryOpenedClosedEventHandler;
        }
    }
}
