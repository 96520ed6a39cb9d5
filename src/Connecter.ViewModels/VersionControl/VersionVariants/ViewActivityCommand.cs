/*
 * Opens the activity history for the parent's current version through the parent's presenter
 * service. It does not override the refresh hook, so its visibility comes only from the permission
 * check at construction.
 */
using Connecter.Model.Items;
using sybelio.Diagnostics;
using Connecter.UI.Items;
using Connecter.Services;
namespace Connecter.ViewModels.VersionControl.VersionVariants
{
    internal class ViewActivityCommand : ViewModelCommand
    {
        private readonly VersionVariantsWindowViewModel mParent;

        #region - Constructor -

        public ViewActivityCommand(VersionVariantsWindowViewModel parent) : base("Activity", true)
        {
            mParent     = parent;
            this.Tooltip   = "Activity";
            this.IsVisible = VersionControlSystem.HasPermissionsForWorkflowsOrComments();
        }

        #endregion

        #region - Overrides and Event Handlers -

        /// <summary>
        /// This method is async void, so no caller observes its failures. Every exception,
        /// including the one thrown when the parent has no version view model, is caught here and
        /// logged on a thread-pool task.
        /// </summary>
        protected override async void Execute()
        {
            try
            {
                var versionDetails = mParent.VersionViewModel.VersionDetails;
                await mParent.VersionActivityHistoryPresenterService.ShowAsync(mParent.Item, versionDetails);
            }
            catch (System.Exception ex)
            {
                System.Threading.Tasks.Task.Run(() => Log.Error(ex, "Error while showing activity"));
            }
        }

        #endregion

        #region - Private -

        private Model.Items.IVersionControlSystem VersionControlSystem    { get { return mParent.VersionControlSystem; } }

        #endregion
    }
}
