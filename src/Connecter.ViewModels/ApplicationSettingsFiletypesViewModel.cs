/*
 * Backs a settings page where the user turns file extensions on or off in five categories (model,
 * material, image, video, other), adds custom extensions and removes them, and then saves
 * everything in one step. Initialize loads default and custom extensions from the item type system
 * into one observable collection per list, with the enabled flags taken from the global file types
 * list, and records every extension in a shared case-insensitive set. Add commands and the Remove
 * methods called back by child view models edit only these in-memory collections and that set.
 * Nothing is stored until ApplyAction compares each collection with the item type system, writes
 * custom extensions and active extensions, and asks for an item refresh if anything changed.
 */
using Connecter.Composition;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace Connecter.ViewModels
{
    /// <summary>
    /// With the NonShared creation policy each import gets a fresh instance, so pending edits held
    /// in the collections belong to that one page instance.
    /// </summary>
    [ExportViewModel("ApplicationSettingsFiletypesViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ApplicationSettingsFiletypesViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the extensions one category gained or lost relative to the item type system; an
        /// empty instance also marks a category whose write failed, so it counts as unchanged.
        /// </summary>
        private class AddRemoveResult
        {
            public bool HasChanges
            {
                get
                {
                    return RemovedExtensions.Any() || AddedExtensions.Any();
                }
            }

            /// <summary>
            /// Case-insensitive, so ".STL" and ".stl" count as the same extension in both sets.
            /// </summary>
            public readonly HashSet<string> RemovedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public readonly HashSet<string> AddedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Each view wraps one of the observable collections below, so adds and removes made
        /// through the commands or Remove methods appear in bound lists without any extra
        /// notification.
        /// </summary>
        public ICollectionView ModelTypes { get { return mModelTypesCollectionView; } }

        public ICollectionView CustomModelTypes { get { return mCustomModelTypesCollectionView; } }

        public ICollectionView MaterialTypes { get { return mMaterialTypesCollectionView; } }

        public ICollectionView CustomMaterialTypes { get { return mCustomMaterialTypesCollectionView; } }

        public ICollectionView ImageTypes { get { return mImageTypesCollectionView; } }

        public ICollectionView CustomImageTypes { get { return mCustomImageTypesCollectionView; } }

        public ICollectionView VideoTypes { get { return mVideoTypesCollectionView; } }

        public ICollectionView CustomVideoTypes { get { return mCustomVideoTypesCollectionView; } }

        public ICollectionView OtherTypes { get { return mOtherTypesCollectionView; } }

        #region NewCustomModelTypeExt

        public string NewCustomModelTypeExt
        {
            get { return mNewCustomModelTypeExt; }
            set
            {
                // An unchanged value returns early, so no change notification and no
                // CanExecuteChanged is raised.
                if (string.Equals(mNewCustomModelTypeExt, value))
                {
                    return;
                }

                mNewCustomModelTypeExt = value;
                OnPropertyChanged("NewCustomModelTypeExt");
                // Re-evaluates the add command, because CanAddCustomModelType depends on this text
                // being non-blank.
                OnNewCustomModelTypeExtChanged(value);
            }
        }

        private void OnNewCustomModelTypeExtChanged(string newVal)
        {
            mAddCustomModelTypeCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region NewMaterialTypeExt

        public string NewCustomMaterialTypeExt
        {
            get { return mNewCustomMaterialTypeExt; }
            set
            {
                if (string.Equals(mNewCustomMaterialTypeExt, value))
                {
                    return;
                }

                mNewCustomMaterialTypeExt = value;
                OnPropertyChanged("NewCustomMaterialTypeExt");
                OnNewCustomMaterialTypeExtChanged(value);
            }
        }

        private void OnNewCustomMaterialTypeExtChanged(string newVal)
        {
            mAddCustomMaterialTypeCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region NewCustomImageTypeExt

        public string NewCustomImageTypeExt
        {
            get { return mNewCustomImageTypeExt; }
            set
            {
                if (string.Equals(mNewCustomImageTypeExt, value))
                {
                    return;
                }

                mNewCustomImageTypeExt = value;
                OnPropertyChanged("NewCustomImageTypeExt");
                OnNewCustomImageTypeExtChanged(value);
            }
        }

        private void OnNewCustomImageTypeExtChanged(string newVal)
        {
            mAddCustomImageTypeCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region NewCustomVideoTypeExt

        public string NewCustomVideoTypeExt
        {
            get { return mNewCustomVideoTypeExt; }
            set
            {
                if (string.Equals(mNewCustomVideoTypeExt, value))
                {
                    return;
                }

                // Only this input also raises the changing notification before the value is
                // stored.
                OnPropertyChanging("NewCustomVideoTypeExt");
                mNewCustomVideoTypeExt = value;
                OnPropertyChanged("NewCustomVideoTypeExt");
                OnNewCustomVideoTypeExtChanged(value);
            }
        }

        private void OnNewCustomVideoTypeExtChanged(string newVal)
        {
            mAddCustomVideoTypeCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region NewCustomOtherTypeExt

        public string NewOtherTypeExt
        {
            get { return mNewOtherTypeExt; }
            set
            {
                if (string.Equals(mNewOtherTypeExt, value))
                {
                    return;
                }

                mNewOtherTypeExt = value;
                OnPropertyChanged("NewOtherTypeExt");
                OnNewOtherTypeExtChanged(value);
            }
        }

        private void OnNewOtherTypeExtChanged(string newVal)
        {
            mAddNewOtherTypeCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region AddCustomModelTypeCommand

        public ICommand AddCustomModelTypeCommand { get { return mAddCustomModelTypeCommand; } }

        /// <summary>
        /// The input is cleared only when the extension was accepted; rejected text stays in the
        /// box so the user can correct it.
        /// </summary>
        private void AddCustomModelTypeAction()
        {
            if(TryAddNewExtension(NewCustomModelTypeExt, mCustomModelTypes))
            {
                NewCustomModelTypeExt = string.Empty;
            }
        }

        /// <summary>
        /// Only the blank check happens here; normalising, length, invalid characters and
        /// duplicates are checked later in TryAddNewExtension, which rejects silently.
        /// </summary>
        private bool CanAddCustomModelType()
        {
            return !string.IsNullOrWhiteSpace(mNewCustomModelTypeExt);
        }

        #endregion

        #region AddMaterialTypeCommand

        public ICommand AddCustomMaterialTypeCommand { get { return mAddCustomMaterialTypeCommand; } }

        private void AddCustomMaterialTypeAction()
        {
            if (TryAddNewExtension(NewCustomMaterialTypeExt, mCustomMaterialTypes))
            {
                NewCustomMaterialTypeExt = string.Empty;
            }
        }

        private bool CanAddCustomMaterialType()
        {
            return !string.IsNullOrWhiteSpace(mNewCustomMaterialTypeExt);
        }

        #endregion

        #region AddCustomImageTypeCommand

        public ICommand AddCustomImageTypeCommand { get { return mAddCustomImageTypeCommand; } }

        private void AddCustomImageTypeAction()
        {
            if (TryAddNewExtension(NewCustomImageTypeExt, mCustomImageTypes))
            {
                NewCustomImageTypeExt = string.Empty;
            }
        }

        private bool CanAddCustomImageType()
        {
            return !string.IsNullOrWhiteSpace(mNewCustomImageTypeExt);
        }

        #endregion

        #region AddCustomVideoType

        public ICommand AddCustomVideoTypeCommand { get { return mAddCustomVideoTypeCommand; } }

        private void AddCustomVideoTypeCommandAction()
        {
            if (TryAddNewExtension(NewCustomVideoTypeExt, mCustomVideoTypes))
            {
                NewCustomVideoTypeExt = string.Empty;
            }
        }

        private bool CanAddCustomVideoType()
        {
            return !string.IsNullOrWhiteSpace(mNewCustomVideoTypeExt);
        }

        #endregion

        #region AddOtherType

        public ICommand AddNewOtherTypeCommand { get { return mAddNewOtherTypeCommand; } }

        private void AddNewOtherTypeAction()
        {
            if (TryAddNewExtension(NewOtherTypeExt, mOtherTypes))
            {
                NewOtherTypeExt = string.Empty;
            }
        }

        private bool CanAddNewOtherType()
        {
            return !string.IsNullOrWhiteSpace(mNewOtherTypeExt);
        }

        #endregion

        #region ApplyCommand

        public ICommand ApplyCommand { get { return mApplyCommand; } }

        /// <summary>
        /// Compares each category with the stored state and writes it, then reconciles enabled
        /// flags with the active extension list, and finally requests an item refresh only if some
        /// write reported a change.
        /// </summary>
        private void ApplyAction()
        {
            bool hasChanges = false;
            // Each call receives the stored custom extensions as strings and a callback that
            // writes the full new list for that item type; the callback runs only when the sets
            // differ.
            var modelChanges = CheckForAddedRemovedExt(mCustomModelTypes, mItemTypeSystem.ModelItemType.CustomExtensions.Select(e => e.Value), ext => mItemTypeSystem.SetCustomExtensions(mItemTypeSystem.ModelItemType, ext.ToFileExtensions()));
            var materialChanges = CheckForAddedRemovedExt(mCustomMaterialTypes, mItemTypeSystem.MaterialItemType.CustomExtensions.Select(e => e.Value), ext => mItemTypeSystem.SetCustomExtensions(mItemTypeSystem.MaterialItemType, ext.ToFileExtensions()));
            var imageChanges = CheckForAddedRemovedExt(mCustomImageTypes, mItemTypeSystem.ImageItemType.CustomExtensions.Select(e => e.Value), ext => mItemTypeSystem.SetCustomExtensions(mItemTypeSystem.ImageItemType, ext.ToFileExtensions()));
            var videoChanges = CheckForAddedRemovedExt(mCustomVideoTypes, mItemTypeSystem.VideoItemType.CustomExtensions.Select(e => e.Value), ext => mItemTypeSystem.SetCustomExtensions(mItemTypeSystem.VideoItemType, ext.ToFileExtensions()));
            // Other extensions are compared with OtherFileExtensions rather than a
            // CustomExtensions list, but are written through the same SetCustomExtensions call for
            // the other item type.
            var otherChanges = CheckForAddedRemovedExt(mOtherTypes, mItemTypeSystem.OtherFileExtensions, ext => mItemTypeSystem.SetCustomExtensions(mItemTypeSystem.OtherItemType, ext.ToFileExtensions()));
            // Gathers every extension dropped from any category so that CheckForEnabledDisabledExt
            // can remove it from the active list as well.
            var removedHs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            removedHs.AddRange(modelChanges.RemovedExtensions);
            removedHs.AddRange(materialChanges.RemovedExtensions);
            removedHs.AddRange(imageChanges.RemovedExtensions);
            removedHs.AddRange(videoChanges.RemovedExtensions);
            removedHs.AddRange(otherChanges.RemovedExtensions);

            // An extension that was added in any category is taken back out, so moving one between
            // categories does not disable it: removing ".xyz" from custom models and adding it to
            // other leaves ".xyz" absent from removedHs.
            removedHs.RemoveRange(modelChanges.AddedExtensions);
            removedHs.RemoveRange(materialChanges.AddedExtensions);
            removedHs.RemoveRange(imageChanges.AddedExtensions);
            removedHs.RemoveRange(videoChanges.AddedExtensions);
            removedHs.RemoveRange(otherChanges.AddedExtensions);

            // A category whose write threw returns an empty result and contributes false here.
            hasChanges |= modelChanges.HasChanges;
            hasChanges |= materialChanges.HasChanges;
            hasChanges |= imageChanges.HasChanges;
            hasChanges |= otherChanges.HasChanges;
            hasChanges |= videoChanges.HasChanges;

            // Runs after the custom extension writes so that extensions removed there can be
            // disabled in the same apply.
            hasChanges |= CheckForEnabledDisabledExt(removedHs);

            if (hasChanges)
            {
                mMessanger.SendMessage(MediatorActionMessages.RefreshItems);
            }

            // This runs after the refresh request and does not depend on hasChanges.
            ShowSuccessMessageDialog();
        }

        /// <summary>
        /// Always true, so Apply is available even when nothing was edited.
        /// </summary>
        private bool CanApply()
        {
            return true;
        }

        /// <summary>
        /// Diffs one category's view models against its stored extensions, and when they differ
        /// passes the complete current list, not the diff, to setExtensions. Example: stored {.abc,
        /// .def} and view models {.abc, .xyz} give Added {.xyz} and Removed {.def}, and
        /// setExtensions receives [.abc, .xyz].
        /// </summary>
        private AddRemoveResult CheckForAddedRemovedExt(IEnumerable<CustomFiletypeViewModelBase> viewModels, IEnumerable<string> extensions, Action<IEnumerable<String>> setExtensions)
        {
            var changes = new AddRemoveResult();

            // A case-insensitive set, so a stored ".ABC" matches a view model ".abc" and is not
            // reported as both removed and added.
            var extensionsSet = new HashSet<string>(extensions, StringComparer.OrdinalIgnoreCase);
            foreach(var otvm in viewModels)
            {
                if (!extensionsSet.Contains(otvm.Extension))
                {
                    changes.AddedExtensions.Add(otvm.Extension);
                }
            }
            // For each stored extension, viewModels is scanned again, so this part costs stored
            // count times view model count.
            foreach (var ext in extensionsSet)
            {
                if (!viewModels.Any(otvm => string.Equals(otvm.Extension, ext, StringComparison.OrdinalIgnoreCase)))
                {
                    changes.RemovedExtensions.Add(ext);
                }
            }

            // With no differences the item type system is not called at all.
            if (changes.AddedExtensions.Count > 0 || changes.RemovedExtensions.Count > 0)
            {
                try
                {
                    setExtensions(viewModels.Select(vm => vm.Extension));
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "exception while updating extensions");
                    ShowErrorMessageDialog();
                    // On failure the error is logged and shown, and an empty result is returned so
                    // this category neither counts as changed nor feeds removals into the disable
                    // step.
                    return new AddRemoveResult();
                }
            }

            return changes;
        }


        /// <summary>
        /// Builds enable and disable lists by comparing each view model's IsEnabled flag with the
        /// global file types list, adds removed extensions that are still listed, and writes the
        /// result as the active extensions. Returns true only when a write happened and succeeded;
        /// false means nothing to do or a failure that was already reported.
        /// </summary>
        private  bool CheckForEnabledDisabledExt(HashSet<string> removedTypes)
        {
            var enableExts = new List<string>();
            var disableExts = new List<string>();

            // This set is used only to decide what to enable or disable; the filter that is
            // written is built later from ActiveExtensions.
            var globalFileTypesHs = new HashSet<string>(FilesFilter.FromString(mItemTypeSystem.GlobalFileTypesList).Extensions);

            // Default lists take part here too, so switching off a built-in extension is saved
            // even though it never passes through CheckForAddedRemovedExt.
            var allVMsSources = mModelTypes
                .Concat(mCustomModelTypes)
                .Concat(mMaterialTypes)
                .Concat(mCustomMaterialTypes)
                .Concat(mImageTypes)
                .Concat(mCustomImageTypes)
                .Concat(mVideoTypes)
                .Concat(mCustomVideoTypes)
                .Concat(mOtherTypes);

            foreach (var otvm in allVMsSources)
            {
                var ext = otvm.Extension;
                // Only disagreements are collected: an enabled extension missing from the global
                // list is enabled, a disabled one present in it is disabled, and all others are
                // left as they are.
                if (otvm.IsEnabled && !globalFileTypesHs.Contains(ext))
                {
                    enableExts.Add(ext);
                }
                if (!otvm.IsEnabled && globalFileTypesHs.Contains(ext))
                {
                    disableExts.Add(ext);
                }
            }

            // Removed extensions no longer have a view model, so without this loop they would stay
            // active after their category dropped them.
            foreach (var ext in removedTypes)
            {
                if (globalFileTypesHs.Contains(ext))
                {
                    disableExts.Add(ext);
                }
            }

            if (enableExts.Count > 0 || disableExts.Count > 0)
            {
                // The new filter starts from the current active extensions, so extensions with no
                // view model on this page are kept unchanged.
                var currentFilter = FilesFilter.AddExtensionsToFilter(new FilesFilter(), mItemTypeSystem.ActiveExtensions.Select(e => e.Value));

                if (enableExts.Count > 0)
                {
                    currentFilter = FilesFilter.AddExtensionsToFilter(currentFilter, enableExts);
                }
                // Removals are applied after additions.
                if (disableExts.Count > 0)
                {
                    currentFilter = FilesFilter.RemoveExtensionsFromFilter(currentFilter, disableExts);
                }
                try
                {
                    mItemTypeSystem.SetActiveExtensions(currentFilter.Extensions.ToFileExtensions());
                }
                catch(Exception ex)
                {
                    Log.Error(ex, "exception while trying to set SettingsManager.GlobalFileTypesList setting to " + currentFilter.FilterString);
                    Analytics.TrackException(ex, "exception while trying to set SettingsManager.GlobalFileTypesList");
                    ShowErrorMessageDialog();
                    // False here keeps ApplyAction from requesting a refresh on account of this
                    // step; the custom extension writes may still have set hasChanges.
                    return false;
                }
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Called by composition with the three services; the fields the lists depend on must all
        /// be set before Initialize runs.
        /// </summary>
        [ImportingConstructor]
        public ApplicationSettingsFiletypesViewModel(IItemTypeSystem itemTypeSystem, IMessageMediator messanger, IMessageDialog messageDialog)
        {
            mItemTypeSystem = itemTypeSystem;
            mMessanger = messanger;
            mMessageDialog = messageDialog;

            // The observable collections are created by their field initializers, so they exist
            // before these views wrap them.
            mModelTypesCollectionView = new ListCollectionView(mModelTypes);
            mCustomModelTypesCollectionView = new ListCollectionView(mCustomModelTypes);
            mMaterialTypesCollectionView = new ListCollectionView(mMaterialTypes);
            mCustomMaterialTypesCollectionView = new ListCollectionView(mCustomMaterialTypes);
            mImageTypesCollectionView = new ListCollectionView(mImageTypes);
            mCustomImageTypesCollectionView = new ListCollectionView(mCustomImageTypes);
            mVideoTypesCollectionView = new ListCollectionView(mVideoTypes);
            mCustomVideoTypesCollectionView = new ListCollectionView(mCustomVideoTypes);
            mOtherTypesCollectionView = new ListCollectionView(mOtherTypes);

            // Must be created before Initialize, which fills it.
            mAllExts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Each add command's CanExecute reads its matching input field, and the input setters
            // call RaiseCanExecuteChanged to refresh it.
            mAddCustomModelTypeCommand = new DelegateCommand(AddCustomModelTypeAction, CanAddCustomModelType);
            mAddCustomMaterialTypeCommand = new DelegateCommand(AddCustomMaterialTypeAction, CanAddCustomMaterialType);
            mAddCustomImageTypeCommand = new DelegateCommand(AddCustomImageTypeAction, CanAddCustomImageType);
            mAddCustomVideoTypeCommand = new DelegateCommand(AddCustomVideoTypeCommandAction, CanAddCustomVideoType);
            mAddNewOtherTypeCommand = new DelegateCommand(AddNewOtherTypeAction, CanAddNewOtherType);

            mApplyCommand = new DelegateCommand(ApplyAction, CanApply);
            Initialize();
        }

        /// <summary>
        /// Reads the item type system once at construction; later changes made outside this page
        /// are not reflected until a new instance is created.
        /// </summary>
        private void Initialize()
        {
            var enabledExtensionsCsv = mItemTypeSystem.GlobalFileTypesList;
            // Case-insensitive, so an extension listed as ".STL" still marks the view model for
            // ".stl" as enabled.
            var enabledExts = new HashSet<string>(FilesFilter.FromString(enabledExtensionsCsv).Extensions, StringComparer.OrdinalIgnoreCase);

            var defaultModelExtensions = mItemTypeSystem.ModelItemType.DefaultExtensions.Select(e => e.Value);
            foreach(var dme in defaultModelExtensions)
            {
                // Default extensions get the plain FiletypeViewModel, which no Remove method
                // accepts, while custom and other extensions get the subclasses that can call back
                // to remove themselves.
                var vm = new FiletypeViewModel(dme, this);
                vm.IsEnabled = enabledExts.Contains(dme);
                mModelTypes.Add(vm);
            }

            var customModelExtensions = mItemTypeSystem.ModelItemType.CustomExtensions.Select(e => e.Value);
            foreach (var cme in customModelExtensions)
            {
                var vm = new CustomModelFileTypeViewModel(cme, this);
                vm.IsEnabled = enabledExts.Contains(cme);
                mCustomModelTypes.Add(vm);
            }

            var defaultMaterialExtensions = mItemTypeSystem.MaterialItemType.DefaultExtensions.Select(e => e.Value);
            foreach (var dme in defaultMaterialExtensions)
            {
                var vm = new FiletypeViewModel(dme, this);
                vm.IsEnabled = enabledExts.Contains(dme);
                mMaterialTypes.Add(vm);
            }

            var customMaterialExtensions = mItemTypeSystem.MaterialItemType.CustomExtensions.Select(e => e.Value);
            foreach (var cme in customMaterialExtensions)
            {
                var vm = new CustomMaterialFileTypeViewModel(cme, this);
                vm.IsEnabled = enabledExts.Contains(cme);
                mCustomMaterialTypes.Add(vm);
            }

            var defaultImageExtensions = mItemTypeSystem.ImageItemType.DefaultExtensions.Select(e => e.Value);
            foreach (var dme in defaultImageExtensions)
            {
                var vm = new FiletypeViewModel(dme, this);
                vm.IsEnabled = enabledExts.Contains(dme);
                mImageTypes.Add(vm);
            }

            var customImageExtensions = mItemTypeSystem.ImageItemType.CustomExtensions.Select(e => e.Value);
            foreach (var cme in customImageExtensions)
            {
                var vm = new CustomImageFileTypeViewModel(cme, this);
                vm.IsEnabled = enabledExts.Contains(cme);
                mCustomImageTypes.Add(vm);
            }

            var defaultVideoExtensions = mItemTypeSystem.VideoItemType.DefaultExtensions.Select(e => e.Value);
            foreach (var dve in defaultVideoExtensions)
            {
                var vm = new FiletypeViewModel(dve, this);
                vm.IsEnabled = enabledExts.Contains(dve);
                mVideoTypes.Add(vm);
            }

            var customVideoExtensions = mItemTypeSystem.VideoItemType.CustomExtensions.Select(e => e.Value);
            foreach (var cve in customVideoExtensions)
            {
                var vm = new CustomVideoFileTypeViewModel(cve, this);
                vm.IsEnabled = enabledExts.Contains(cve);
                mCustomVideoTypes.Add(vm);
            }

            // The extension sequences are deferred Select queries, so these AddRange calls
            // enumerate the item type system's lists a second time.
            mAllExts.AddRange(defaultModelExtensions);
            mAllExts.AddRange(customModelExtensions);
            mAllExts.AddRange(defaultMaterialExtensions);
            mAllExts.AddRange(customMaterialExtensions);
            mAllExts.AddRange(defaultImageExtensions);
            mAllExts.AddRange(customImageExtensions);
            mAllExts.AddRange(defaultVideoExtensions);
            mAllExts.AddRange(customVideoExtensions);

            // Other extensions are added to mAllExts inside the loop instead of with the block
            // above.
            var otherExtensions = mItemTypeSystem.OtherFileExtensions;
            foreach(var oe in otherExtensions)
            {
                var vm = new CustomOtherFileTypeViewModel(oe, this);
                vm.IsEnabled = enabledExts.Contains(oe);
                mOtherTypes.Add(vm);
                mAllExts.Add(oe);
            }
        }

        /// <summary>
        /// Called by a child view model; it only edits the in-memory list, and the item type system
        /// changes at the next Apply.
        /// </summary>
        internal void RemoveCustomModelFiletype(CustomModelFileTypeViewModel requestingVM)
        {
            mCustomModelTypes.Remove(requestingVM);
            OnExtensionRemoved(requestingVM);
        }

        internal void RemoveCustomMaterialFiletype(CustomMaterialFileTypeViewModel requestingVM)
        {
            mCustomMaterialTypes.Remove(requestingVM);
            OnExtensionRemoved(requestingVM);
        }

        internal void RemoveCustomImageFiletype(CustomImageFileTypeViewModel requestingVM)
        {
            mCustomImageTypes.Remove(requestingVM);
            OnExtensionRemoved(requestingVM);
        }

        internal void RemoveCustomVideoFiletype(CustomVideoFileTypeViewModel requestingVM)
        {
            mCustomVideoTypes.Remove(requestingVM);
            OnExtensionRemoved(requestingVM);
        }

        internal void RemoveOtherFiletype(CustomOtherFileTypeViewModel requestingVM)
        {
            mOtherTypes.Remove(requestingVM);
            OnExtensionRemoved(requestingVM);
        }

        private void ShowErrorMessageDialog()
        {
            mMessageDialog.ShowError("Settings could not be saved", "Continue");
        }

        private void ShowSuccessMessageDialog()
        {
            mMessageDialog.ShowInfo("Settings updated successfully", "Continue");
        }

        /// <summary>
        /// Shared tail of every Remove method: drops the extension from mAllExts so it can be added
        /// again in any category, disposes the view model that was removed, and records the removal
        /// in analytics.
        /// </summary>
        private void OnExtensionRemoved(CustomFiletypeViewModelBase requestingVM)
        {
            mAllExts.Remove(requestingVM.Extension);
            requestingVM.Dispose();
            Analytics.TrackFeature(Analytics.Features.Settings_RemoveExtension);
        }

        /// <summary>
        /// Normalises user input into an extension and adds a view model for it when valid and
        /// unused. Example: "  *.STL " trims to "STL", becomes ".stl", and is added only if no list
        /// holds ".stl". Returns false without any message for every rejection.
        /// </summary>
        private bool TryAddNewExtension<TViewModel>(string extInput, ObservableCollection<TViewModel> fileTypesViewModels)
            where TViewModel : CustomFiletypeViewModelBase
        {
            // Strips leading and then trailing characters that are neither letters nor digits by
            // reversing twice; characters in the middle stay, so "..tar.gz" becomes "tar.gz".
            var newextArr = extInput
                .SkipWhile(c => !char.IsLetterOrDigit(c))
                .Reverse()
                .SkipWhile(c => !char.IsLetterOrDigit(c))
                .Reverse().ToArray();

            // Empty results such as "***" and results longer than 30 characters are rejected.
            if (newextArr.Length < 1 || newextArr.Length > 30)
            {
                return false;
            }

            // The dot is added here and the result lowercased, so the stored form is always ".xxx"
            // in lower case.
            var newext = ("." + new string(newextArr)).ToLower();
            if (newext.DoesContainInvalidFileNameChar())
            {
                return false;
            }

            // mAllExts spans every category, so an extension already present in another list,
            // default or custom, is rejected here too.
            if (mAllExts.Contains(newext))
            {
                return false;
            }

            // An ordinal comparison is enough here only because newext is already lowercase.
            if (fileTypesViewModels.Any(otvm => string.Equals(otvm.Extension, newext)))
            {
                return false;
            }

            // TViewModel needs a public constructor taking (string, this view model), as the
            // Initialize loops use; otherwise CreateInstance throws.
            var newvm = (TViewModel)Activator.CreateInstance(typeof(TViewModel), newext, this);
            // New extensions start enabled, so Apply adds them to the active extensions unless the
            // user switches them off first.
            newvm.IsEnabled = true;
            fileTypesViewModels.Add(newvm);
            // Keeps mAllExts matching the collections so the same text is rejected next time.
            mAllExts.Add(newext);

            Analytics.TrackFeature(Analytics.Features.Settings_AddExtension);
            return true;
        }

        private string mNewCustomModelTypeExt;
        private string mNewCustomMaterialTypeExt;
        private string mNewCustomImageTypeExt;
        private string mNewCustomVideoTypeExt;
        private string mNewOtherTypeExt;

        protected readonly ObservableCollection<FiletypeViewModel> mModelTypes = new ObservableCollection<FiletypeViewModel>();
        protected readonly ListCollectionView mModelTypesCollectionView;

        protected readonly ObservableCollection<CustomModelFileTypeViewModel> mCustomModelTypes = new ObservableCollection<CustomModelFileTypeViewModel>();
        protected readonly ListCollectionView mCustomModelTypesCollectionView;

        protected readonly ObservableCollection<FiletypeViewModel> mMaterialTypes = new ObservableCollection<FiletypeViewModel>();
        protected readonly ListCollectionView mMaterialTypesCollectionView;

        protected readonly ObservableCollection<CustomMaterialFileTypeViewModel> mCustomMaterialTypes = new ObservableCollection<CustomMaterialFileTypeViewModel>();
        protected readonly ListCollectionView mCustomMaterialTypesCollectionView;

        protected readonly ObservableCollection<FiletypeViewModel> mImageTypes = new ObservableCollection<FiletypeViewModel>();
        protected readonly ListCollectionView mImageTypesCollectionView;

        protected readonly ObservableCollection<CustomImageFileTypeViewModel> mCustomImageTypes = new ObservableCollection<CustomImageFileTypeViewModel>();
        protected readonly ListCollectionView mCustomImageTypesCollectionView;

        protected readonly ObservableCollection<FiletypeViewModel> mVideoTypes = new ObservableCollection<FiletypeViewModel>();
        protected readonly ListCollectionView mVideoTypesCollectionView;

        protected readonly ObservableCollection<CustomVideoFileTypeViewModel> mCustomVideoTypes = new ObservableCollection<CustomVideoFileTypeViewModel>();
        protected readonly ListCollectionView mCustomVideoTypesCollectionView;

        protected readonly ObservableCollection<CustomOtherFileTypeViewModel> mOtherTypes = new ObservableCollection<CustomOtherFileTypeViewModel>();
        protected readonly ListCollectionView mOtherTypesCollectionView;

        /// <summary>
        /// Case-insensitive set of every extension currently shown in any list; kept up to date by
        /// Initialize, TryAddNewExtension and OnExtensionRemoved, and used to stop one extension
        /// from appearing in two lists.
        /// </summary>
        private HashSet<string> mAllExts;

        private DelegateCommand mAddCustomModelTypeCommand;
        private DelegateCommand mAddCustomMaterialTypeCommand;
        private DelegateCommand mAddCustomImageTypeCommand;
        private DelegateCommand mAddCustomVideoTypeCommand;
        private DelegateCommand mAddNewOtherTypeCommand;
        private DelegateCommand mApplyCommand;
        /// <summary>
        /// Receives the RefreshItems message that ApplyAction sends after a change.
        /// </summary>
        private readonly IMessageMediator mMessanger;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IMessageDialog mMessageDialog;
    }
}
