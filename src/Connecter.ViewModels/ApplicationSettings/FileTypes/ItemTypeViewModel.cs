/*
 * Manages one item type's list of file extensions on the settings screen. Default extensions come
 * from the model and cannot be removed, while custom ones can be added from user input or removed.
 * Every child view model's extension is registered in the parent's AllExtensions set, which is
 * checked to reject duplicates. Edits stay in memory until UpdateExtensions diffs the custom list
 * against the model and writes the whole list back through IItemTypeSystem.
 * ItemTypeExtensionChanges carries that diff, and FileTypeViewModelComparer orders the displayed
 * view.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics.Contracts;
using System.Windows.Data;
using System.Collections;
using sybelio.Presentation.WPF.Commands;
using System.Collections.Generic;
using System.Windows.Input;
using Connecter.Model;
using sybelio.IO;
using sybelio;
using sybelio.Diagnostics;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.ApplicationSettings.FileTypes
{
    internal class ItemTypeViewModel : BaseViewModel
    {
        #region Fields


        private readonly ManageFileTypesViewModel mParent;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        /// <summary>
        /// Holds only the custom extension children. This list, not mTypes, is compared with the
        /// model and written back, so every custom child must be in both lists.
        /// </summary>
        private readonly List<FileTypeViewModel> mCustomTypes;

        // backing fields for properties
        private bool mCanBeDeactivated;
        private bool mIsActive;

        // child VMs
        private readonly ObservableCollection<FileTypeViewModel> mTypes;
        /// <summary>
        /// Sorted view over mTypes that the UI binds to; mTypes itself stays in insertion order.
        /// </summary>
        private readonly ListCollectionView mTypesCollectionView;

        private string mNewCustomTypeExt;

        // commands
        private DelegateCommand mAddCustomTypeCommand;

        #endregion

        #region Properties

        internal ItemType ItemType { get; private set; }
        internal IEnumerable<FileTypeViewModel> AllTypes { get { return mTypes; } }

        public string IconID
        {
            get
            {
                Contract.Ensures(Contract.Result<string>() != null);

                return ItemType.IconID;
            }
        }

        public ItemTypeID ItemTypeID { get { return ItemType.TypeID; } }

        public bool CanBeDeactivated
        {
            get { return mCanBeDeactivated; }
            set
            {
                if (mCanBeDeactivated == value) return;

                mCanBeDeactivated = value;
                OnPropertyChanged("CanBeDeactivated");
            }
        }

        public bool ShowColorBorder
        {
            get
            {
                return this.ItemType.TypeID == ItemTypeID.Colors;
            }
        }
        public bool IsActive
        {
            get { return mIsActive; }
            set
            {
                if (mIsActive == value) return;

                mIsActive = value;
                OnPropertyChanged("IsActive");
            }
        }

        public string Title { get { return ItemType.DisplayNamePlural; } }

        public ICollectionView Types { get { return mTypesCollectionView; } }

        public string NewCustomTypeExt
        {
            get { return mNewCustomTypeExt; }
            set
            {
                // Uses an ordinal comparison. The follow-up call re-queries the add command so its
                // enabled state tracks the typed text.
                if (String.Equals(mNewCustomTypeExt, value)) return;

                mNewCustomTypeExt = value;
                OnPropertyChanged("NewCustomTypeExt");

                OnNewCustomTypeExtChanged(value);
            }
        }

        private void OnNewCustomTypeExtChanged(string newVal)
        {
            mAddCustomTypeCommand.RaiseCanExecuteChanged();
        }

        public ICommand AddCustomTypeCommand { get { return mAddCustomTypeCommand; } }

        #endregion
        #region Methods


        /// <summary>
        /// Clearing the text on success also disables the command again through the setter, since
        /// an empty string fails CanAddCustomTypeCommand.
        /// </summary>
        private void AddCustomTypeCommandAction()
        {
            if (TryAddNewCustomExtension(NewCustomTypeExt))
                NewCustomTypeExt = String.Empty;
        }

        private bool CanAddCustomTypeCommand()
        {
            return !String.IsNullOrWhiteSpace(mNewCustomTypeExt);
        }

        /// <summary>
        /// Changes in-memory state only. Custom extensions are kept and enabled too, and nothing
        /// reaches the model until UpdateExtensions runs.
        /// </summary>
        internal void ResetToDefaults()
        {
            IsActive = true;

            foreach (var vm in mTypes)
            {
                vm.IsEnabled = true;
            }
        }

        /// <summary>
        /// Diffs the model's stored custom extensions against mCustomTypes; IsEnabled flags are not
        /// part of it. Example: the model holds .abc and .xyz and the list holds .abc and .def,
        /// giving Added {.def} and Removed {.xyz}. The active state counts only when the type may
        /// be deactivated.
        /// </summary>
        internal ItemTypeExtensionChanges GetExtensionChanges()
        {
            ItemTypeExtensionChanges ret = new ItemTypeExtensionChanges();

            if (CanBeDeactivated && ItemType.IsActive != IsActive)
                ret.IsActiveStateChanged = true;

            var currentCustomTypesSet = ItemType.CustomExtensions.ToHashSet();

            // parse list for new types
            foreach (var vm in mCustomTypes)
                if (!currentCustomTypesSet.Contains(vm.FileExtension))
                    ret.AddedExtensions.Add(vm.FileExtension);

            // parse set for removed types
            foreach (var ext in currentCustomTypesSet)
                if (!mCustomTypes.Any(otvm => ext == otvm.FileExtension))
                    ret.RemovedExtensions.Add(ext);

            return ret;
        }

        /// <summary>
        /// Applies the active state first. Then, if the custom set differs, it replaces that set
        /// wholesale with the current list rather than applying the diff item by item. If the write
        /// throws, the error is logged and an empty change set is returned, so HasChanges reads
        /// false even though the active-state call may already have run.
        /// </summary>
        internal ItemTypeExtensionChanges UpdateExtensions()
        {
            var changes = GetExtensionChanges();

            if (changes.IsActiveStateChanged)
                mItemTypeSystem.ChangeIsActiveState(ItemType, IsActive);

            if (changes.AddedExtensions.Count > 0 || changes.RemovedExtensions.Count > 0)
            {
                try
                {
                    // update set of custom extensions in our model
                    mItemTypeSystem.SetCustomExtensions(ItemType, mCustomTypes.Select(vm => vm.FileExtension).ToArray());
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "exception while updating extensions");
                    return new ItemTypeExtensionChanges();
                }
            }

            return changes;
        }

        /// <summary>
        /// Undoes all three registrations made when the child was added: the displayed list, the
        /// custom list used for the diff, and the parent's duplicate-check set. After this, the
        /// same extension can be entered again.
        /// </summary>
        internal void RemoveCustomFiletype(FileTypeViewModel requestingVM)
        {
            mTypes.Remove(requestingVM);
            mCustomTypes.Remove(requestingVM);
            mParent.AllExtensions.Remove(requestingVM.FileExtension);
            requestingVM.Dispose();
        }

        /// <summary>
        /// Used by the constructor for model extensions, with the enabled flag taken from the
        /// supplied set. Custom extensions are not put in mCustomTypes here; the caller does that.
        /// </summary>
        private FileTypeViewModel AddViewModel(HashSet<FileExtension> enabledTypesSet, FileExtension ext, bool canBeRemoved)
        {
            var vm = new FileTypeViewModel(ext, this, canBeRemoved);
            vm.IsEnabled = enabledTypesSet.Contains(ext);

            mParent.AllExtensions.Add(ext);
            mTypes.Add(vm);
            return vm;
        }


        /// <summary>
        /// Strips leading and trailing characters that fail IsLetterOrDigit, then checks length,
        /// file-name validity and duplicates. At the first failure it pushes a warning to the popup
        /// queue and returns false. Example: the input " ..PDF " trims to "PDF", has length 3, and
        /// becomes ".pdf".
        /// </summary>
        private bool TryAddNewCustomExtension(string userInput)
        {
            // trim non letters or digits
            var trimmedString = userInput
                .SkipWhile(c => !c.IsLetterOrDigit())
                .Reverse()
                .SkipWhile(c => !c.IsLetterOrDigit())
                .Reverse();
            var trimmedCharArray = trimmedString.ToArray();

            // The 1 to 30 range applies to the trimmed text without the dot. Input made only of
            // punctuation trims to zero characters and is rejected.
            if (trimmedCharArray.Length < 1 || trimmedCharArray.Length > 30)
            {
                mPopupNotificationsQueue.PushWarnNotification("The extension length is invalid");
                return false;
            }

            var withDot = "." + new string(trimmedCharArray);
            withDot = withDot.ToLower();
            if (FileUtils.DoesContainInvalidFileNameChar(withDot))
            {
                mPopupNotificationsQueue.PushWarnNotification("This extension contains invalid characters");
                return false;
            }

            var newExtension = withDot.ToFileExtension();

            // Checks the parent's shared set, which AddViewModel and this method fill.
            if (mParent.AllExtensions.Contains(newExtension))
            {
                mPopupNotificationsQueue.PushWarnNotification("This extension is already added");
                return false;
            }

            if (mCustomTypes.Any(otvm => otvm.FileExtension == newExtension))
            {
                mPopupNotificationsQueue.PushWarnNotification("This extension is already added");
                return false;
            }

            // New custom entries start enabled and removable.
            var addedVM = new FileTypeViewModel(newExtension, this, true);
            addedVM.IsEnabled = true;
            mTypes.Add(addedVM);
            mCustomTypes.Add(addedVM);
            mParent.AllExtensions.Add(newExtension);

            return true;
        }


        #endregion

        #region ctor

        /// <summary>
        /// enabledTypesSet decides the initial IsEnabled of every child built here. IsActive and
        /// CanBeDeactivated are copied from the model so that later edits can be diffed against it.
        /// </summary>
        public ItemTypeViewModel(ManageFileTypesViewModel parent, IItemTypeSystem itemTypeSystem, IPopupNotificationsQueue popupNotificationsQueue, ItemType itemType, HashSet<FileExtension> enabledTypesSet)
        {

            // backing fields for properties
            mParent = parent;
            mItemTypeSystem = itemTypeSystem;
            mPopupNotificationsQueue = popupNotificationsQueue;
            ItemType = itemType;
            mIsActive = ItemType.IsActive;
            mCanBeDeactivated = ItemType.CanBeDeactivated;

            // child VMs
            mTypes = new ObservableCollection<FileTypeViewModel>();
            mTypesCollectionView = new ListCollectionView(mTypes);
            mTypesCollectionView.CustomSort = new FileTypeViewModelComparer();

            mCustomTypes = new List<FileTypeViewModel>();

            // commands
            mAddCustomTypeCommand = new DelegateCommand(AddCustomTypeCommandAction, CanAddCustomTypeCommand);

            foreach (var ext in ItemType.DefaultExtensions)
                AddViewModel(enabledTypesSet, ext, false);
            
            foreach (var ext in itemType.CustomExtensions)
            {
                var unsedVM = AddViewModel(enabledTypesSet, ext, true);
                mCustomTypes.Add(unsedVM);
            }
        }




        #endregion

    }

    /// <summary>
    /// Result of GetExtensionChanges. Both sets start empty, so a fresh instance reports no change.
    /// </summary>
    internal class ItemTypeExtensionChanges
    {
        public bool IsActiveStateChanged;
        public readonly HashSet<FileExtension> AddedExtensions = new HashSet<FileExtension>();
        public readonly HashSet<FileExtension> RemovedExtensions = new HashSet<FileExtension>();

        public bool HasChanges
        {
            get
            {
                return IsActiveStateChanged || RemovedExtensions.Any() || AddedExtensions.Any();
            }
        }
    }

    internal class FileTypeViewModelComparer : IComparer
    {
        /// <summary>
        /// Orders by extension text without the dot using StrCmpLogicalW, so digit runs compare by
        /// value: mp3 sorts before mp10. Both arguments must be FileTypeViewModel, or the cast
        /// throws.
        /// </summary>
        public int Compare(object x, object y)
        {
            return NaturalSortOrder.StrCmpLogicalW(((FileTypeViewModel)x).FileExtension.ValueWithoutDot, ((FileTypeViewModel)y).FileExtension.ValueWithoutDot);
        }
    }


}
