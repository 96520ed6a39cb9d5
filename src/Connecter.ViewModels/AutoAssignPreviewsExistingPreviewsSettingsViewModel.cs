/*
 * Edits how auto-assign treats items that already have previews, and also whether new previews go
 * last and whether images used as previews are hidden. The constructor copies the three stored
 * settings into notifying properties, mapping the components enum to the view-model enum.
 * ApplyCommand writes them back with the reverse mapping, then asks for the window to close.
 * Nothing reaches the settings object until the command runs.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;
using Connecter.Components.AutoAssignPreviews;
using Connecter.Composition;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    [ExportViewModel("AutoAssignPreviewsExistingPreviewsSettingsViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class AutoAssignPreviewsExistingPreviewsSettingsViewModel :
      AutoAssignPreviewsViewModelBase
    {
        private readonly IItemPreviewsMatchSettings mMatchSettings;

        /// <summary>
        /// Set by the ExistingImagePreviewsMode setter to whether the mode is KeepExistingPreviews.
        /// </summary>
        private bool mIsAddPreviewsAsLastEnabled;

        private ExistingImagePreviewsMode mExistingImagePreviewsMode;

        private bool mAddNewPreviewsAsLast;
        private bool mAutoHideImagesAssignedAsPreviews;

        public bool IsAddPreviewsAsLastEnabled
        {
            get { return mIsAddPreviewsAsLastEnabled; }
            set
            {
                if (mIsAddPreviewsAsLastEnabled == value) return;

                mIsAddPreviewsAsLastEnabled = value;
                OnPropertyChanged("IsAddPreviewsAsLastEnabled");
            }
        }

        public ExistingImagePreviewsMode ExistingImagePreviewsMode
        {
            get { return mExistingImagePreviewsMode; }
            set
            {
                if (mExistingImagePreviewsMode == value) return;

                mExistingImagePreviewsMode = value;
                OnPropertyChanged("ExistingImagePreviewsMode");

                // Recomputed after each actual mode change. Because the setter returns early on an
                // equal value, assigning the same mode leaves this flag untouched. For example,
                // switching from RemoveExistingPreviews to KeepExistingPreviews sets it to true,
                // and switching back sets it to false.
                IsAddPreviewsAsLastEnabled =
                  mExistingImagePreviewsMode == ExistingImagePreviewsMode.KeepExistingPreviews;
            }
        }

        public bool AddNewPreviewsAsLast
        {
            get { return mAddNewPreviewsAsLast; }
            set
            {
                if (mAddNewPreviewsAsLast == value) return;

                mAddNewPreviewsAsLast = value;
                OnPropertyChanged("AddNewPreviewsAsLast");
            }
        }

        public bool AutoHideImagesAssignedAsPreviews
        {
            get { return mAutoHideImagesAssignedAsPreviews; }
            set
            {
                if (mAutoHideImagesAssignedAsPreviews == value) return;

                mAutoHideImagesAssignedAsPreviews = value;
                OnPropertyChanged("AutoHideImagesAssignedAsPreviews");
            }
        }

        /// <summary>
        /// Created at the end of the constructor, so ApplyCommand returns null until construction
        /// finishes.
        /// </summary>
        private DelegateCommand mApplyCommand;

        public ICommand ApplyCommand
        {
            get { return mApplyCommand; }
        }

        /// <summary>
        /// Writes all three values to the settings, converting the mode with
        /// ImagePreviewModeToPreviewMode, and then raises the close request. AddNewPreviewsAsLast
        /// is saved even when IsAddPreviewsAsLastEnabled is false.
        /// </summary>
        private void ApplyAction()
        {
            mMatchSettings.ExistingPreviewsMode =
              ImagePreviewModeToPreviewMode(ExistingImagePreviewsMode);
            mMatchSettings.AutoHideImageFilesAfterAutoAssignedAsPreviews =
              AutoHideImagesAssignedAsPreviews;
            mMatchSettings.AddNewPreviewsAsLast = AddNewPreviewsAsLast;

            RaiseCloseWindowRequest();
        }

        /// <summary>
        /// Returns true in every case, so the command can always run.
        /// </summary>
        private bool CanApply()
        {
            return true;
        }

        [ImportingConstructor]
        public AutoAssignPreviewsExistingPreviewsSettingsViewModel(
            IItemPreviewsMatchSettings matchSettings)
        {
            mMatchSettings = matchSettings;

            // Assigned through the property setters, so the mode setter also updates
            // IsAddPreviewsAsLastEnabled, but only when the mapped mode differs from the field's
            // initial value.
            ExistingImagePreviewsMode =
              PreviewModeToImagePreviewMode(mMatchSettings.ExistingPreviewsMode);
            AutoHideImagesAssignedAsPreviews =
              mMatchSettings.AutoHideImageFilesAfterAutoAssignedAsPreviews;
            AddNewPreviewsAsLast = mMatchSettings.AddNewPreviewsAsLast;

            mApplyCommand = new DelegateCommand(ApplyAction, CanApply);
        }

        private ExistingImagePreviewsMode PreviewModeToImagePreviewMode(
            ExistingPreviewsMode dirMode)
        {
            switch (dirMode)
            {
                case Connecter.Components.AutoAssignPreviews.ExistingPreviewsMode.IgnoreItemsWithExistingPreviews:
                    {
                        return Connecter.ViewModels.ExistingImagePreviewsMode.IgnoreItemsWithExistingPreviews;
                    }
                case Connecter.Components.AutoAssignPreviews.ExistingPreviewsMode.KeepExistingPreviews:
                    {
                        return Connecter.ViewModels.ExistingImagePreviewsMode.KeepExistingPreviews;
                    }
                // Any stored mode other than the two named cases, including a value not defined in
                // the enum, maps to RemoveExistingPreviews.
                default:
                    {
                        return Connecter.ViewModels.ExistingImagePreviewsMode.RemoveExistingPreviews;
                    }
            }
        }

        private ExistingPreviewsMode ImagePreviewModeToPreviewMode(
            ExistingImagePreviewsMode folderMode)
        {
            switch (folderMode)
            {
                case Connecter.ViewModels.ExistingImagePreviewsMode.IgnoreItemsWithExistingPreviews:
                    {
                        return Connecter.Components.AutoAssignPreviews.ExistingPreviewsMode.IgnoreItemsWithExistingPreviews;
                    }
                case Connecter.ViewModels.ExistingImagePreviewsMode.KeepExistingPreviews:
                    {
                        return Connecter.Components.AutoAssignPreviews.ExistingPreviewsMode.KeepExistingPreviews;
                    }
                // The same fallback applies in reverse: anything other than Ignore or Keep is
                // saved as RemoveExistingPreviews, so these three modes survive a round trip
                // unchanged.
                default:
                    {
                        return Connecter.Components.AutoAssignPreviews.ExistingPreviewsMode.RemoveExistingPreviews;
                    }
            }
        }
    }
}
