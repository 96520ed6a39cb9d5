/*
 * Toolbar command that opens feedback for one selected version in the version history view. It is
 * visible only when the version control system grants permission to add versions, and enabled only
 * when exactly one version is selected. On execution it fetches that revision's content and passes
 * its file path to the feedback tools.
 */
using Connecter.Components.Feedback;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using System.Linq;

namespace Connecter.ViewModels.VersionControl
{
    internal class VersionFeedbackCommand : ViewModelCommand
    {
        private readonly VersionControlVersionHistoryViewModel mParent;
        private IFeedbackToolsSuite FeedbackToolsSuite => mParent.FeedbackToolsSuite;
        private IVersionControlSystem VersionControlSystem => mParent.VersionControlSystem;
        private IBaseItem Item => mParent.Item;

        public VersionFeedbackCommand(
            VersionControlVersionHistoryViewModel parent) : base("Feedback", false)
        {
            mParent = parent;
            mTooltip = "Version feedback";
            // Visibility is fixed once at construction; later permission changes are not picked up
            // here.
            mIsVisible = VersionControlSystem.HasPermissionsToAddVersions();
        }

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            // With 0 or 2+ selected versions the command is disabled; for example, selecting 3
            // versions gives Count 3 and IsEnabled false.
            IsEnabled = mParent.SelectedVersions.Count == 1;
        }

        protected async override void Execute()
        {
            base.Execute();
            var version = mParent.SelectedVersions.FirstOrDefault();
            if (version != null)
            {
                // The revision content must be fetched first because the feedback target needs the
                // file path from the result.
                var result = await VersionControlSystem.GetRevisionContentAsync(Item, version.VersionDetails);
                FeedbackToolsSuite.OpenFeedbackAsync(FeedbackTarget.ForVersion(Item, version.VersionDetails, result.FilePath));
            }
        }
    }
}
