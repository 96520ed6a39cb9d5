/*
 * Drives the gallery header: the repository, external-references, collections and tag breadcrumbs,
 * the refresh and subfolder-toggle commands, adding user files to a web product, and the sorter
 * and grouping settings. Most updates come from the current-state service. When an atomic state
 * change starts, the breadcrumbs of the old state are reset. When it completes, CurrentMode is
 * copied and one per-mode refresh routine runs. Changes to the repository selection move a
 * PropertyChanged subscription to the newly selected repository. Mediator messages drive the
 * lifecycle: stacking settings are initialized before startup completes, grouping and sorter are
 * restored once at full initialization, and they are saved at shutdown.
 */
namespace Connecter.ViewModels
{
  using INavigationManager = Connecter.Components.Navigation.INavigationManager; // the one 005 NavigationManager exports
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.ComponentModel.Composition;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows.Input;
  using System.Windows.Threading;
  using Connecter.Components.ManageExternalFiles;
  using Connecter.Components.Navigation;
  using Composition;
  using sybelio.ComponentModel;
  using sybelio.Diagnostics;
  using sybelio.IO;
  using sybelio.Linq;
  using sybelio.Presentation.WPF.Commands;
  using IO;
  using Messaging;
  using Model;
  using Model.BusinessObjects;
  using Model.BusinessObjects.WebProducts;
  using Model.Web;
  using Services;
  using UI;
  using ViewModels.Gallery.Navigation;
  using ViewModels.Items;

