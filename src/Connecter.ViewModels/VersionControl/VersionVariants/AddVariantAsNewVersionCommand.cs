/*
 * Takes the one selected variant of the parent's item and checks whether it can become a new
 * version. If the check passes, it opens the add-new-version dialog; otherwise it shows an error
 * message. Choosing Ok in the dialog closes the variants window. All services and the current
 * selection come from the parent window view model. Visibility is decided once at construction
 * from the add-versions permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using sybelio.Diagnostics;

using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI;
using Connecter.UI.Items;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.VersionControl.VersionVariants
{
    internal class AddVariantAsNewVersionCommand : ViewModelCommand
    {

        /// <summary>
        /// The property getters read through this parent each time they are used, so they always
        /// reflect the parent's current services and selection.
        /// </summary>
        private readonly VersionVariantsWindowViewModel mParent;

        private IMessageDialog MessageDialog
        {
            get { return mParent.MessageDialog; }
        }

        private IVersionControlSystem VersionControlSystem
        {
            get { return mParent.VersionControlSystem; }
        }

        private IAddNewVersionDialogPresenterService AddNewVersionDialogPresenterService
        {
            get { return mParent.AddNewVersionDialogPresenterService; }
        }

        private IReadOnlyList<VariantViewModel> SelectedVariants
        {
            get { return mParent.SelectedVariants; }
        }

        public AddVariantAsNewVersionCommand(VersionVariantsWindowViewModel parent)
            : base("Add as New Version", false)
        {
            mParent = parent;

            mTooltip = "Download locally versioned content to review";
            mIsVisible = VersionControlSystem.HasPermissionsToAddVersions();
        }

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();

            RefreshIsEnabled();
        }

        protected override async void Execute()
        {
            try
            {
                // RefreshIsEnabled allows execution only with exactly one variant selected; with
                // none, First throws and the exception is logged by the catch block.
                var variant = mParent.SelectedVariants.First().Variant;
                // The item and the variant are paired into one content source, and that same pair
                // is used for validation and for the dialog.
                var contentSource = ItemNewVersionContentSourcePair.WithVariantAsContentSource(mParent.Item, variant);

                var validateResult = await VersionControlSystem.ValidateForNewVersionAsync(contentSource);

                // The dialog opens only for a Successful result. Every other result goes to ShowError.
                if (validateResult == ValidateForNewVersionResult.Successful)
                {
                    await ShowAddNewVersionDialogAsync(variant, contentSource);
                }
                else
                {
                    ShowError(validateResult);
                }

            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while executing action");
            }
        }

        private async Task ShowAddNewVersionDialogAsync(IVersionVariant variant, ItemNewVersionContentSourcePair contentSource)
        {
            // The variant's description is passed into the dialog options along with the content
            // source.
            var dialogOptions = AddNewVersionDialogOptions.ForNewVersion(contentSource, variant.Description, AddNewVersionDialogNavigationOptions.DontAllowVersionHistoryNavigation);

            var dialogUserChoice = await AddNewVersionDialogPresenterService.ShowAsync(dialogOptions);
            // Any choice other than Ok leaves the variants window open.
            if (dialogUserChoice == DialogUserChoice.Ok)
            {
                mParent.CloseWindow();
            }
        }

        private void ShowError(ValidateForNewVersionResult result)
        {
            // This message stays for any result that is not matched below.
            string errorMessage = "Unexpected error occured";

            switch (result)
            {
                case ValidateForNewVersionResult.VariantContentIsMissingInStorage:
                    errorMessage = "Variant content is missing";
                    break;

                case ValidateForNewVersionResult.VariantContentSameAsLastVersion:
                    errorMessage = "Variant content is already the latest version";
                    break;

            }

            MessageDialog.ShowErrorAsync(errorMessage);
        }

        private void RefreshIsEnabled()
        {
            // Only the selection count matters here; for example, zero or two selected variants
            // disable the command, and permission affects only visibility.
            IsEnabled = SelectedVariants.Count == 1;
        }
    }
}
