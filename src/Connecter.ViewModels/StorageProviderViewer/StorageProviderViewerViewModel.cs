/*
 * Backs a WPF storage browser that lists the files and folders of one folder at a time, taken from
 * an injected storage provider folders service. The current folder is kept as a WebDirectoryPath
 * and shown as a breadcrumb string. Navigation commands, OpenFolder and refresh all end in
 * LoadItemsForCurrentFolderAsync, which refills the shared mItems list that the UI sees through a
 * sorted ListCollectionView. Other commands upload a local file, list zero-byte files and copy
 * item paths. Upload and delete events from the service trigger a reload once the dispatcher is
 * idle, and OnDispose detaches those handlers.
 */
using Connecter.IO;
using Connecter.Services;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Connecter.ViewModels.StorageProviderViewer
{
  /// <summary>
  /// Main viewmodel for storage provider viewer.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.NonShared)]
  [Connecter.Composition.ExportViewModel("StorageProviderViewerViewModel")]
  internal class StorageProviderViewerViewModel : BaseViewModel, IInitializableViewModel
  {
    #region Private constants
    /// <summary>
    /// Initialize appends the storage name in parentheses, so a storage named Backup gives "STORAGE
    /// BROWSER (Backup)".
    /// </summary>
    private const string DefaultTitle = "STORAGE BROWSER";
    #endregion
    #region Private readonly fields
    /// <summary>
    /// Backing list for Items; every entry must derive from StorageItemViewModelBase, because
    /// CopyItemPathsCommandAction casts each one and would throw otherwise.
    /// </summary>
    private readonly ObservableCollectionEx<BaseViewModel> mItems;
    /// <summary>
    /// Sorted view over mItems: mItems keeps the order items were added, while this view shows them
    /// ordered by IContainNameComparer.
    /// </summary>
    private readonly ListCollectionView mItemsCollectionView;
    #endregion
    #region Private imports
    /// <summary>
    /// Set once in the constructor from MEF imports and never reassigned, since the setters are
    /// private.
    /// </summary>
    internal IFileSystem FileSystem { get; private set; }
    internal IMessageDialog MessageDialog { get; private set; }
    internal ITextInputDialog TextInputDialog { get; private set; }
    internal IDispatcherService DispatcherService { get; private set; }
    internal IFileBrowserDialog FileBrowserDialog { get; private set; }
    internal IFolderBrowserDialog FolderBrowserDialog { get; private set; }
    internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }
    internal Connecter.Components.StorageProviderViewer.IStorageProviderFoldersService StorageProviderFoldersService { get; private set; }
    #endregion
    #region Private fields
    /// <summary>
    /// Starts empty, so the first load lists the root; mCurrentFolder starts as "Root" to match.
    /// </summary>
    private WebDirectoryPath mCurrentFolderPath = WebDirectoryPath.Empty;
    private string mTitle = DefaultTitle;
    private bool mIsLoading;
    private string mCurrentFolder = "Root";
    /// <summary>
    /// Stays null until RefreshItemsCount first runs.
    /// </summary>
    private string mFolderCountText;
    #endregion

    #region Public properties
    // Properties
    public string Title
    {
      get { return mTitle; }
      set
      {
        // Ordinal comparison; the change notification is raised only when the text actually
        // differs, which also applies to the other setters below.
        if (string.Equals(mTitle, value)) return;
        mTitle = value;
        OnPropertyChanged(nameof(Title));
      }
    }

    public System.ComponentModel.ICollectionView Items { get { return mItemsCollectionView; } }

    public bool IsLoading
    {
      get { return mIsLoading; }
      set
      {
        if (mIsLoading == value) return;
        mIsLoading = value;
        OnPropertyChanged(nameof(IsLoading));
      }
    }

    public string CurrentFolder
    {
      get { return mCurrentFolder; }
      set
      {
        if (string.Equals(mCurrentFolder, value)) return;
        mCurrentFolder = value;
        OnPropertyChanged(nameof(CurrentFolder));
      }
    }

    public string FolderCountText
    {
      get { return mFolderCountText; }
      set
      {
        if (string.Equals(mFolderCountText, value)) return;
        mFolderCountText = value;
        OnPropertyChanged(nameof(FolderCountText));
      }
    }

    // Commands
    public DelegateCommand GoBackCommand { get; private set; }
    private void GoBackCommandAction()
    {
      // At the root there is nothing to go back to. If Parent yields null, NavigateToFolder treats
      // it as the root.
      if (mCurrentFolderPath.IsNullOrEmpty()) return;
      var newFolderPath = mCurrentFolderPath.Parent;
      NavigateToFolder(newFolderPath);
    }

    public DelegateCommand RefreshCommand { get; private set; }
    private void RefreshCommandAction()
    {
      // The returned task is not awaited; LoadItemsForCurrentFolderAsync catches its own errors
      // and reports them.
      LoadItemsForCurrentFolderAsync();
    }

    public DelegateCommand UploadFileCommand { get; private set; }
    private void UploadFileCommandAction()
    {
      UploadFile(mCurrentFolderPath);
    }

    public DelegateCommand FindZeroByteFilesCommand { get; private set; }
    private async void FindZeroByteFilesCommandAction()
    {
      // The finally block clears IsLoading on every exit, including a cancelled dialog.
      IsLoading = true;
      try
      {
        var result = await TextInputDialog.ShowDialogAsync("Enter folder (empty for root)");
        // Only Cancel stops the search; any other dialog choice goes on with the entered text.
        if (result.UserChoice == DialogUserChoice.Cancel) return;
        
        var rootFolderPath = WebDirectoryPath.Create(result.Text);
        var pathsToBrowse = new Stack<WebDirectoryPath>();
        pathsToBrowse.Push(rootFolderPath);
        // The list is cleared and the breadcrumb is reset to Root before the fetch, so the view
        // shows search results rather than a real folder.
        mItems.Clear();
        RefreshCurrentfolderPath(WebDirectoryPath.Empty);
        RefreshItemsCount();
        const GetStorageItemsOptions options = GetStorageItemsOptions.IncludeSubfolders;
        // IncludeSubfolders asks the service for items below the chosen folder as well, not just
        // its direct children.
        var files = await StorageProviderFoldersService.GetStorageItemsInFolderAsync(rootFolderPath, options);
        foreach (var item in files)
        {
          var file = item as StorageFile;
          if (file != null)
          {
            // Only files whose Size is exactly 0 are listed; folders are never added to the
            // results.
            if (file.Size == 0)
              mItems.Add(new FileViewModel(this, file));
            continue;
          }
          var folder = item as StorageFolder;
          if (folder != null)
          {
            pathsToBrowse.Push(folder.DirectoryPath);
          }
        }
        RefreshItemsCount();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error while loading items");
        PopupNotificationsQueue.PushErrorNotification("Error while loading items");
      }
      finally
      {
        IsLoading = false;
      }
    }

    public DelegateCommand CopyItemPathsCommand { get; private set; }
    private void CopyItemPathsCommandAction()
    {
      var text = new StringBuilder();
      foreach (var item in mItems)
      {
        // Each line holds one item's full storage path, in the unsorted order of mItems rather
        // than the displayed order.
        text.AppendLine(((StorageItemViewModelBase)item).StorageItem.Path.ToString());
      }

      ClipboardService.CopyStringToClipboard(text.ToString());
    }

    public DelegateCommand NavigateToFolderCommand { get; private set; }
    private async void NavigateToFolderCommandAction()
    {
      try
      {
        var result = await TextInputDialog.ShowDialogAsync("Enter path");
        // Unlike the zero-byte search, this proceeds only on an explicit Ok.
        if (result.UserChoice != DialogUserChoice.Ok) return;
        var path = WebDirectoryPath.Create(result.Text);
        NavigateToFolder(path);
      }
      catch (Exception ex)
      {
        // The error is logged on a thread-pool task and no popup is shown.
        Task.Run(() => Log.Error(ex, "Error while navigating to folder"));
      }
    }

    #endregion

    #region Constructor
    [ImportingConstructor]
    public StorageProviderViewerViewModel(IFileSystem fileSystem, IMessageDialog messageDialog, ITextInputDialog textInputDialog, IDispatcherService dispatcherService, IFileBrowserDialog fileBrowserDialog, IFolderBrowserDialog folderBrowserDialog, IPopupNotificationsQueue popupNotificationsQueue, Connecter.Components.StorageProviderViewer.IStorageProviderFoldersService storageProviderFoldersService)
    {
      #region Resolve imports
      FileSystem = fileSystem;
      MessageDialog = messageDialog;
      TextInputDialog = textInputDialog;
      DispatcherService = dispatcherService;
      FileBrowserDialog = fileBrowserDialog;
      FolderBrowserDialog = folderBrowserDialog;
      PopupNotificationsQueue = popupNotificationsQueue;
      StorageProviderFoldersService = storageProviderFoldersService;
      #endregion
      #region Create commands
      GoBackCommand = new DelegateCommand(GoBackCommandAction);
      RefreshCommand = new DelegateCommand(RefreshCommandAction);
      UploadFileCommand = new DelegateCommand(UploadFileCommandAction);
      FindZeroByteFilesCommand = new DelegateCommand(FindZeroByteFilesCommandAction);
      CopyItemPathsCommand = new DelegateCommand(CopyItemPathsCommandAction);
      NavigateToFolderCommand = new DelegateCommand(NavigateToFolderCommandAction);
      #endregion
      #region Create collections
      // The collections are created before the event subscriptions below, so a handler never finds
      // mItems unset.
      mItems = new ObservableCollectionEx<BaseViewModel>();
      mItemsCollectionView = new ListCollectionView(mItems);
      mItemsCollectionView.CustomSort = IContainNameComparer.Instance;
      #endregion

      // The service keeps a reference to this instance through these handlers until OnDispose
      // removes them.
      StorageProviderFoldersService.FileUploaded += OnFileUploadedEventHandler;
      StorageProviderFoldersService.StorageItemDeleted += OnStorageItemDeletedEventHandler;
    }
    #endregion

    #region Public methods
    public async void Initialize()
    {
      try
      {
        await LoadItemsForCurrentFolderAsync();
      }
      finally
      {
        // Runs in finally so the title is set even if the initial load throws.
        Title = string.Format("{0} ({1})", DefaultTitle, StorageProviderFoldersService.StorageName);
      }
    }
    #endregion

    #region Internal methods
    internal void OpenFolder(StorageFolder storageFolder)
    {
      // Updates the path and breadcrumb first, because the load reads mCurrentFolderPath.
      RefreshCurrentfolderPath(storageFolder.DirectoryPath);
      LoadItemsForCurrentFolderAsync();
    }

    internal async void UploadFile(WebDirectoryPath webDirectoryPath)
    {
      try
      {
        // ConfigureAwait(false) lets the code after each await run on a thread-pool thread instead
        // of the UI thread.
        var selectedPath = await FileBrowserDialog.BrowseForFileAsync().ConfigureAwait(false);
        if (selectedPath.IsNullOrEmpty()) return;

        PopupNotificationsQueue.PushNotification("Uploading file started");
        using (var fileStream = FileSystem.OpenFileStreamForReading(selectedPath))
        {
          // The remote file keeps the local file name inside the target folder; uploading
          // C:\tmp\a.txt to folder docs targets docs/a.txt.
          var remoteFilePath = webDirectoryPath.GetFilePath(selectedPath.FileName);
          // The local stream stays open until the upload completes and is disposed when the using
          // block ends. The list is not reloaded here; that happens through the FileUploaded
          // event.
          await StorageProviderFoldersService.UploadFileAsync(remoteFilePath, fileStream).ConfigureAwait(false);
        }
        PopupNotificationsQueue.PushNotification("Uploading file successful");
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error while uploading file");
        PopupNotificationsQueue.PushErrorNotification("Uploading file failed");
      }
    }
    #endregion

    #region Private methods
    private void NavigateToFolder(WebDirectoryPath newFolderPath)
    {
      // A null path is mapped to Empty so RefreshCurrentfolderPath always receives a path.
      if (newFolderPath == null) newFolderPath = WebDirectoryPath.Empty;
      RefreshCurrentfolderPath(newFolderPath);
      LoadItemsForCurrentFolderAsync();
    }

    private async Task LoadItemsForCurrentFolderAsync()
    {
      IsLoading = true;
      try
      {
        // GetStorageItemsOptions.None fetches only the direct children of the current folder.
        var items = await StorageProviderFoldersService.GetStorageItemsInFolderAsync(mCurrentFolderPath, GetStorageItemsOptions.None);
        // Cleared only after the fetch succeeds, so a failed load leaves the previous listing
        // visible.
        mItems.Clear();
        foreach (var item in items)
        {
          // Items that are neither StorageFile nor StorageFolder are skipped.
          var file = item as StorageFile;
          if (file != null)
          {
            mItems.Add(new FileViewModel(this, file));
            continue;
          }
          var folder = item as StorageFolder;
          if (folder != null)
          {
            mItems.Add(new FolderViewModel(this, folder));
          }
        }
        RefreshItemsCount();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error while loading folders");
        PopupNotificationsQueue.PushErrorNotification("Error while loading items");
      }
      finally
      {
        IsLoading = false;
      }
    }

    private void RefreshItemsCount()
    {
      // For example, 12 entries give "Items Count: 12".
      FolderCountText = string.Format("Items Count: {0}", mItems.Count);
    }

    private void RefreshCurrentfolderPath(WebDirectoryPath path)
    {
      mCurrentFolderPath = path;
      if (mCurrentFolderPath.IsNullOrEmpty())
      {
        CurrentFolder = "Root";
        return;
      }
      var pathBuilder = new StringBuilder();
      // Builds a breadcrumb from each level's name. If AncestorsAndSelf yields docs then reports,
      // the builder holds "docs / reports / ", and removing the last 3 characters leaves "docs /
      // reports".
      foreach (var directoryPath in mCurrentFolderPath.AncestorsAndSelf())
      {
        pathBuilder.AppendFormat("{0} / ", directoryPath.Name);
      }
      pathBuilder.RemoveLastChars(3);
      CurrentFolder = pathBuilder.ToString();
    }

    #endregion

    #region Event handlers
    private void OnFileUploadedEventHandler(object sender, SingleValueEventArgs<WebFilePath> e)
    {
      // The refresh is deferred until the application is idle, and it is skipped if this view
      // model has been disposed in the meantime.
      DispatcherService.OnApplicationIdle(() =>
      {
        if (!mIsDisposed)
          RefreshCommandAction();
      });
    }

    private void OnStorageItemDeletedEventHandler(object sender, SingleValueEventArgs<StorageItem> e)
    {
      // Same deferred reload as for uploads, so deleting an item from a row removes it from the
      // listing.
      DispatcherService.OnApplicationIdle(() =>
      {
        if (!mIsDisposed)
          RefreshCommandAction();
      });
    }
    #endregion

    protected override void OnDispose()
    {
      base.OnDispose();
      // Detaching prevents the service from calling into, or keeping alive, a disposed view model.
      StorageProviderFoldersService.FileUploaded -= OnFileUploadedEventHandler;
      StorageProviderFoldersService.StorageItemDeleted -= OnStorageItemDeletedEventHandler;
    }
  }
}
