/*
 * Sends a LocateItemMessage carrying the item path of the single selected preview generation
 * action, through the parent queue's message mediator. Errors are logged on a background task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Messaging;
using Connecter.UI;
using Connecter.ViewModels;
using sybelio.Diagnostics;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// This view model command handles asset location for generate preview action
    /// </summary>
    internal class LocalteAssetCommand : ViewModelCommand
    {
        private readonly PreviewWithStudioGenerationActionsQueueViewModel mParent;

        internal IMessageMediator MessageMediator
        {
            // The mediator is read through the parent on each access rather than stored, so it
            // always matches what the parent holds at that moment.
            get { return mParent.MessageMediator; }
        }

        public LocalteAssetCommand(PreviewWithStudioGenerationActionsQueueViewModel parent)
            : base("LOCATE", false)
        {
            mParent = parent;
            IconConfiguration = new IconConfiguration("FolderIconGeometry");
        }

        protected override void OnRefreshProperties()
        {
            // The command needs exactly one selected action: with zero or with two or more
            // selected it is disabled, because a message carries one path.
            IsEnabled = mParent.SelectedActionsInternal.Count == 1;
        }

        protected override void Execute()
        {
            try
            {
                // FirstOrDefault yields null on an empty selection, for example if the selection
                // changed after the last refresh. The check below then skips sending.
                var action = mParent.SelectedActionsInternal.FirstOrDefault();
                if (action != null)
                    MessageMediator.SendMessage(new LocateItemMessage(action.Action.ItemFilePath));
            }
            catch (Exception ex)
            {
                //log
                Task.Run(()=>{  
                    Log.Error(ex, "Error while locating asset");
                });
            }
        }
    }
}
