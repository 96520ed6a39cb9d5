/*
 * Asks the version control system to remove finished actions from the queue. The command is
 * enabled whenever the parent queue holds any action at all, whether finished or not.
 */
using System;
using System.Linq;

namespace Connecter.ViewModels.VersionControl
{
    internal class ClearQueueCommand : ViewModelCommand
    {
        private readonly VersionControlSyncQueueViewModel mParent;


        public ClearQueueCommand(VersionControlSyncQueueViewModel parent) : base("CLEAR QUEUE")
        {
            mParent = parent;

            mTooltip = "Remove all completed processes from the queue";

            mIconConfiguration = new IconConfiguration("ClearIconGeometry"); 
        }


        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();

            // This checks for any action, not only finished ones, so the command stays enabled
            // even when every queued action is still running.
            IsEnabled = mParent.ActionsInternal.Any();
        }
         

        protected async override void Execute()
        {
            try
            {
                // Execute is async void, so exceptions must be caught here or they reach the
                // dispatcher unhandled.
                await mParent.VersionControlSystem.RemoveFinishedActionsAsync()
                                                  .ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                // Because of ConfigureAwait(false) above, this handler may run off the UI thread
                // when the removal fails after its first await.
                sybelio.Diagnostics.Log.Error(ex, "Error while clearing queue");
            }
        }
    }
}
