/*
 * Sends a message asking the application to browse to the folder that holds the selected action's
 * file. The command is enabled only when exactly one action is selected.
 */
using System.Linq;
using Connecter.Messaging;

namespace Connecter.ViewModels.VersionControl
{
    internal class LocateAssetCommand : ViewModelCommand
    {
        private readonly VersionControlSyncQueueViewModel mParent;


        private Messaging.IMessageMediator MessageMediator => mParent.MessageMediator;


        public LocateAssetCommand(VersionControlSyncQueueViewModel parent) : base("LOCATE")
        {
            mParent = parent;

            mTooltip = "Browse the asset in its folder in Connecter";
            mIconConfiguration = new IconConfiguration("FolderIconGeometry");
        }


        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();

            IsEnabled = mParent.SelectedActionsInternal.Count == 1;
        }


        protected override void Execute()
        {
            // The selection is checked again here instead of relying on IsEnabled, so a call with
            // nothing selected does nothing.
            var action = mParent.SelectedActionsInternal.FirstOrDefault();
            if (action != null)
                MessageMediator.SendMessageAsync(new UI.LocateItemMessage(action.Action.Item.FilePath));
        }
    }
}
