/*
 * Drives one asset type's entry in the duplicate finder's format filter: a checkbox that switches
 * the whole type on or off, and a drop-down listing its file extensions, each with its own
 * checkbox. Each extension row takes its checked state from the shared settings and reports
 * changes back here. This view model then adds the extension to the settings or removes it, and
 * recomputes the all-selected flag. The type checkbox writes its state to the same settings
 * object.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Connecter;
using Connecter.Components.DuplicateAssetsFinder;
using Connecter.IO;
using sybelio.Presentation.WPF.Commands;
using Connecter.Model;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    internal class DuplicateAssetsFinderFileFormatsViewModel : BaseViewModel
    {
        private readonly DuplicateAssetsFinderSettings mSettings;
        private readonly ItemType mItemType;

        private bool mIsChecked;
        private bool mIsDropDownOpen;
        private readonly List<FileFormatViewModel> mFileFormats;
        private readonly ListCollectionView mFileFormatsListCollectionView;
        private bool mAreAllFileFormatsSelected;

        /// <summary>
        /// Title
        /// </summary>
        public string Title
        {
            get;
            private set;
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; private set; }

        public string IconID
        {
            get { return IconConfiguration.IconResourceName; }
        }

        public bool IsVisible
        {
            // Read from the item type each time; no change notification is raised here when that
            // flag changes.
            get { return mItemType.IsActive; }
        }

        /// <summary>
        /// IsChecked
        /// </summary>
        public bool IsChecked
        {
            get { return mIsChecked; }
            set
            {
                // Equal values return early, so setting the same state again does not call into
                // the settings.
                if (mIsChecked == value)
                    return;

                mIsChecked = value;
                OnPropertyChanged("IsChecked");

                // Runs after the notification; the constructor assigns the field directly, so
                // building the view model never triggers this.
                OnCheckedChanged();
            }
        }

        public bool IsDropDownOpen
        {
            get { return mIsDropDownOpen; }
            set
            {
                if (mIsDropDownOpen == value)
                    return;

                mIsDropDownOpen = value;
                OnPropertyChanged("IsDropDownOpen");
            }
        }

        /// <summary>
        /// IconConfiguration
        /// </summary>
        public IconConfiguration IconConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// IsDropDownButtonVisible
        /// </summary>
        public bool IsDropDownButtonVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the extensions
        /// </summary>
        public ICollectionView FileFormats
        {
            get { return mFileFormatsListCollectionView; }
        }

        /// <summary>
        /// Indicates whether all file formats are selected (or not)
        /// </summary>
        public bool AreAllFileFormatsSelected
        {
            get { return mAreAllFileFormatsSelected; }
            set
            {
                if (mAreAllFileFormatsSelected == value)
                    return;

                mAreAllFileFormatsSelected = value;
                OnPropertyChanged("AreAllFileFormatsSelected");
            }
        }

        public DelegateCommand SelectAllCommand { get; private set; }
        private void SelectAllCommandAction()
        {
            // Each row's setter calls FileFormatChanged, so the settings update and the
            // all-selected flag is recomputed once for every row that actually changes; rows
            // already checked are skipped by their own equality check.
            foreach (var fileFormat in mFileFormats)
                fileFormat.IsChecked = true;
        }

        public DelegateCommand SelectNoneCommand { get; private set; }
        private void SelectNoneCommandAction()
        {
            foreach (var fileFormat in mFileFormats)
                fileFormat.IsChecked = false;
        }

        public DelegateCommand CloseCommand { get; private set; }
        private void CloseCommandAction()
        {
            IsDropDownOpen = false;
        }

        /// <summary>
        /// Behaves like CloseCommand; both only clear IsDropDownOpen.
        /// </summary>
        public DelegateCommand CloseFileFormatsPopupCommand { get; private set; }

        public void CloseFileFormatsPopupCommandAction()
        {
            IsDropDownOpen = false;
        }

        public DuplicateAssetsFinderFileFormatsViewModel(DuplicateAssetsFinderSettings settings, ItemType itemType)
        {
            mSettings = settings;
            mItemType = itemType;

            Title = GetTitle();
            Name = GetNameFromType();
            IconConfiguration = itemType.IconConfiguration;

            // Assigned through the field so no settings call is made; it is overwritten from the
            // settings once the rows exist.
            mIsChecked = true;
            IsDropDownButtonVisible = true;

            CloseCommand = new DelegateCommand(CloseCommandAction);
            SelectAllCommand = new DelegateCommand(SelectAllCommandAction);
            SelectNoneCommand = new DelegateCommand(SelectNoneCommandAction);
            CloseFileFormatsPopupCommand = new DelegateCommand(CloseFileFormatsPopupCommandAction);

            // Each row's initial state comes from the settings and is set through its
            // constructor's field assignment, so building this list triggers no FileFormatChanged
            // calls.
            mFileFormats = itemType.AllExtensions.Select(e => new FileFormatViewModel(this, e, mSettings.ContainsExtension(mItemType, e))).ToList();
            mFileFormatsListCollectionView = new ListCollectionView(mFileFormats);
            // The custom sort only orders the view; mFileFormats keeps the extension order that
            // the item type supplies.
            mFileFormatsListCollectionView.CustomSort = new FileFormatsComparer();

            mIsChecked = mSettings.AreExtensionsForItemTypeActive(mItemType);

            // Needed once here, because afterwards the flag is only refreshed from
            // FileFormatChanged.
            RefreshAreAllFileFormatsSelected();
        }

        internal void FileFormatChanged(FileFormatViewModel fileFormatViewModel)
        {
            // Changes only this extension for this item type; the type-level checkbox is left as
            // it is, so unchecking every extension does not uncheck the type.
            if (fileFormatViewModel.IsChecked)
                mSettings.AddExtension(mItemType, fileFormatViewModel.Extension);
            else
                mSettings.RemoveExtension(mItemType, fileFormatViewModel.Extension);

            RefreshAreAllFileFormatsSelected();
        }

        private string GetTitle()
        {
            // Model types get a fixed title; others use the upper-cased display name, so a display
            // name of "Image" gives "IMAGE ASSET FORMATS".
            if (mItemType.TypeID == ItemTypeID.Model)
                return "3D ASSET FORMATS";

            return string.Format("{0} ASSET FORMATS", mItemType.DisplayName.ToUpper());
        }

        private string GetNameFromType()
        {
            // Model and Other get fixed names; every other type uses its plural display name as
            // given.
            if (mItemType.TypeID == ItemTypeID.Model)
                return "3d Assets";

            if (mItemType.TypeID == ItemTypeID.Other)
                return "Other Assets";

            return mItemType.DisplayNamePlural;
        }

        private void RefreshAreAllFileFormatsSelected()
        {
            // Also true for a type with no extensions, since All returns true on an empty list.
            AreAllFileFormatsSelected = mFileFormats.All(f => f.IsChecked);
        }

        private void OnCheckedChanged()
        {
            // Toggles the type as a whole in the settings; the extension rows and their checked
            // states are not changed here.
            if (IsChecked)
                mSettings.ActivateExtenionsForItemType(mItemType);
            else
                mSettings.DeactivateExtenionsForItemType(mItemType);
        }
    }
}
