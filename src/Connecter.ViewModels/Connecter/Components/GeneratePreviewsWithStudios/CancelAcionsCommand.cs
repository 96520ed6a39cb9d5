/*
 * Cancels each selected preview or studio generation action that reports it can be cancelled. The
 * command is enabled only while at least one such action is selected, and any failure is logged
 * rather than thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.ViewModels;
using sybelio.Diagnostics;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// This view model command handles cancel actions for Preview/Studio generation
    /// </summary>
    internal class CancelAcionsCommand : ViewModelCommand
    {
        private readonly PreviewWithStudioGenerationActionsQueueViewModel mParent;

        public CancelAcionsCommand(PreviewWithStudioGenerationActionsQueueViewModel parent)
            : base("CANCEL", false)
        {
            mParent = parent;
            IconConfiguration = new IconConfiguration("CloseIconBigGeometry");
        }

        protected override void OnRefreshProperties()
        {
            // Any returns false on an empty selection, so with nothing selected the command is
            // disabled.
            IsEnabled = mParent.SelectedActionsInternal.Any(a => a.CanCancelAction);
        }
        
        protected override void Execute()
        {
            try
            {
                foreach (var a in mParent.SelectedActionsInternal.Where(a => a.CanCancelAction))
                {
                    a.CancelActionASync();
                }
            }
            catch (Exception ex)
            {
                //log
                Task.Run(()=>{  
                    // The log write runs on a thread-pool task, so Execute returns without waiting
                    // for it.
                    Log.Error(ex, "Error canceling actions");
                });
            }
        }
    }
}