  /// <summary>
  /// The Shared creation policy makes MEF hand the same instance to every importer in the
  /// container, so the constructor's event and message subscriptions are made once per container.
  /// </summary>
  [ExportViewModel("GalleryHeaderViewModel")]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal class GalleryHeaderViewModel : BaseViewModel
  {
    private readonly IDispatcherService mDispatcher;
    private readonly IIconsProvider mTagIconProvider;
    private readonly IMessageMediator mMessageMediator;
    private readonly ISettingsManager mSettingsManager;
    private readonly IFileBrowserDialog mFileBrowserDialog;
    private readonly ICurrentStateService mCurrentStateService;
    private readonly IRepositoriesManager mRepositoriesManager;
    private readonly IDCWebProductsManager mDCWebProductsManager;
    private readonly ItemsComparer mItemsComparer;

    /// <summary>
    /// Starts empty and is filled only while the hidden-tags drop-down is open;
    /// OnIsHiddenSelectedTagsDropDownOpenedChanged sets it on open and empties it on close.
    /// </summary>
    private IEnumerable<TagBreadcrumbViewModel> mHiddenSelectedTags = Enumerable.Empty<TagBreadcrumbViewModel>();
    private ItemsSupplyType mCurrentMode;
    private string mSelectedWebProductName;
    private bool mShowToggleFilesInSubfoldersButton;
    /// <summary>
    /// Owns its TagBreadcrumbViewModel items: ResetSelectedTags disposes each one before clearing,
    /// so any other removal path must dispose items as well.
    /// </summary>
    private ObservableCollection<TagBreadcrumbViewModel> mSelectedTags;
    private bool mIsHiddenSelectedTagsDropDownOpened;
    private bool mCanRefreshItems;
    private bool mIsRefreshCommandVisible;
    private DelegateCommand mAddUserFileToWebProductCommand;
    private DelegateCommand mToggleShowFilesInSubfoldersCommand;
    private DelegateCommand mRefreshItemsCommand;

    [ImportingConstructor]
    public GalleryHeaderViewModel(
      IFileSystem fileSystem,
      IDispatcherService dispatcher,
      IIconsProvider tagIconProvider,
      IMessageMediator messageMediator,
      ISettingsManager settingsManager,
      INavigationManager navigationManager,
      ICurrentStateService currentStateService,
      IFileBrowserDialog fileBrowserDialog,
      IRepositoriesView repositoriesView,
      IRepositoriesManager repositoriesManager,
      IDCWebProductsManager dCWebProductsManager,
      IPopupNotificationsQueue popupNotificationsQueue,
      IManageExternalFilesPresenterService manageExternalFilesPresenterService,
      ItemsComparer itemsComparer)
    {
      mDispatcher = dispatcher;
      mTagIconProvider = tagIconProvider;
      mSettingsManager = settingsManager;
      mCurrentStateService = currentStateService;
      mRepositoriesManager = repositoriesManager;
      mFileBrowserDialog = fileBrowserDialog;
      mDCWebProductsManager = dCWebProductsManager;
      mMessageMediator = messageMediator;

      mCurrentStateService.IntersectTagsChanged += OnIntersectTagsChangedEventHandler;
      mCurrentStateService.SelectedRepositoryChanged += OnSelectedRepositoryChangedEventHandler;
      mCurrentStateService.TagsSelection.SelectedTagsChanged += OnSelectedTagsChangedEventHandler;
      // Started fires while the old state is still known and is used to tear down the old
      // breadcrumbs; Changed fires afterwards and builds state for the new mode.
      mCurrentStateService.CurrentAtomicStateChangeStarted += OnCurrentAtomicStateChangeStartedEventHandler;
      mCurrentStateService.CurrentAtomicStateChanged += OnCurrentAtomicStateChangedEventHandler;

      // The three breadcrumb view models are created once and reused; mode changes call
      // Reset/Show/SetRepository on them instead of replacing them.
      this.RepositoryBreadcrumbViewModel = new RepositoryBreadcrumbViewModel(dispatcher, fileSystem, repositoriesView, currentStateService, popupNotificationsQueue);
      this.ExternalReferencesBreadcrumbViewModel = new ExternalReferencesBreadcrumbViewModel(dispatcher, currentStateService, manageExternalFilesPresenterService);
      this.ItemCollectionsBreadcrumbViewModel = new ItemCollectionsBreadcrumbViewModel(dispatcher, currentStateService);

      mRefreshItemsCommand = new DelegateCommand(this.RefreshItemsAction);
      mAddUserFileToWebProductCommand = new DelegateCommand(this.AddUserFileToWebProductAction);
      mToggleShowFilesInSubfoldersCommand = new DelegateCommand(this.ToggleShowFilesInSubfoldersAction);
      mItemsComparer = itemsComparer;

      // initialize to empty collection
      mSelectedTags = new ObservableCollection<TagBreadcrumbViewModel>();

      // Handlers are keyed by message name; the fully-initialized handler unregisters itself when
      // it runs, so restoring settings happens only once.
      messageMediator.RegisterHandler("BeforeApplicationFullyInitializedMessage", OnBeforeAppInitializedMessageHandler);
      messageMediator.RegisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
      messageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnApplicationIsShuttingDownMessageHandler);

      NavigationToolbarViewModel = new NavigationToolbarViewModel(messageMediator, navigationManager, currentStateService);

      StackingSettingsViewModel = new ItemsStackingSettingsViewModel(mSettingsManager, mCurrentStateService);
      // UIState.Instance is a shared singleton; only one of its property names is acted on, in
      // OnUIStatePropertyChangedEvetnHandler.
      UIState.Instance.PropertyChanged += OnUIStatePropertyChangedEvetnHandler;
    }

    public ItemsSupplyType CurrentMode
    {
      get { return mCurrentMode; }
      private set
      {
        // Every atomic state change assigns this property, so the equality check keeps an
        // unchanged mode from raising notifications or calling OnCurrentModeChanged.
        if (mCurrentMode == value)
        {
          return;
        }

        mCurrentMode = value;
        this.OnPropertyChanged(nameof(CurrentMode));
        OnCurrentModeChanged(value);
      }
    }


    public bool HasMultipleSelectedTags
    {
      // Computed on each read rather than stored, so OnSelectedTagsChangedEventHandler raises its
      // change notification explicitly.
      get { return mCurrentStateService.TagsSelection.SelectedTagsCount > 1; }
    }

    public string SelectedWebProductName
    {
      get { return mSelectedWebProductName; }
      private set
      {
        if (string.Equals(mSelectedWebProductName, value))
        {
          return;
        }

        mSelectedWebProductName = value;
        this.OnPropertyChanged(nameof(SelectedWebProductName));
      }
    }

    public bool IsShowingFilesInSubfoldersOfSelectedRepository
    {
      // Derived from CurrentMode, and the setter discards the value, so a two-way binding cannot
      // change it. The actual switch goes through ToggleShowFilesInSubfoldersCommand, and the UI
      // learns of the new value through OnCurrentModeChanged.
      get { return mCurrentMode == ItemsSupplyType.RepositoryAndSubrepositories; }
      set { }
    }

