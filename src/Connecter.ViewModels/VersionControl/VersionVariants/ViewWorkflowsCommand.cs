/*
 * Shows the workflows for the version the parent window is displaying, through the parent's
 * workflows presenter service. The command is visible only with workflow or comment permissions,
 * and enabled only when the displayed version is the item's latest.
 */
using Connecter.Model.Items;
using sybelio.Diagnostics;
using Connecter.UI.Items;
using Connecter.Services;
namespace Connecter.ViewModels.VersionControl.VersionVariants
{
    internal class ViewWorkflowsCommand : ViewModelCommand
    {
        private readonly VersionVariantsWindowViewModel mParent;

        #region - Constructors -

        public ViewWorkflowsCommand(VersionVariantsWindowViewModel parent) : base("Workflows", false)
        {
            mParent     = parent;
            this.Tooltip   = "Workflows";
            this.IsVisible = false;

            this.IsVisible = VersionControlSystem.HasPermissionsForWorkflowsOrComments();
        }

        #endregion

        #region - Overrides and Event Handlers -

        #region - IRefreshable -

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            RefreshIsEnabled();
        }

        #endregion

        /// <summary>
        /// Any failure, including one from reading the version details, is caught and logged on a
        /// thread-pool task, because async void gives callers no task to observe.
        /// </summary>
        protected override async void Execute()
        {
            try
            {
                var versionDetails = this.VersionViewModel.VersionDetails;
                await mParent.VersionWorkflowsPresenterService.ShowAsync(mParent.Item, versionDetails);
            }
            catch (System.Exception ex)
            {
                System.Threading.Tasks.Task.Run(() => Log.Error(ex, "Error while showing workflows"));
            }
        }

        #endregion

        #region - Private -

        private Model.Items.IVersionControlSystem       VersionControlSystem    { get { return mParent.VersionControlSystem;    } }
        private VersionInVariantsViewViewModel VersionViewModel        { get { return mParent.VersionViewModel;        } }

        private void RefreshIsEnabled()
        {
            // If the item's last version number is 5, viewing version 5 enables the command and
            // viewing version 3 disables it. Having no version view model also disables it.
            this.IsEnabled = this.VersionViewModel != null && mParent.Item.GetLastVersionNumber() == this.VersionViewModel.Version.VersionNumber;
        }

        #endregion
    }
}
