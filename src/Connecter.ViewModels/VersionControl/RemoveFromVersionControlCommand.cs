/*
 * Removes the parent view's item from version control once the user confirms a warning dialog,
 * then closes the version history window. Visibility is fixed at construction from the remove
 * permission. The enabled state is recomputed on each refresh from the parent's loading flag and
 * the same permission. Errors from the dialog or the removal are caught and logged rather than
 * rethrown.
 */
using Connecter.Model.Items;
using Connecter.Services;
using System;
using System.Threading.Tasks;

namespace Connecter.ViewModels.VersionControl
{
    class RemoveFromVersionControlCommand : ViewModelCommand
    {
        readonly VersionControlVersionHistoryViewModel mParent;
        private IVersionControlSystem VersionControlSystem => mParent.VersionControlSystem;

        public RemoveFromVersionControlCommand(VersionControlVersionHistoryViewModel parent)
          : base("Remove".ToUpper(), true)
        {
            this.mParent = parent;
            mTooltip = "Remove the asset’s versioned content and metadata from the Version Control";
            mIconConfiguration = new IconConfiguration("CloseIconBigGeometry", double.NaN, double.NaN, 0.0f, 0.0f);
            // Evaluated only once, so a later change in permission affects IsEnabled through
            // OnRefreshProperties but never hides or shows the command.
            mIsVisible = VersionControlSystem.HasPermissionsToRemoveFromVersionControl();
        }

        /// <summary>
        /// As an async void override, an exception escaping here could not be observed by a caller,
        /// so the whole dialog-and-remove sequence sits inside the try.
        /// </summary>
        protected override async void Execute()
        {
            try
            {
                var messageResult = await mParent.MessageDialog.ShowQuestionWithWarningAsync("This will permanently remove all versioned content and its metadata.\nThere’s no undo!", "Remove", "Cancel");

                // Any choice other than the Remove (Yes) button, including dismissing the dialog, leaves the
                // item untouched.
                if (messageResult.UserChoice == MessageDialogUserChoice.Yes)
                {
                    await mParent.VersionControlSystem.RemoveFromVersionControlAsync(mParent.Item);

                    // The window closes only after the removal has completed; if the removal
                    // throws, control jumps to the catch and the window stays open.
                    mParent.CloseWindow();
                }
            }
            catch (Exception ex)
            {
                Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error while removing from version control"));
            }
        }

        protected override void OnRefreshProperties()
        {
            IsEnabled = !mParent.IsLoading && mParent.VersionControlSystem.HasPermissionsToRemoveFromVersionControl();
        }
    }
}