    public bool ShowToggleFilesInSubfoldersButton
    {
      get { return mShowToggleFilesInSubfoldersButton; }
      set
      {
        if (ShowToggleFilesInSubfoldersButton == value)
        {
          return;
        }

        mShowToggleFilesInSubfoldersButton = value;
        this.OnPropertyChanged(nameof(ShowToggleFilesInSubfoldersButton));
      }
    }

    public ICollection SelectedTags
    {
      // The ObservableCollection is returned as a non-generic ICollection; bindings still receive
      // its collection-change notifications because the object itself raises them.
      get { return mSelectedTags; }
    }

    public IEnumerable<TagBreadcrumbViewModel> HiddenSelectedTags
    {
      get { return mHiddenSelectedTags; }
      // There is no equality check, so each assignment raises PropertyChanged, even when it
      // re-assigns an empty sequence.
      set
      {
        mHiddenSelectedTags = value;
        OnPropertyChanged(nameof(HiddenSelectedTags));
      }
    }

    public bool IsHiddenSelectedTagsDropDownOpened
    {
      get { return mIsHiddenSelectedTagsDropDownOpened; }
      set
      {
        if (mIsHiddenSelectedTagsDropDownOpened == value)
        {
          return;
        }

        mIsHiddenSelectedTagsDropDownOpened = value;

        this.OnPropertyChanged(nameof(IsHiddenSelectedTagsDropDownOpened));
        OnIsHiddenSelectedTagsDropDownOpenedChanged();
      }
    }

    private void OnIsHiddenSelectedTagsDropDownOpenedChanged()
    {
      if (mIsHiddenSelectedTagsDropDownOpened)
      {
        // A ToArray snapshot taken at opening: with 5 selected tags of which 2 have IsHiddenInUI
        // set, the drop-down lists those 2. Later IsHiddenInUI changes show up only after the
        // drop-down is reopened.
        HiddenSelectedTags = mSelectedTags.Where(r => r.IsHiddenInUI).ToArray();
      }
      else
      {
        HiddenSelectedTags = Enumerable.Empty<TagBreadcrumbViewModel>();
      }
    }

    public ICollectionView ItemsSorters
    {
      get { return mItemsComparer.ItemsSortersCollectionView; }
    }

    public bool GroupByTypeWhenArranging
    {
      // Backed by the UIState singleton rather than a field of this class.
      get { return UIState.Instance.GroupByTypeWhenArranging; }
      set
      {
        if (UIState.Instance.GroupByTypeWhenArranging == value)
        {
          return;
        }

        UIState.Instance.GroupByTypeWhenArranging = value;
        // The comparer is updated together with UIState so the sort grouping matches the bound
        // value. The setting is persisted only at shutdown and read back at full initialization.
        mItemsComparer.GroupByType = value;
        this.OnPropertyChanged(nameof(GroupByTypeWhenArranging));
      }
    }


    public RepositoryBreadcrumbViewModel RepositoryBreadcrumbViewModel
    {
      get;
      private set;
    }

    public ExternalReferencesBreadcrumbViewModel ExternalReferencesBreadcrumbViewModel
    {
      get;
      private set;
    }

    public ItemCollectionsBreadcrumbViewModel ItemCollectionsBreadcrumbViewModel
    {
      get;
      private set;
    }


    public bool IntersectTags
    {
      // A pass-through to the state service; its change notification comes from the
      // IntersectTagsChanged handler.
      get { return mCurrentStateService.IntersectTags; }
      set { mCurrentStateService.IntersectTags = value; }
    }

    public bool CanRefreshItems
    {
      get { return mCanRefreshItems; }
      set
      {
        if (mCanRefreshItems == value)
        {
          return;
        }

        mCanRefreshItems = value;
        this.OnPropertyChanged(nameof(CanRefreshItems));
      }
    }

    public bool IsRefreshCommandVisible
    {
      get { return mIsRefreshCommandVisible; }
      set
      {
        if (mIsRefreshCommandVisible == value)
        {
          return;
        }

        mIsRefreshCommandVisible = value;
        this.OnPropertyChanged(nameof(IsRefreshCommandVisible));
      }
    }

    public NavigationToolbarViewModel NavigationToolbarViewModel
    {
      get;
      private set;
    }

    public ItemsStackingSettingsViewModel StackingSettingsViewModel
    {
      get;
      private set;
    }

