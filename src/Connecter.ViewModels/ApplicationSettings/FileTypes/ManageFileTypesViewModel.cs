/*
 * Lets the user edit which file extensions belong to each known item type and which extensions are
 * active, and saves both. The constructor fills an observable list with one ItemTypeViewModel per
 * item type except the unknown type, and exposes that list through a ListCollectionView. Each row
 * gets this view model and a set of the currently active extensions. ApplyChanges first tells each
 * row to commit its extension edits and gathers the extensions they dropped. It then compares
 * every entry's enabled flag, plus those dropped extensions, against the item type system's active
 * set and saves a new set if the two differ. HasChanges runs the same comparison without saving,
 * and window closing uses it to offer to apply pending edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using Connecter.Composition;
using sybelio.Diagnostics;
using Connecter.Model;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;
using sybelio.Presentation.WPF.Commands;
using Connecter.Messaging;
using Connecter.IO;
using Connecter.Services;
using System.Windows.Controls;

namespace Connecter.ViewModels.ApplicationSettings.FileTypes
{
    [ExportViewModel("ManageFileTypesViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ManageFileTypesViewModel : WindowAwareViewModelBase
    {
        readonly IMessageDialog mMessageDialog;

        readonly IItemTypeSystem mItemTypeSystem;
        readonly IMessageMediator mMessangeMediator;
        readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        
        protected readonly ObservableCollection<ItemTypeViewModel> mItemTypes;
        /// <summary>
        /// A view over mItemTypes; because the view tracks the ObservableCollection, rows added to
        /// the collection appear through ItemTypes with no extra step.
        /// </summary>
        protected readonly ListCollectionView mMItemTypesCollectionView;

        internal HashSet<FileExtension> AllExtensions { get; private set; }

        public ICollectionView ItemTypes
        {
            get { return mMItemTypesCollectionView; }
        }

        public IEnumerable<ViewModelCommandGroup> HeaderCommandGroups { get; private set; }

        [ImportingConstructor]
        public ManageFileTypesViewModel(IMessageDialog messageDialog,
                                        IItemTypeSystem itemTypeSystem,
                                        IMessageMediator messageMediator,
                                        IPopupNotificationsQueue popupNotificationsQueue)
        {
            mMessageDialog = messageDialog;

            mItemTypeSystem = itemTypeSystem;
            mMessangeMediator = messageMediator;
            mPopupNotificationsQueue = popupNotificationsQueue;

            mItemTypes = new ObservableCollection<ItemTypeViewModel>();
            mMItemTypesCollectionView = new ListCollectionView(mItemTypes);

            // Two header groups, each holding one command that calls ApplyChanges or
            // ResetToDefaults, with an icon given by a geometry resource key.
            HeaderCommandGroups = new[]
            {
                new ViewModelCommandGroup(new ViewModelCommand("APPLY CHANGES", ApplyChanges, true)
                {
                    IconConfiguration = new IconConfiguration("CheckmarkIconGeometry")
                }),

                new ViewModelCommandGroup(new ViewModelCommand("RESET TO DEFAULT", ResetToDefaults, true)
                {
                    IconConfiguration = new IconConfiguration("BackButtonIconGeometry")
                })
            };

            AllExtensions = new HashSet<FileExtension>();

            // Runs last because it fills mItemTypes and refreshes HeaderCommandGroups, and both
            // are created above.
            Initialize();
        }

        public override bool OnWindowClosing()
        {
            // Asks only when something differs. Whatever the answer, the method returns true; any
            // answer other than Yes leaves the edits unapplied.
            if (HasChanges())
            {
                var result = mMessageDialog.ShowQuestionWithWarning("You have unsaved changes",
                                                                    "Apply Changes", "Cancel");
                if (result == MessageDialogResult.Yes)
                {
                    ApplyChanges();
                }
            }

            return true;
        }

        private void Initialize()
        {            
            // create a hashshet of active extensions for quick access
            var enabledTypesSet = mItemTypeSystem.ActiveExtensions.ToHashSet();

            foreach (var itemType in mItemTypeSystem.ItemTypes)
            {
                // The unknown item type gets no row, so its extensions are not offered for editing
                // here.
                if(itemType != mItemTypeSystem.UnknownItemType)                    
                    mItemTypes.Add(CreateViewModel(itemType, enabledTypesSet));
            }

            // Refreshed once the rows have been added.
            foreach (var group in HeaderCommandGroups)
                group.RefreshProperties();
        }

        private void ResetToDefaults()
        {
            // Hands the reset to every row; this method itself saves nothing and sends no message.
            foreach (var item in mItemTypes)
                item.ResetToDefaults();
        }

        /// <summary>
        /// Returns true at the first row that reports its own extension changes. Only when no row
        /// does is the active set compared, which also needs every row's dropped extensions.
        /// Example: with no row edits but one currently active entry unticked, the comparison finds
        /// a removal and the method returns true.
        /// </summary>
        private bool HasChanges()
        {
            var allTypes = new HashSet<FileExtension>();

            foreach (var item in mItemTypes)
            {
                // have to check for changes in all item types,
                // so recored removed extensions into hashset
                var changes = item.GetExtensionChanges();
                if (changes.HasChanges)
                    return true;

                allTypes.AddRange(changes.RemovedExtensions);
            }

            var changeEnabledTypes = CheckForEnabledDisabledExtensions(allTypes);

            return changeEnabledTypes.HasChanges;
        }

        private void ApplyChanges()
        {
            // set local dirty flag
            bool dirty = false;
            // Gathers the extensions that rows dropped, so any of them that are still active can
            // also be removed from the active set.
            var removedTypes = new HashSet<FileExtension>(); ;

            foreach (var item in mItemTypes)
            {
                // UpdateExtensions commits the row's edits. The loop uses |= instead of stopping
                // early, so every row is committed even after a change has been found.
                var itemChanges = item.UpdateExtensions();
                removedTypes.AddRange(itemChanges.RemovedExtensions);

                // once a change is found the dirty flag will remain there
                dirty |= itemChanges.HasChanges;
            }

            // check for active extension changes
            dirty |= ApplyChangesToEnabledDisabledExtensions(removedTypes);

            // if any changes occured, then refresh items
            if (dirty)
            {
                // Sent only when a row or the active set changed; the success dialog below is
                // shown in every case.
                mMessangeMediator.SendMessage("RefreshItemsMessage");
            }

            ShowSuccessMessageDialog();
        }

        /// <summary>
        /// Returns true only when a new active set was computed and saved without an exception. A
        /// failure is logged, shown to the user and reported as false, so on its own it does not
        /// cause the refresh message.
        /// </summary>
        private bool ApplyChangesToEnabledDisabledExtensions(HashSet<FileExtension> removedTypes)
        {
            // get a list of added and removed fixed extensions
            var enabledChanges = CheckForEnabledDisabledExtensions(removedTypes);

            if (enabledChanges.HasChanges)
            {
                // save to the setting
                try
                {
                    mItemTypeSystem.SetActiveExtensions(enabledChanges.ActiveExtensions);

                    // report change to the caller
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "exception while trying to set active extensions setting to ");
                    ShowErrorMessageDialog();
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the new active set from the item type system's current one. An enabled entry that
        /// is not yet active is added, a disabled entry that is still active is removed, and any
        /// dropped extension that is still active is removed. Example: active {a, b}, entry a
        /// disabled, entry c enabled and dropped {b} give added [c], removed [a, b] and the new set
        /// {c}. With nothing added or removed it returns WithoutChanges, whose ActiveExtensions is
        /// an empty sequence, not the current set.
        /// </summary>
        private EnabledDisabledExtensionsChanges CheckForEnabledDisabledExtensions(HashSet<FileExtension> removedTypes)
        {
            var added = new List<FileExtension>();
            var removed = new List<FileExtension>();

            // create a hashshet of active extensions for quick access
            var enabledTypesSet = mItemTypeSystem.ActiveExtensions.ToHashSet();

            // A lazy query; the loop below enumerates it once and reads each row's AllTypes at
            // that moment.
            var allFileTypeEntries = mItemTypes.SelectMany(s => s.AllTypes);
            
            // loop through all types entries
            //  - if entry should be enabled then look up if it is already
            //    existing, and if not then add it
            //  - if entry should be disabled then lookup if it is existing
            //    and if yes then remove it
            foreach (var entry in allFileTypeEntries)
            {
                var fileExtension = entry.FileExtension;

                if (entry.IsEnabled)
                {
                    if (!enabledTypesSet.Contains(fileExtension))
                        added.Add(fileExtension);
                }
                else
                {
                    if (enabledTypesSet.Contains(fileExtension))
                        removed.Add(fileExtension);
                }
            }

            // Dropped extensions are removed only if they are currently active. A value queued
            // twice is harmless because the removals are applied to a HashSet.
            foreach (var removedType in removedTypes)
            {
                if (enabledTypesSet.Contains(removedType))
                    removed.Add(removedType);
            }

            // if there any added or removed entries
            // then recreate enabled entries
            if (added.Count > 0 || removed.Count > 0)
            {
                enabledTypesSet.AddRange(added);
                enabledTypesSet.RemoveRange(removed);

                return EnabledDisabledExtensionsChanges.WithChanges(enabledTypesSet);
            }

            return EnabledDisabledExtensionsChanges.WithoutChanges();
        }

        private void ShowSuccessMessageDialog()
        {
            mMessageDialog.ShowInfo("Settings updated successfully",
                                    "Continue");
        }

        private void ShowErrorMessageDialog()
        {
            mMessageDialog.ShowError("Settings could not be saved",
                                     "Continue");
        }

        /// <summary>
        /// Every row gets this view model as its parent and the same active-extensions set that
        /// Initialize built.
        /// </summary>
        ItemTypeViewModel CreateViewModel(ItemType itemType,
                                          HashSet<FileExtension> enabledTypesSet)
        {
            return new ItemTypeViewModel(this,
                                         mItemTypeSystem,
                                         mPopupNotificationsQueue,
                                         itemType, 
                                         enabledTypesSet);
        }
    }

    /// <summary>
    /// The result of comparing enabled flags with the active set. The private constructor means
    /// instances come only from the two factory methods, so HasChanges and ActiveExtensions are
    /// always set together.
    /// </summary>
    class EnabledDisabledExtensionsChanges
    {
        public static EnabledDisabledExtensionsChanges WithoutChanges()
        {
            return new EnabledDisabledExtensionsChanges()
            {
                HasChanges = false,
                ActiveExtensions = Enumerable.Empty<FileExtension>()
            };
        }

        public static EnabledDisabledExtensionsChanges WithChanges(IEnumerable<FileExtension> activeExtensions)
        {
            return new EnabledDisabledExtensionsChanges()
            {
                HasChanges = true,
                ActiveExtensions = activeExtensions
            };
        }

        public bool HasChanges { get; private set; }
        public IEnumerable<FileExtension> ActiveExtensions { get; private set; }

        private EnabledDisabledExtensionsChanges()
        {
        }
    }
}
