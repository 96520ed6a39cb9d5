/*
 * Adds a free-text comment to the one selected version of the parent's item. It asks for a single
 * line of text, and only a Yes answer with non-empty text reaches the version control system. On
 * each property refresh, the command is shown only when internal features are on in a debug build.
 * It is enabled only for exactly one selected version and when the user may add versions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.Services;
using Connecter.Model.Items;

namespace Connecter.ViewModels.VersionControl
{
    internal class AddCommentCommand : ViewModelCommand
    {
        private const string Name = "Add Comment";
        private readonly VersionControlVersionHistoryViewModel mParent;

        public AddCommentCommand(VersionControlVersionHistoryViewModel parent) : base(Name, false)
        {
            this.mParent = parent;
            this.mTooltip = Name;
            this.mIsVisible = false;
        }

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            RefreshIsEnabled();
        }

        async protected override void Execute()
        {
            try
            {
                // Takes the first selected version, which is the only one, because the command is
                // enabled only when exactly one version is selected.
                var version = mParent.SelectedVersions.First().VersionDetails;

                var result = await mParent.TextInputDialog.ShowDialogAsync("Comment:", TextInputMode.SingleLine).ConfigureAwait(false);

                if (result.UserChoice == DialogUserChoice.Yes && result.Text.IsNotNullOrEmpty())
                {
                    await mParent.VersionControlSystem.AddCommentToVersionAsync(mParent.Item, version, result.Text).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the dialog, is only logged on a separate task,
                // so it does not leave the command.
                Task.Run(() => Log.Error(ex, "Error while adding comment"));
            }
        }

        private void RefreshIsEnabled()
        {
            this.IsVisible = InternalFeaturesState.AreInternalFeaturesEnabled && InternalFeaturesState.IsDebugBuild;
            this.IsEnabled = (mParent.SelectedVersions.Count == 1)
                                    && mParent.VersionControlSystem.HasPermissionsToAddVersions();
        }
    }
}