    public ICommand AddUserFileToWebProductCommand
    {
      get { return mAddUserFileToWebProductCommand; }
    }

    /// <summary>
    /// Runs as async void, so every failure of the add call is caught and logged here. The file
    /// dialog runs synchronously first. A Cancel choice, or no selected web product, ends the
    /// action before the manager is called.
    /// </summary>
    private async void AddUserFileToWebProductAction()
    {
      var options = new FileBrowserDialogOptions("select files to add")
      {
        CanSelectMultipleFiles = true
      };

      FileBrowserDialogResult browserResult = mFileBrowserDialog.ShowDialog(options);
      if (browserResult.UserChoice == DialogUserChoice.Cancel)
      {
        return;
      }

      // Read after the dialog closes, so the product selected at that moment receives the files.
      IWebProduct activeWebProduct = mCurrentStateService.SelectedWebProduct;
      if (activeWebProduct == null)
      {
        return;
      }

      try
      {
        // With ConfigureAwait(false), any continuation runs off the UI context; only logging can
        // follow, so no bound state is touched there.
        await mDCWebProductsManager.AddUserFilesToProductAsync(browserResult.FilePaths.Select(p => p.FullPath), activeWebProduct).ConfigureAwait(continueOnCapturedContext: false);
      }
      catch (Exception ex)
      {
        Log.Error(ex, "exception while adding user files to product");
      }
    }

    public ICommand ToggleShowFilesInSubfoldersCommand
    {
      get { return mToggleShowFilesInSubfoldersCommand; }
    }

