/*
 * Backs one item type's entry in a file format picker: a checkbox for the whole type plus a
 * dropdown of FileFormatViewModel rows, one per extension, sorted through a ListCollectionView.
 * Each row's checkbox calls back through FileFormatChanged, which runs the OnFileFormatChanged
 * hook and then recomputes AreAllFileFormatsSelected. Toggling the type's own box runs
 * OnCheckedChanged. Derived classes fill in both hooks, and Update writes the current choices into
 * a settings object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Connecter.IO;
using sybelio.Presentation.WPF.Commands;

using ItemType = Connecter.Model.ItemType;

namespace Connecter.ViewModels
{
    public abstract class FileFormatsViewModelBase : BaseViewModel
    {
        private readonly ItemType mItemType;
        private bool mIsChecked;
        private bool mIsDropDownOpen;
        protected readonly List<FileFormatViewModel> mFileFormats;
        private readonly ListCollectionView mFileFormatsListCollectionView;
        private bool mAreAllFileFormatsSelected;

        public string Title { get; private set; }

        public string Name { get; private set; }

        public string IconID => IconConfiguration.IconResourceName;

        public bool IsChecked
        {
            get { return mIsChecked; }
            set
            {
                if (mIsChecked == value)
                {
                    return;
                }

                mIsChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                // Runs after the change notice, so a derived hook sees the new value; setting the
                // same value again returns early and skips the hook.
                OnCheckedChanged();
            }
        }

        public bool IsDropDownOpen
        {
            get { return mIsDropDownOpen; }
            set
            {
                if (mIsDropDownOpen == value)
                {
                    return;
                }

                mIsDropDownOpen = value;
                OnPropertyChanged(nameof(IsDropDownOpen));
            }
        }

        public IconConfiguration IconConfiguration { get; private set; }

        public bool IsDropDownButtonVisible { get; set; }

        public ICollectionView FileFormats => mFileFormatsListCollectionView;

        /// <summary>
        /// Kept in step only by RefreshAreAllFileFormatsSelected; setting it from outside does not
        /// check or uncheck any row.
        /// </summary>
        public bool AreAllFileFormatsSelected
        {
            get { return mAreAllFileFormatsSelected; }
            set
            {
                if (mAreAllFileFormatsSelected == value)
                {
                    return;
                }

                mAreAllFileFormatsSelected = value;
                OnPropertyChanged(nameof(AreAllFileFormatsSelected));
            }
        }

        public DelegateCommand SelectAllCommand { get; private set; }

        private void SelectAllCommandAction()
        {
            // Each row that actually changes calls FileFormatChanged, so the flag is recomputed
            // once per changed row; rows already checked return early.
            foreach (var fileFormat in mFileFormats)
            {
                fileFormat.IsChecked = true;
            }
        }

        public DelegateCommand SelectNoneCommand { get; private set; }

        private void SelectNoneCommandAction()
        {
            foreach (var fileFormat in mFileFormats)
            {
                fileFormat.IsChecked = false;
            }
        }

        public DelegateCommand CloseCommand { get; private set; }

        private void CloseCommandAction()
        {
            IsDropDownOpen = false;
        }

        public DelegateCommand CloseFileFormatsPopupCommand { get; private set; }

        public void CloseFileFormatsPopupCommandAction()
        {
            IsDropDownOpen = false;
        }

        /// <summary>
        /// Initializes a new instance of a FileFormatsViewModel.
        /// </summary>
        /// <param name="itemType">The kind of the file this view model represents.</param>
        /// <param name="isChecked">Determines whether or not the file type is checked.</param>
        /// <param name="checkedExtensions">File extensions that are checked from within the given type of file.</param>
        public FileFormatsViewModelBase(ItemType itemType, bool isChecked, IEnumerable<FileExtension> checkedExtensions)
        {
            mItemType = itemType;

            // Title and Name read mItemType, so they must come after it is assigned.
            Title = GetTitle();
            Name = GetNameFromType();
            IconConfiguration = itemType.IconConfiguration;
            
            //If isChecked is false, we want to default to true, so that if the users expands the file format we want to default those file formats to checked.
            mIsChecked = true;

            //Drop down button with all file formats is visible by default.
            IsDropDownButtonVisible = true;

            CloseCommand = new DelegateCommand(CloseCommandAction);
            SelectAllCommand = new DelegateCommand(SelectAllCommandAction);
            SelectNoneCommand = new DelegateCommand(SelectNoneCommandAction);
            CloseFileFormatsPopupCommand = new DelegateCommand(CloseFileFormatsPopupCommandAction);
            
            //Generates all of the file formats of the item type.
            mFileFormats = mItemType.AllExtensions.Select(e => new FileFormatViewModel(this, e, checkedExtensions.Contains(e))).ToList();
            // The rows above were created with their checked field set directly, so no
            // FileFormatChanged call ran while mFileFormats was still unassigned.
            mFileFormatsListCollectionView = new ListCollectionView(mFileFormats);
            // Sorts only the view; mFileFormats keeps AllExtensions order, and that is the order
            // SelectAll, Update and the all-selected check iterate in.
            mFileFormatsListCollectionView.CustomSort = new FileFormatsComparer();
            
            //After we generated our file formats we actually set the checked to the value that was sent into the constructor.
            mIsChecked = isChecked;
            // Seeds the flag from the rows' initial states. With three extensions of which two are
            // in checkedExtensions it is false; with no extensions at all, All returns true.
            RefreshAreAllFileFormatsSelected();
        }

        /// <summary>
        /// Adds every checked extension to the setting and removes every unchecked one, so the
        /// setting matches this type's rows for those extensions.
        /// </summary>
        public void Update(FileFormatsSetting setting)
        {
            foreach (var fileFormat in mFileFormats)
            {
                fileFormat.Update(setting);
            }
        }

        /// <summary>
        /// Also records the type-level checkbox as IsActive before mirroring the rows.
        /// </summary>
        public void Update(FileFormatsSettingWithActivation setting)
        {
            setting.IsActive = IsChecked;

            foreach (var fileFormat in mFileFormats)
            {
                fileFormat.Update(setting);
            }
        }

        /// <summary>
        /// A row's IsChecked setter calls this after the row raises its own change notice. The
        /// derived hook runs before the flag is recomputed, so it still sees the previous
        /// AreAllFileFormatsSelected.
        /// </summary>
        internal void FileFormatChanged(FileFormatViewModel fileFormatViewModel)
        {
            OnFileFormatChanged(fileFormatViewModel);
            RefreshAreAllFileFormatsSelected();
        }

        /// <summary>
        /// Model types get the fixed title; any other type upper-cases its display name, so a
        /// display name of Image gives IMAGE ASSET FORMATS.
        /// </summary>
        private string GetTitle()
        {
            if (mItemType.TypeID == Model.ItemTypeID.Model)
            {
                return FileFormatDropDownTitles.ModelsTitle;
            }

            return $"{mItemType.DisplayName.ToUpper()} ASSET FORMATS";
        }

        /// <summary>
        /// Model and Other get fixed names; every other type uses its plural display name.
        /// </summary>
        private string GetNameFromType()
        {
            if (mItemType.TypeID == Model.ItemTypeID.Model)
            {
                return FileFormatDropDownTitles.ModelsName;
            }

            if (mItemType.TypeID == Model.ItemTypeID.Other)
            {
                return FileFormatDropDownTitles.OtherName;
            }

            return mItemType.DisplayNamePlural;
        }

        private void RefreshAreAllFileFormatsSelected()
        {
            AreAllFileFormatsSelected = mFileFormats.All(f => f.IsChecked);
        }

        /// <summary>
        /// An empty hook that runs from the IsChecked setter only on an actual change, never during
        /// construction.
        /// </summary>
        protected virtual void OnCheckedChanged()
        {
        }

        protected virtual void OnFileFormatChanged(FileFormatViewModel fileFormatViewModel)
        {
        }
    }
}
