/*
 * Keeps a saved copy of the items filter states per repository and loads it into the shared
 * filters when the selected repository changes. On each selection change it picks an owner
 * repository and applies that owner's saved states. The owner is the first ancestor whose saved
 * states apply to children, or else the selected repository. When no saved states apply, it
 * restores a snapshot of the states that were active before any saved ones were loaded. Two
 * checkable menu items save or delete the owner's states and toggle whether they apply to
 * subfolders, and live filter edits are written back to the owner. Two skip flags stop the class's
 * own changes to the filters and menu items from re-entering its handlers, and one cancellation
 * source is replaced on each selection change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.Extensibility;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.Model.Components.RepositoryItemsFiltersStates
{
    /// <summary>
    /// A non-shared MEF part exported as an application component; its menu group and event
    /// subscriptions are set up in Initialize, not in the constructor.
    /// </summary>
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class RepositoryItemsFiltersStatesManager : ApplicationComponentBase
    {
        readonly IItemsFiltersManager mItemsFiltersManager;
        readonly ICurrentStateService mCurrentStateService;
        readonly IRepositoriesManager mRepositoriesManager;
        readonly IMessageDialog mMessageDialog;
        readonly IItemsDropDownMenuService mItemsDropDownMenuService;
        /// <summary>
        /// Snapshot of the filter states that were active before a repository's saved states were
        /// loaded; an empty list means no snapshot is held, and RestoreCurrentItemsFiltersStates
        /// writes it back and then clears it.
        /// </summary>
        readonly List<ItemsFilterState> mCurrentItemsFilterStates;
        readonly MenuItem mSaveFiltersMenuItem;
        readonly MenuItem mApplyOnSubfoldersMenuItem;
        readonly MenuItemGroup mSettingsMenuItemGroup;

        /// <summary>
        /// Created lazily by GetToken, then cancelled, disposed and set to null by
        /// CancelOperations, so each save or delete started after a selection change gets a token
        /// from a fresh source.
        /// </summary>
        CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// Set while this class itself calls SetStates on the filters, so
        /// OnActiveFiltersChangedEventHandler does not store those changes in a repository.
        /// </summary>
        bool mSkipFiltersChangedEvent;
        /// <summary>
        /// Set while this class assigns IsChecked or IsEnabled on its own menu items, so the
        /// IsCheckedChanged handlers do not save or delete states in response.
        /// </summary>
        bool mSkipMenuItemsChangedEvent;
        /// <summary>
        /// Repository whose saved states drive the filters or, when none apply, the selected
        /// repository itself; null when no repository (the root) is selected.
        /// </summary>
        Repository mItemsFiltersOwner;

        [ImportingConstructor]
        public RepositoryItemsFiltersStatesManager(IItemsFiltersManager itemsFiltersManager,
                                                   ICurrentStateService currentStateService,
                                                   IRepositoriesManager repositoriesManager,
                                                   IMessageDialog messageDialog,
                                                   IItemsDropDownMenuService itemsDropDownMenuService)
        {
            mMessageDialog = messageDialog;
            mItemsFiltersManager = itemsFiltersManager;
            mCurrentStateService = currentStateService;
            mRepositoriesManager = repositoriesManager;
            mItemsDropDownMenuService = itemsDropDownMenuService;
            mCurrentItemsFilterStates = new List<ItemsFilterState>();

            mSaveFiltersMenuItem = new MenuItem("Save folder filters",
                                                enabled: true,
                                                isChecked: false,
                                                isCheckable: true);
            mSaveFiltersMenuItem.IsCheckedChanged += OnSaveFiltersMenuItemIsCheckedChangedEventHandler;

            mApplyOnSubfoldersMenuItem = new MenuItem("Apply on subfolders",
                                                      enabled: true,
                                                      isChecked: false,
                                                      isCheckable: true);
            mApplyOnSubfoldersMenuItem.IsCheckedChanged += OnApplyOnSubfoldersMenuItemIsCheckedChangedEventHandler;

            // The group starts hidden; the selection handler shows it only while a repository is
            // selected.
            mSettingsMenuItemGroup = new MenuItemGroup(new MenuItem[] { mSaveFiltersMenuItem, mApplyOnSubfoldersMenuItem },
                                                       isVisible: false,
                                                       priority: 20);
        }

        /// <summary>
        /// Adds the menu group, then subscribes to selection changes and to ActiveFiltersChanged on
        /// every filter group present in ItemsFilters at this point.
        /// </summary>
        public override AppComponentInitResult Initialize()
        {
            mItemsDropDownMenuService.AddMenuItemGroup(mSettingsMenuItemGroup);
            mCurrentStateService.SelectedRepositoryChanged += OnStateServiceCurrentRepositoryChangedEventHandler;

            foreach (IItemsFiltersPluginGroup filter in mItemsFiltersManager.ItemsFilters)
            {
                filter.ActiveFiltersChanged += OnActiveFiltersChangedEventHandler;
            }

            return AppComponentInitResult.Success;
        }

        public override void BeforeShutDown()
        {
            // Loads the pre-owner snapshot back into the filters, if one is held, so a
            // repository's saved states are not left active at shutdown.
            RestoreCurrentItemsFiltersStates();
        }

        private CancellationToken GetToken()
        {
            if (mCancellationTokenSource == null)
            {
                mCancellationTokenSource = new CancellationTokenSource();
            }

            return mCancellationTokenSource.Token;
        }

        private void CancelOperations()
        {
            if (mCancellationTokenSource != null)
            {
                mCancellationTokenSource.Cancel();
                mCancellationTokenSource.Dispose();
                mCancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Acts only when the owner has no saved states yet. It first snapshots the current filter
        /// states so they can be restored when a repository without saved states is selected. It
        /// then saves those same states with apply-on-subfolders turned off.
        /// </summary>
        private void SaveItemsFiltersStatesForCurrentRepository()
        {
            var currentRepo = mItemsFiltersOwner;

            //if current repository contains save filters state do nothing
            if (currentRepo == null || currentRepo.HasItemsFiltersStates())
            {
                return;
            }

            var applyOnSubfolders = false;
            var filtersStates = mItemsFiltersManager.ItemsFilters.GetStates();
            mCurrentItemsFilterStates.Clear(); //force clearing the current states
            mCurrentItemsFilterStates.AddRange(filtersStates);

            SaveItemsFilterStates(currentRepo, applyOnSubfolders, filtersStates);
        }

        /// <summary>
        /// Acts only when the owner has saved states. The snapshot is dropped because the live
        /// filters keep their current values. After the attribute delete finishes, faulted or not,
        /// the menu items are re-synced from whatever states the repository then reports.
        /// </summary>
        private void RemoveItemsFiltersStatesForCurrentRepository()
        {
            var currentRepo = mItemsFiltersOwner;

            //if current repository does not contain items filter states then do nothing
            if (currentRepo == null || !currentRepo.HasItemsFiltersStates())
            {
                return;
            }

            mCurrentItemsFilterStates.Clear(); //force clearing the current states

            // The token comes from the same source that CancelOperations cancels on every
            // selection change.
            var token = GetToken();
            mRepositoriesManager.DeleteAttributeAsync(currentRepo,
                                                      RepositoryAttributeKeys.ItemsFiltersStates)
                                .CaptureContext(token)
                .WhenFinishes(
                t =>
                {
                    if (t.Status == TaskStatus.Faulted)
                    {
                        Log.Error(t.Exception, "Error while removing saved filters");
                    }

                    SynchMenuItemsWithRepositoryFilterStates(currentRepo);
                });
        }

        /// <summary>
        /// Runs on a thread-pool thread. It updates the repository's in-memory states first, then
        /// serializes them and stores them as the ItemsFiltersStates attribute.
        /// </summary>
        private Task UpdateItemsFiltersStatesAsync(Repository repository, ItemsFilterStates filtersStates)
        {
            return Task.Run(async () =>
                                  {
                                      repository.SetItemsFiltersStates(filtersStates);
                                      var serializedFiltersStates = ItemsFilterStatesSerializer.Serialize(filtersStates);

                                      await mRepositoriesManager.AddOrUpdateAttributeAsync(repository,
                                                                                           RepositoryAttributeKeys.ItemsFiltersStates,
                                                                                           serializedFiltersStates)
                                                                                           .ConfigureAwait(false);
                                  });
        }

        /// <summary>
        /// Loads the snapshot back under the filters skip flag, so the restore is not written into
        /// any repository. It then clears the snapshot so it is applied once. Does nothing when no
        /// snapshot is held.
        /// </summary>
        private void RestoreCurrentItemsFiltersStates()
        {
            if (mCurrentItemsFilterStates.Any())
            {
                mSkipFiltersChangedEvent = true;
                try
                {
                    mItemsFiltersManager.ItemsFilters.SetStates(mCurrentItemsFilterStates);
                    mCurrentItemsFilterStates.Clear();
                }
                finally
                {
                    mSkipFiltersChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Sets the menu items from the repository's current saved states under the menu skip flag.
        /// With states, Save is checked and Apply on subfolders mirrors ApplyOnChildren and is
        /// enabled. Without states, both are unchecked and Apply on subfolders is disabled.
        /// </summary>
        private void SynchMenuItemsWithRepositoryFilterStates(Repository repository)
        {
            mSkipMenuItemsChangedEvent = true;
            try
            {
                if (repository.HasItemsFiltersStates())
                {
                    mSaveFiltersMenuItem.IsChecked = true;
                    mApplyOnSubfoldersMenuItem.IsChecked = repository.GetItemsFiltersStates().ApplyOnChildren;
                    mApplyOnSubfoldersMenuItem.IsEnabled = true;
                }
                else
                {
                    mSaveFiltersMenuItem.IsChecked = false;
                    mApplyOnSubfoldersMenuItem.IsChecked = false;
                    mApplyOnSubfoldersMenuItem.IsEnabled = false;
                }
            }
            finally
            {
                mSkipMenuItemsChangedEvent = false;
            }
        }

        /// <summary>
        /// Builds a SaveItemAttributesAction from the repository, the flag and the states, and runs
        /// it. Once it finishes, it logs any fault and re-syncs the menu items from the repository,
        /// so the check marks match what the repository then holds.
        /// </summary>
        private void SaveItemsFilterStates(Repository currentRepo, bool applyOnSubfolders, IEnumerable<ItemsFilterState> filtersStates)
        {
            var token = GetToken();

            var saveItemsFiltersAttributeAction = new SaveItemAttributesAction(mRepositoriesManager,
                                                                               mMessageDialog,
                                                                               token,
                                                                               new SaveItemAttributesActionParams(currentRepo,
                                                                                                                  applyOnSubfolders,
                                                                                                                  filtersStates));
            saveItemsFiltersAttributeAction.ExecuteAsync()
                                           .CaptureContext(token)
                .WhenFinishes(
                    t =>
                    {
                        if (t.Status == TaskStatus.Faulted)
                        {
                            Log.Error(t.Exception, "Error while removing saved filters");
                        }

                        SynchMenuItemsWithRepositoryFilterStates(currentRepo);
                    });
        }

        #region Event handlers
        /// <summary>
        /// The user toggled Save folder filters: checking it saves the current filter states for
        /// the owner, and unchecking it deletes the owner's saved states.
        /// </summary>
        private void OnSaveFiltersMenuItemIsCheckedChangedEventHandler(object sender, EventArgs e)
        {
            if (mSkipMenuItemsChangedEvent)
            {
                return;
            }

            if (mSaveFiltersMenuItem.IsChecked)
            {
                SaveItemsFiltersStatesForCurrentRepository();
            }
            else
            {
                RemoveItemsFiltersStatesForCurrentRepository();
            }
        }

        /// <summary>
        /// Saves the owner's existing states again with the new apply-on-subfolders value; ignored
        /// when the owner has no saved states.
        /// </summary>
        private void OnApplyOnSubfoldersMenuItemIsCheckedChangedEventHandler(object sender, EventArgs e)
        {
            if (mSkipMenuItemsChangedEvent)
            {
                return;
            }

            var currentItemsFiltersOwner = mItemsFiltersOwner;
            if (currentItemsFiltersOwner != null && currentItemsFiltersOwner.HasItemsFiltersStates())
            {
                var applyOnSubfolders = mApplyOnSubfoldersMenuItem.IsChecked;
                var filtersStates = currentItemsFiltersOwner.GetItemsFiltersStates().States;
                SaveItemsFilterStates(currentItemsFiltersOwner, applyOnSubfolders, filtersStates);
            }
        }

        /// <summary>
        /// Writes user edits to the filters into the owner's saved states, keeping its
        /// ApplyOnChildren flag; when the owner has no saved states, the edit only changes the live
        /// filters.
        /// </summary>
        private void OnActiveFiltersChangedEventHandler(object sender, EventArgs e)
        {
            if (mSkipFiltersChangedEvent)
            {
                return;
            }

            var currentItemsFiltersOwner = mItemsFiltersOwner;
            if (currentItemsFiltersOwner != null && currentItemsFiltersOwner.HasItemsFiltersStates())
            {
                var currentFiltersStates = currentItemsFiltersOwner.GetItemsFiltersStates();
                var updatedFiltersStates = new ItemsFilterStates(currentFiltersStates.ApplyOnChildren, mItemsFiltersManager.ItemsFilters.GetStates());
                UpdateItemsFiltersStatesAsync(currentItemsFiltersOwner, updatedFiltersStates);
            }
        }

        /// <summary>
        /// Recomputes the owner and the menu state for the newly selected repository, first
        /// cancelling the source whose tokens earlier saves and deletes received. Example:
        /// selecting B under A, where A's states apply to children, makes A the owner, loads A's
        /// states and disables both items. Selecting C, which has its own states and no such
        /// ancestor, makes C the owner with both items enabled. Selecting D, with neither, makes D
        /// the owner and restores the snapshot.
        /// </summary>
        private void OnStateServiceCurrentRepositoryChangedEventHandler(object sender, SelectedRepositoryChangedEventArgs args)
        {
            CancelOperations();
            mItemsFiltersOwner = null;
            mSkipMenuItemsChangedEvent = true;
            try
            {
                var foundAncestor = false;
                mSaveFiltersMenuItem.IsEnabled = true;
                mSaveFiltersMenuItem.IsChecked = false;
                mApplyOnSubfoldersMenuItem.IsEnabled = true;
                mApplyOnSubfoldersMenuItem.IsChecked = false;

                var currentRepo = args.NewValue as Repository;
                if (currentRepo != null) //if is not the root node 
                {
                    // Takes the first ancestor, in the order Ancestors() yields them, whose saved
                    // states apply to children; such an ancestor wins over the selected
                    // repository's own states.
                    var ancestorWithFiltersState = currentRepo.Ancestors()
                        .Cast<Repository>()
                        .FirstOrDefault(r => r.HasItemsFiltersStates() && r.GetItemsFiltersStates().ApplyOnChildren);
                    if (ancestorWithFiltersState != null)
                    {
                        mItemsFiltersOwner = ancestorWithFiltersState;
                        foundAncestor = true;
                    }
                    else if (currentRepo.HasItemsFiltersStates())
                    {
                        mItemsFiltersOwner = currentRepo;
                    }
                }

                // No saved states apply here: the selected repository becomes the owner so that
                // Save can store states for it, and the filters go back to the snapshot.
                if (mItemsFiltersOwner == null)
                {
                    mItemsFiltersOwner = currentRepo;
                    mSaveFiltersMenuItem.IsChecked = false;
                    mApplyOnSubfoldersMenuItem.IsChecked = false;

                    RestoreCurrentItemsFiltersStates();
                }
                else
                {
                    // Takes a snapshot only if none is held, so moving between two repositories
                    // with saved states keeps the states from before the first one.
                    if (!mCurrentItemsFilterStates.Any())
                    {
                        mCurrentItemsFilterStates.AddRange(mItemsFiltersManager.ItemsFilters.GetStates());
                    }

                    mSaveFiltersMenuItem.IsChecked = true;
                    mApplyOnSubfoldersMenuItem.IsChecked = mItemsFiltersOwner.GetItemsFiltersStates().ApplyOnChildren;

                    // Loading the owner's states can raise ActiveFiltersChanged; the skip flag
                    // keeps that from being written back into the owner.
                    mSkipFiltersChangedEvent = true;
                    try
                    {
                        var filtersStates = mItemsFiltersOwner.GetItemsFiltersStates();
                        mItemsFiltersManager.ItemsFilters.SetStates(filtersStates.States);
                    }
                    finally
                    {
                        mSkipFiltersChangedEvent = false;
                    }
                }

                // Inherited states come from an ancestor, so their Save and Apply toggles are
                // offered only while that ancestor is selected.
                if (foundAncestor)
                {
                    mSaveFiltersMenuItem.IsEnabled = false;
                    mApplyOnSubfoldersMenuItem.IsEnabled = false;
                }

                // Apply on subfolders is offered only while Save is checked; otherwise it is
                // cleared and disabled.
                if (!mSaveFiltersMenuItem.IsChecked)
                {
                    mApplyOnSubfoldersMenuItem.IsChecked = false;
                    mApplyOnSubfoldersMenuItem.IsEnabled = false;
                }

                mSettingsMenuItemGroup.IsVisible = currentRepo != null;
            }
            finally
            {
                mSkipMenuItemsChangedEvent = false;
            }
        }
        #endregion Event handlers
    }
}