    /// <summary>
    /// Reads the selected repository's current flag and calls the opposite manager method.
    /// applyOnChildren: false limits enabling to this repository. Errors are logged, because async
    /// void would otherwise lose them.
    /// </summary>
    private async void ToggleShowFilesInSubfoldersAction()
    {
      IRepository selectedRepository = mCurrentStateService.SelectedRepository;
      if (selectedRepository == null)
      {
        return;
      }

      try
      {
        if (selectedRepository.ShowFilesInSubfolders.IsEnabled)
        {
          await mRepositoriesManager.DisableShowFilesInSubfoldersAsync(selectedRepository).ConfigureAwait(false);
        }
        else
        {
          await mRepositoriesManager.EnableShowFilesInSubfoldersAsync(selectedRepository, applyOnChildren: false).ConfigureAwait(false);
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error while toggling showFilesInSubfolders option");
      }
    }

    public ICommand RefreshItemsCommand
    {
      get { return mRefreshItemsCommand; }
    }

    private void RefreshItemsAction()
    {
      // The returned task is not awaited; the message is sent and the command returns immediately.
      mMessageMediator.SendMessageAsync("RefreshItemsMessage");
    }


    /// <summary>
    /// Called on repository selection change, on any property change of the selected repository,
    /// and on atomic state changes in a repository mode. With no repository selected, the toggle
    /// and refresh are hidden and the breadcrumb is reset.
    /// </summary>
    private void RefreshRepositoryRelatedState()
    {
      // Raised unconditionally, so the command re-queries its state even when the repository is
      // unchanged.
      mToggleShowFilesInSubfoldersCommand.RaiseCanExecuteChanged();

      IRepository localRepository = mCurrentStateService.SelectedRepository;
      if (localRepository == null)
      {
        ShowToggleFilesInSubfoldersButton = false;
        CanRefreshItems = false;
        IsRefreshCommandVisible = false;
        RepositoryBreadcrumbViewModel.Reset();
        return;
      }

      // The toggle needs children and no ancestor that already pushes subfolder files down. A
      // repository with 3 children gives true, unless
      // HasParentWithShowFilesInSubfoldersAndApplyOnSubfolders returns true, in which case it
      // gives false.
      ShowToggleFilesInSubfoldersButton =
        localRepository.ChildrenCount > 0 &&
        !localRepository.HasParentWithShowFilesInSubfoldersAndApplyOnSubfolders();

      // The mode is derived here as well, so a toggled repository property switches between
      // SingleRepository and RepositoryAndSubrepositories even without an atomic state change.
      if (localRepository.ShouldIncludeChildRepositoriesWhenSupplying())
      {
        CurrentMode = ItemsSupplyType.RepositoryAndSubrepositories;
      }
      else
      {
        CurrentMode = ItemsSupplyType.SingleRepository;
      }

      CanRefreshItems = true;
      IsRefreshCommandVisible = true;

      RepositoryBreadcrumbViewModel.SetRepository(localRepository);
    }

    private void RefreshExternalReferencesRelatedState()
    {
      CanRefreshItems = true;
      IsRefreshCommandVisible = true;
      ExternalReferencesBreadcrumbViewModel.Show();
    }

    /// <summary>
    /// Collections mode turns refresh off entirely. The event args are not consulted.
    /// </summary>
    private void RefreshCollectinosRelatedState(AtomicStateChangedEventArgs e)
    {
      CanRefreshItems = false;
      IsRefreshCommandVisible = false;
      ItemCollectionsBreadcrumbViewModel.Show();
    }

    /// <summary>
    /// Rebuilds from scratch on every call: disposes the old breadcrumbs, then closes the
    /// drop-down, which also empties HiddenSelectedTags. It then adds one breadcrumb per selected
    /// tag in the selection's enumeration order. It runs both on tag-selection changes and on
    /// entering Tags mode.
    /// </summary>
    private void RefreshTagsRelatedState()
    {
      ResetSelectedTags();
      IsHiddenSelectedTagsDropDownOpened = false;

      foreach (ITag selectedTag in mCurrentStateService.TagsSelection.SelectedTags)
      {
        var breadcrumbVm = new TagBreadcrumbViewModel(mCurrentStateService.TagsSelection, mTagIconProvider, mDispatcher, mCurrentStateService, selectedTag);
        mSelectedTags.Add(breadcrumbVm);
      }
    }

    private void ResetSelectedTags()
    {
      // dispose everything
      foreach (TagBreadcrumbViewModel tagBreadcrumbViewModel in mSelectedTags)
      {
        tagBreadcrumbViewModel.Dispose();
      }

      mSelectedTags.Clear();
    }

    private void SaveLastActiveSorter()
    {
      ItemsSorterViewModelBase activeSorter = mItemsComparer.CurrentSorter;
      if (activeSorter != null)
      {
        // Only DisplayName and direction are stored, and restoring matches by DisplayName. A
        // sorter whose display name differs at the next start is therefore not found.
        mSettingsManager.LastActiveSorter = new LastActiveSorterSetting(activeSorter.DisplayName, activeSorter.IsDescending);
      }
    }

    private void RestoreLastActiveSorter()
    {
      // Three cases. If a setting exists and a sorter matches, that sorter is activated with the
      // saved direction. If a setting exists but nothing matches, no sorter is activated. If there
      // is no setting, the first ItemsSorterViewModel is activated with its default mode.
      LastActiveSorterSetting lastAtiveSorterSetting = mSettingsManager.LastActiveSorter;
      if (lastAtiveSorterSetting != null)
      {
        ItemsSorterViewModelBase lastActiveSorter = mItemsComparer.ItemsSorters.FirstOrDefault(vm => vm.DisplayName == lastAtiveSorterSetting.DisplayName);
        if (lastActiveSorter != null)
        {
          SortMode sortMode = lastAtiveSorterSetting.IsDescending ? SortMode.Descending : SortMode.Ascending;
          lastActiveSorter.Activate(sortMode);
          return;
        }
      }
      else
      {
        // First() throws InvalidOperationException when ItemsSorters contains no
        // ItemsSorterViewModel, so at least one must exist by full initialization.
        mItemsComparer.ItemsSorters.OfType<ItemsSorterViewModel>().First().Activate();
      }
    }


    private void OnBeforeAppInitializedMessageHandler()
    {
      StackingSettingsViewModel.Initialize();
    }

    private void OnApplicationFullyInitializedMessageHandler()
    {
      // Unregistered before doing any work, so a repeated message does not restore again.
      mMessageMediator.UnregisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);

      NavigationToolbarViewModel.Initialize();
      // Assigned through the property rather than to UIState directly, so the ItemsComparer
      // grouping is updated as well.
      GroupByTypeWhenArranging = mSettingsManager.GroupByTypeWhenArrangingItems;

      RestoreLastActiveSorter();
    }

    private void OnApplicationIsShuttingDownMessageHandler()
    {
      try
      {
        // All three saves share one try. If stacking settings fail to save, grouping and sorter
        // are skipped; the error is logged and shutdown proceeds.
        StackingSettingsViewModel.SaveSettings();
        mSettingsManager.GroupByTypeWhenArrangingItems = GroupByTypeWhenArranging;
        SaveLastActiveSorter();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error while saving settings");
      }
    }

