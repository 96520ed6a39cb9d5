/*
 * Stores and restores per-repository filter states for the item list and keeps two drop-down menu
 * items ("Save folder filters", "Apply on subfolders") in step with them. When a repository is
 * selected, its saved states, or those of an ancestor that applies them to children, are pushed
 * into the filters. The filters the user had before that are kept in a snapshot and put back on
 * leaving such repositories or at shutdown. Menu toggles save or delete the repository attribute
 * through SaveItemAttributesAction or a delete call. Two skip flags stop the handlers from
 * reacting to changes this class makes itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using sybelio;
using sybelio.Diagnostics;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.Components.RepositoryItemsFiltersStates
{
  /// <summary>
  /// Writes the filter states as a repository attribute, first asking the user to confirm when
  /// applying to subfolders would override states that subfolders already store.
  /// </summary>
  internal class SaveItemAttributesAction
  {
    private readonly IMessageDialog mMessageDialog;
    private readonly IRepositoriesManager mRepositoriesManager;
    private readonly CancellationToken mCancellation;
    private readonly SaveItemAttributesActionParams mParams;

    public SaveItemAttributesAction(IRepositoriesManager repositoriesManager, IMessageDialog messageDialog,
      CancellationToken cancellation, SaveItemAttributesActionParams prms)
    {
      mRepositoriesManager = repositoriesManager;
      mMessageDialog = messageDialog;
      mParams = prms;
      mCancellation = cancellation;
    }

    /// <summary>
    /// The descendant check and the question are only needed when applying to subfolders; without
    /// that flag the attribute is written straight away.
    /// </summary>
    public async Task ExecuteAsync()
    {
      if (mParams.ApplyOnSubfolders)
      {
        var repositoryHasFilters =
          await
            mRepositoriesManager.HasChildrenWithAttributeAsync(mParams.Repository,
              RepositoryAttributeKeys.ItemsFiltersStates, false).ConfigureAwait(false);

        // Cancellation is checked once, after the descendant lookup; once the user has answered,
        // the write goes ahead even if the token has been cancelled since.
        if (mCancellation.IsCancellationRequested)
        {
          // Operation cancelled
          return;
        }

        if (repositoryHasFilters)
        {
          var userSelection = await mMessageDialog.ShowQuestionAsync("One or more subfolders already have saved filters.\nWould you like to override using the current filtering?",
            "Override", "Cancel").ConfigureAwait(false);
          // Only a No result aborts; any other result falls through to the write below.
          if (userSelection == MessageDialogResult.No)
          {
            // User canceled the operation
            return;
          }
        }
      }

      await UpdateItemsFilterStatesAsync().ConfigureAwait(false);
    }

    private async Task UpdateItemsFilterStatesAsync()
    {
      var itemsFilterStates = new ItemsFilterStates(mParams.ApplyOnSubfolders, mParams.ItemsFiltersStates);
      var attributeValue = ItemsFilterStatesSerializer.Serialize(itemsFilterStates);
      // When applying to subfolders, the update is asked to remove the same attribute from the
      // subtree, which is what the override question warned about.
      var options = mParams.ApplyOnSubfolders ?
        RepositoryAttributeUpdateOptions.RemoveAttributeFromSubtree : RepositoryAttributeUpdateOptions.None;
      await
        mRepositoriesManager.AddOrUpdateAttributeAsync(mParams.Repository, RepositoryAttributeKeys.ItemsFiltersStates,
          attributeValue, options).ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Immutable inputs for one SaveItemAttributesAction run.
  /// </summary>
  internal class SaveItemAttributesActionParams
  {
    public IRepository Repository { get; private set; }
    public bool ApplyOnSubfolders { get; private set; }
    public IEnumerable<ItemsFilterState> ItemsFiltersStates { get; private set; }

    public SaveItemAttributesActionParams(IRepository repository, bool applyOnSubfolder,
      IEnumerable<ItemsFilterState> filterStates)
    {
      Repository = repository;
      ApplyOnSubfolders = applyOnSubfolder;
      ItemsFiltersStates = filterStates;
    }
  }

  [Export(typeof(IApplicationComponent))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  // ReSharper disable once InconsistentNaming
  internal class RepositoryItemsFiltersStatesManager : ApplicationComponentBase
  {
    private readonly IItemsFiltersManager mItemsFiltersManager;
    private readonly ICurrentStateService mCurrentStateService;
    private readonly IRepositoriesManager mRepositoriesManager;
    private readonly IMessageDialog mMessageDialog;

    private readonly IItemsDropDownMenuService mItemsDropDownMenuService;

    /// <summary>
    /// Snapshot of the filter states in effect before saved states were pushed into the filters;
    /// empty means there is nothing to restore.
    /// </summary>
    private readonly List<ItemsFilterState> mCurrentItemsFilterStates;

    private readonly MenuItem mSaveFiltersMenuItem;
    private readonly MenuItem mApplyOnSubfoldersMenuItem;
    private readonly MenuItemGroup mSettingsMenuItemGroup;

    /// <summary>
    /// Created lazily by GetToken and dropped by CancelOperations whenever the selected repository
    /// changes.
    /// </summary>
    private CancellationTokenSource mCancellationTokenSource;

    /// <summary>
    /// Set while this class calls SetStates on the filters, so OnActiveFiltersChangedEventHandler
    /// does not persist states that were only loaded.
    /// </summary>
    private bool mSkipFiltersChangedEvent;
    /// <summary>
    /// Set while this class changes the menu items' IsChecked, so the menu handlers do not start a
    /// save or a delete.
    /// </summary>
    private bool mSkipMenuItemsChangedEvent;

    /// <summary>
    /// Repository whose attribute the menu acts on: an ancestor that applies its states to
    /// children, else the selected repository itself (null when nothing is selected).
    /// </summary>
    private IRepository mItemsFiltersOwner;

    [ImportingConstructor]
    public RepositoryItemsFiltersStatesManager(IItemsFiltersManager itemsFiltersManager, ICurrentStateService currentStateService,
      IRepositoriesManager repositoriesManager, IMessageDialog messageDialog, IItemsDropDownMenuService itemsDropDownMenuService)
    {
      mMessageDialog = messageDialog;
      mItemsFiltersManager = itemsFiltersManager;
      mCurrentStateService = currentStateService;
      mRepositoriesManager = repositoriesManager;
      mItemsDropDownMenuService = itemsDropDownMenuService;

      mCurrentItemsFilterStates = new List<ItemsFilterState>();

      mSaveFiltersMenuItem = new MenuItem("Save folder filters", true, false, true);
      mSaveFiltersMenuItem.IsCheckedChanged += OnSaveFiltersMenuItemIsCheckedChangedEventHandler;

      mApplyOnSubfoldersMenuItem = new MenuItem("Apply on subfolders", true, false, true);
      mApplyOnSubfoldersMenuItem.IsCheckedChanged += OnApplyOnSubfoldersMenuItemIsCheckedChangedEventHandler;

      mSettingsMenuItemGroup = new MenuItemGroup(new[] { mSaveFiltersMenuItem, mApplyOnSubfoldersMenuItem }, false, 20);
    }

    public override AppComponentInitResult Initialize()
    {
      // Subscribes to every filter group's ActiveFiltersChanged so any filter edit can be written
      // back to the owner's saved states.
      mItemsDropDownMenuService.AddMenuItemGroup(mSettingsMenuItemGroup);

      mCurrentStateService.SelectedRepositoryChanged += OnStateServiceCurrentRepositoryChangedEventHandler;

      foreach (var pluginGroup in mItemsFiltersManager.ItemsFilters)
      {
        pluginGroup.ActiveFiltersChanged += OnActiveFiltersChangedEventHandler;
      }

      return AppComponentInitResult.Keep;
    }

    public override void BeforeShutDown()
    {
      // Puts back the filters the user had before any saved states were applied.
      RestoreCurrentItemsFiltersStates();
    }
    
    private CancellationToken GetToken()
    {
      // A fresh source is made after each CancelOperations, so calls made after a selection change
      // are not already cancelled.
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

    private void SaveItemsFiltersStatesForCurrentRepository()
    {
      var currentRepo = mItemsFiltersOwner;
      // Nothing to do when there is no owner or it already has saved states.
      if (currentRepo == null || currentRepo.HasItemsFiltersStates())
      {
        return;
      }

      var applyOnSubfolders = false;
      var states = mItemsFiltersManager.ItemsFilters.GetStates();

      // The current filters become both the snapshot and the saved value, so a later restore
      // yields the same filters the user saved.
      mCurrentItemsFilterStates.Clear();
      mCurrentItemsFilterStates.AddRange(states);

      // A fresh save always starts with applyOnSubfolders false; the second menu item changes it
      // afterwards.
      SaveItemsFilterStates(currentRepo, applyOnSubfolders, states);
    }

    private void RemoveItemsFiltersStatesForCurrentRepository()
    {
      var currentRepo = mItemsFiltersOwner;
      if (currentRepo == null || !currentRepo.HasItemsFiltersStates())
      {
        return;
      }

      // Once the saved states are deleted, the filters in use count as the user's own, so the
      // snapshot is dropped instead of restored.
      mCurrentItemsFilterStates.Clear();
      var token = GetToken();
      mRepositoriesManager.DeleteAttributeAsync(currentRepo, RepositoryAttributeKeys.ItemsFiltersStates)
        .CaptureContext(token)
        .WhenFinishes(t =>
          {
            if (t.Status == TaskStatus.Faulted)
            {
              Log.Error(t.Exception, "Error while removing saved filters");
            }
            // Runs whether the delete succeeded or faulted, so the check marks follow the
            // repository's actual state.
            SynchMenuItemsWithRepositoryFilterStates(currentRepo);
          });
    }

    private Task UpdateItemsFiltersStatesAsync(IRepository repository, ItemsFilterStates filtersStates)
    {
      return Task.Run(async () =>
        {
          // The in-memory states are set before the attribute is written, so reads from the
          // repository see the new states even while the write is pending.
          repository.SetItemsFiltersStates(filtersStates);
          var attributeValue = ItemsFilterStatesSerializer.Serialize(filtersStates);
          await mRepositoriesManager.AddOrUpdateAttributeAsync(repository, RepositoryAttributeKeys.ItemsFiltersStates,
            attributeValue, RepositoryAttributeUpdateOptions.None).ConfigureAwait(false);
        });
    }

    private void RestoreCurrentItemsFiltersStates()
    {
      // Restore the original states, but only if there is something to restore
      if (mCurrentItemsFilterStates.Any())
      {
        mSkipFiltersChangedEvent = true;
        // The finally clears the skip flag even if SetStates throws; in that case the snapshot is
        // left in place.
        try
        {
          mItemsFiltersManager.ItemsFilters.SetStates(mCurrentItemsFilterStates);
          // Clearing makes a second restore a no-op until the next snapshot is taken.
          mCurrentItemsFilterStates.Clear();
        }
        finally
        {
          mSkipFiltersChangedEvent = false;
        }
      }
    }

    private void SynchMenuItemsWithRepositoryFilterStates(IRepository repository)
    {
      mSkipMenuItemsChangedEvent = true;
      try
      {
        if (repository.HasItemsFiltersStates())
        {
          mSaveFiltersMenuItem.IsChecked = true;
          // Apply on subfolders is enabled only when the repository has saved states, since the
          // flag is stored inside those states.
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

    private void SaveItemsFilterStates(IRepository currentRepo, bool applyOnSubfolders,
      IEnumerable<ItemsFilterState> filtersStates)
    {
      var token = GetToken();
      SaveItemAttributesAction action = new SaveItemAttributesAction(mRepositoriesManager, mMessageDialog, token,
        new SaveItemAttributesActionParams(currentRepo, applyOnSubfolders, filtersStates));
      action.ExecuteAsync().CaptureContext(token).WhenFinishes(t =>
        {
          if (t.Status == TaskStatus.Faulted)
          {
            Log.Error(t.Exception, "Error while removing saved filters");
          }
          // Resyncs the menu from the repository in every outcome, including a declined override,
          // so a check mark the user set is undone if nothing was stored.
          SynchMenuItemsWithRepositoryFilterStates(currentRepo);
        });
    }

    #region Events
    private void OnSaveFiltersMenuItemIsCheckedChangedEventHandler(object sender, EventArgs e)
    {
      if (mSkipMenuItemsChangedEvent)
      {
        return;
      }

      // Checking saves the current filters for the owner; unchecking deletes its saved states.
      if (mSaveFiltersMenuItem.IsChecked)
      {
        SaveItemsFiltersStatesForCurrentRepository();
      }
      else
      {
        RemoveItemsFiltersStatesForCurrentRepository();
      }
    }

    private void OnApplyOnSubfoldersMenuItemIsCheckedChangedEventHandler(object sender, EventArgs e)
    {
      if (mSkipMenuItemsChangedEvent)
      {
        return;
      }

      var currentRepo = mItemsFiltersOwner;
      if (currentRepo != null && currentRepo.HasItemsFiltersStates())
      {
        // Rewrites the stored states unchanged with only the apply-on-children flag flipped; when
        // turning it on, the action may ask about overriding subfolders.
        var applyOnSubfolders = mApplyOnSubfoldersMenuItem.IsChecked;
        var states = currentRepo.GetItemsFiltersStates().States;

        SaveItemsFilterStates(currentRepo, applyOnSubfolders, states);
      }
    }

    private void OnActiveFiltersChangedEventHandler(object sender, EventArgs e)
    {
      if (mSkipFiltersChangedEvent)
      {
        return;
      }

      var currentRepo = mItemsFiltersOwner;
      if (currentRepo != null && currentRepo.HasItemsFiltersStates())
      {
        var currentRepoFiltersStates = currentRepo.GetItemsFiltersStates();

        // Keeps the owner's ApplyOnChildren and replaces only the states. The returned task is not
        // awaited, so a failed write is not observed here.
        var updatedItemsFilterState = new ItemsFilterStates(currentRepoFiltersStates.ApplyOnChildren,
          mItemsFiltersManager.ItemsFilters.GetStates());

        UpdateItemsFiltersStatesAsync(currentRepo, updatedItemsFilterState);
      }
    }

    private void OnStateServiceCurrentRepositoryChangedEventHandler(object sender,
      SelectedRepositoryChangedEventArgs args)
    {
      // Pending saves or deletes belong to the previous selection, so their token is cancelled
      // before the new state is worked out.
      CancelOperations();

      // Clear current state
      mItemsFiltersOwner = null;

      mSkipMenuItemsChangedEvent = true;
      try
      {
        var hasDescendantsWithFiltersStates = false;

        mSaveFiltersMenuItem.IsEnabled = true;
        mSaveFiltersMenuItem.IsChecked = false;
        mApplyOnSubfoldersMenuItem.IsEnabled = true;
        mApplyOnSubfoldersMenuItem.IsChecked = false;

        var currentRepo = args.NewValue;
        if (currentRepo != null)
        {
          // An ancestor that applies its states to children takes precedence over states saved on
          // the selected repository itself; the first match in the order Ancestors() yields wins.
          var ascendantWithFilters = currentRepo.Ancestors().FirstOrDefault(r => r.HasItemsFiltersStates() && r.GetItemsFiltersStates().ApplyOnChildren);
          if (ascendantWithFilters != null)
          {
            // Ascendant is defining states we should reflect in the UI
            mItemsFiltersOwner = ascendantWithFilters;
            hasDescendantsWithFiltersStates = true;
          }
          else if (currentRepo.HasItemsFiltersStates())
          {
            // There is no ascendant defining state, so see if current one is defining states
            mItemsFiltersOwner = currentRepo;
          }
        }

        // No saved states apply: the selected repository becomes the owner so the user can save
        // for it, and any snapshot is restored. Example: filters X, select A (saved Y) gives
        // snapshot X and filters Y; select D (saved Z) keeps snapshot X and gives filters Z;
        // select E (none) restores X.
        if (mItemsFiltersOwner == null)
        {
          // Use the currently selected repository to support the saving of state
          mItemsFiltersOwner = currentRepo;

          mSaveFiltersMenuItem.IsChecked = false;
          mApplyOnSubfoldersMenuItem.IsChecked = false;

          // Restore the original states, but only if there is something to restore
          RestoreCurrentItemsFiltersStates();
        }
        else
        {
          // Save current state if needed
          if (!mCurrentItemsFilterStates.Any())
          {
            mCurrentItemsFilterStates.AddRange(mItemsFiltersManager.ItemsFilters.GetStates());
          }

          mSaveFiltersMenuItem.IsChecked = true;
          mApplyOnSubfoldersMenuItem.IsChecked = mItemsFiltersOwner.GetItemsFiltersStates().ApplyOnChildren;

          mSkipFiltersChangedEvent = true;
          try
          {
            var savedState = mItemsFiltersOwner.GetItemsFiltersStates();
            mItemsFiltersManager.ItemsFilters.SetStates(savedState.States);
          }
          finally
          {
            mSkipFiltersChangedEvent = false;
          }
        }

        // States inherited from an ancestor cannot be changed from a child, so both items are
        // disabled while still showing the ancestor's settings.
        if (hasDescendantsWithFiltersStates)
        {
          mSaveFiltersMenuItem.IsEnabled = false;
          mApplyOnSubfoldersMenuItem.IsEnabled = false;
        }

        // Apply on subfolders has no meaning without saved states, so it is cleared and disabled
        // whenever save is unchecked.
        if (!mSaveFiltersMenuItem.IsChecked)
        {
          mApplyOnSubfoldersMenuItem.IsChecked = false;
          mApplyOnSubfoldersMenuItem.IsEnabled = false;
        }

        // The menu group is shown only while a repository is selected.
        mSettingsMenuItemGroup.IsVisible = currentRepo != null;
      }
      finally
      {
        mSkipMenuItemsChangedEvent = false;
      }
    }
    #endregion
  }
}