    private void OnSelectedRepositoryChangedEventHandler(object sender, SelectedRepositoryChangedEventArgs e)
    {
      // The PropertyChanged subscription moves from the old repository to the new one, so only the
      // selected repository triggers refreshes. Either side may be null, meaning no selection.
      IRepository oldValue = e.OldValue;
      if (oldValue != null)
      {
        oldValue.PropertyChanged -= OnSelectedRepositoryPropertyChangedEventHandler;
      }

      IRepository newValue = e.NewValue;
      if (newValue != null)
      {
        newValue.PropertyChanged += OnSelectedRepositoryPropertyChangedEventHandler;
      }

      RefreshRepositoryRelatedState();
    }

    private void OnCurrentAtomicStateChangeStartedEventHandler(object sender, AtomicStateChangeStartedEventArgs e)
    {
      // Inspects the old state. Leaving the references view disables refresh and resets that
      // breadcrumb, and leaving a state with selected collections resets the collections
      // breadcrumb. The two checks are independent, and both can apply.
      if (e.OldAtomicState.ItemsMode == ItemsSupplyMode.ReferencesView)
      {
        CanRefreshItems = false;
        IsRefreshCommandVisible = false;
        ExternalReferencesBreadcrumbViewModel.Reset();
      }

      if (e.OldAtomicState.SelectedCollections.Any())
      {
        ItemCollectionsBreadcrumbViewModel.Reset();
      }
    }

    private void OnCurrentAtomicStateChangedEventHandler(object _, AtomicStateChangedEventArgs e)
    {
      // Copied first so that the branches below and any bindings see the new mode.
      CurrentMode = mCurrentStateService.ItemsSupplyType;

      // The branches are tested in order and the first match returns. The collections case is
      // reached only when the mode is none of the four earlier ones.
      if (CurrentMode.IsRepositoryMode())
      {
        RefreshRepositoryRelatedState();
        return;
      }

      if (CurrentMode == ItemsSupplyType.ExternalReferences)
      {
        RefreshExternalReferencesRelatedState();
        return;
      }

      if (CurrentMode == ItemsSupplyType.WebProduct)
      {
        // SelectedWebProduct is dereferenced directly, so in WebProduct mode the service must have
        // a product selected.
        SelectedWebProductName = mCurrentStateService.SelectedWebProduct.Name;
        return;
      }

      if (CurrentMode == ItemsSupplyType.Tags)
      {
        RefreshTagsRelatedState();
        return;
      }

      if (e.NewAtomicState.SelectedCollections.Any())
      {
        RefreshCollectinosRelatedState(e);
      }
    }

    private void OnIntersectTagsChangedEventHandler(object _, EventArgs e)
    {
      OnPropertyChanged(nameof(IntersectTags));
    }

    private void OnSelectedTagsChangedEventHandler(object _, SelectedTagsChangedEventArgs e)
    {
      OnPropertyChanged(nameof(HasMultipleSelectedTags));
      RefreshTagsRelatedState();
    }

    private void OnSelectedRepositoryPropertyChangedEventHandler(object _, PropertyChangedEventArgs e)
    {
      // Each repository property change queues a full refresh on the UI thread at ApplicationIdle
      // priority, after pending work of higher priority. Several rapid changes each queue their
      // own refresh.
      mDispatcher.BeginInvoke(() =>
      {
        RefreshRepositoryRelatedState();
      }, DispatcherPriority.ApplicationIdle);
    }

    private void OnCurrentModeChanged(ItemsSupplyType newvalue)
    {
      // Only the derived subfolder flag depends on the mode; the new value itself is not used.
      this.OnPropertyChanged(nameof(IsShowingFilesInSubfoldersOfSelectedRepository));
    }

    private void OnUIStatePropertyChangedEvetnHandler(object _, PropertyChangedEventArgs e)
    {
      // Of all UIState property changes, only one named like CanRefreshItems is acted on; it sends
      // the "RefreshItems" message without awaiting it.
      if (e.PropertyName == nameof(CanRefreshItems))
      {
        mMessageMediator.SendMessageAsync("RefreshItems");
      }
    }
  }
}
