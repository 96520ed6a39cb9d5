/*
 * Backs a window for choosing a backup folder, running a backup and saving backup settings through
 * the injected backup manager. When the window opens, it subscribes to the manager's
 * SettingsChanged event and loads the settings. Assigning a new BackupsDirectoryFullPath starts a
 * directory status check, which then reloads the last-backup summary, so setting the path drives
 * both refreshes. Making a backup hides the window, awaits the manager and shows the window again.
 * Save-and-close unsubscribes, writes the path back into Settings, starts saving and requests
 * closing; disposal also unsubscribes.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Input;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;
using Connecter.Components.PersonalWorkspaceBackup;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Services;

namespace Connecter.ViewModels.Components.PersonalWorkspaceBackup
{
  [ExportViewModel("PersonalWorkspaceBackupViewModel")]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal class PersonalWorkspaceBackupViewModel : WindowAwareViewModelBase
  {
    #region di

    private readonly IFileSystem mFileSystem;
    private readonly IDispatcherService mDispatcherService;
    private readonly IFolderBrowserDialog mFolderBrowserDialog;

    private readonly IPersonalWorkspaceBackupManager mBackupManager;

    #endregion

    #region properties

    private bool mIsLoading;
    /// <summary>
    /// Starts as a fresh instance so Settings is non-null before loading finishes; SaveSettings
    /// dereferences it.
    /// </summary>
    private PersonalWorkspaceBackupSettings mSettigs = new PersonalWorkspaceBackupSettings();
    private string mBackupsDirectoryFullPath;
    private DirectoryStatus mBackupsDirectoryStatus;
    /// <summary>
    /// Null when the manager reports no backup for the current folder.
    /// </summary>
    private LastBackupInfo mLastBackupInfo;

    #endregion

    #region commands

    private DelegateCommand mMakeBackupCommand;
    private DelegateCommand mRestoreBackupCommand;
    private DelegateCommand mSelectBackupFolderCommand;
    private DelegateCommand mSaveAndCloseCommand;

    #endregion

    public bool IsLoading
    {
      get
      {
        return mIsLoading;
      }
      set
      {
        if (mIsLoading == value)
        {
          return;
        }

        mIsLoading = value;

        OnPropertyChanged("IsLoading");
      }
    }

    public PersonalWorkspaceBackupSettings Settings
    {
      get
      {
        return mSettigs;
      }
      private set
      {
        mSettigs = value;

        OnPropertyChanged("Settings");
      }
    }

    public string BackupsDirectoryFullPath
    {
      get
      {
        return mBackupsDirectoryFullPath;
      }
      set
      {
        // string.Equals is ordinal and null-safe, so re-assigning the same path skips both the
        // notification and the disk status check.
        if (string.Equals(mBackupsDirectoryFullPath, value))
        {
          return;
        }

        mBackupsDirectoryFullPath = value;

        OnPropertyChanged("BackupsDirectoryFullPath");
        OnBackupsDirectoryFullPathChanged();
      }
    }

    private void OnBackupsDirectoryFullPathChanged()
    {
      RefreshBackupDirectoryStatus();
    }

    public DirectoryStatus BackupsDirectoryStatus
    {
      get
      {
        return mBackupsDirectoryStatus;
      }
      set
      {
        if (mBackupsDirectoryStatus == value)
        {
          return;
        }

        mBackupsDirectoryStatus = value;

        OnPropertyChanged("BackupsDirectoryStatus");
      }
    }

    public LastBackupInfo LastBackupInfo
    {
      get
      {
        return mLastBackupInfo;
      }
      // Unlike the other setters, this one has no equality guard, so it raises PropertyChanged on
      // every assignment, including null.
      set
      {
        mLastBackupInfo = value;

        OnPropertyChanged("LastBackupInfo");
      }
    }

    public ICommand MakeBackupCommand
    {
      get
      {
        return mMakeBackupCommand;
      }
    }

    /// <summary>
    /// async void because DelegateCommand invokes it directly. The window stays hidden while the
    /// backup runs, and finally shows it again even if the backup fails.
    /// </summary>
    private async void MakeBackupAction()
    {
      RaiseHideWindowRequest();

      try
      {
        //
        // Make backup
        //

        await mBackupManager.PerformBackupAsync();

        //
        // Refresh last Backup info
        //

        RefreshLastBackupInfo();
      }
      catch (Exception e)
      {
        // On failure the error is only logged; the last-backup summary is not refreshed.
        Log.Error(e, "Error while performing backup");
      }
      finally
      {
        RaiseShowWindowRequest();
      }
    }

    public ICommand RestoreBackupCommand
    {
      get
      {
        return mRestoreBackupCommand;
      }
    }

    private void RestoreBackupAction()
    {
      // This checks the saved Settings path, not the path being edited, and it opens a web page
      // rather than calling the backup manager.
      if (Settings.BackupsDirectoryPath.IsNotNullOrEmpty())
      {
        WindowsUtils.TryOpenUrl("https://help.example/workspace-backups");
      }
    }

    public ICommand SelectBackupFolderCommand
    {
      get
      {
        return mSelectBackupFolderCommand;
      }
    }

    private async void SelectBackupFolderAction()
    {
      DirectoryPath result = await mFolderBrowserDialog.BrowseForFolderAsync("Select folder");

      // A null or empty result leaves the path unchanged. Otherwise, assigning the path triggers
      // the status and last-backup refresh.
      if (result.IsNotNullOrEmpty())
      {
        BackupsDirectoryFullPath = result.FullPath;
      }
    }

    public ICommand SaveAndCloseCommand
    {
      get
      {
        return mSaveAndCloseCommand;
      }
    }

    private void SaveAndCloseAction()
    {
      // Unhooks first so SettingsChanged no longer reaches this view model while it saves and
      // closes.
      UnhookFromEvents();

      SaveSettings();

      RaiseCloseRequest();
    }

    #region construction

    [ImportingConstructor]
    public PersonalWorkspaceBackupViewModel(
        IFileSystem fileSystem,
        IDispatcherService dispatcherService,
        IFolderBrowserDialog folderBrowserDialog,
        IPersonalWorkspaceBackupManager backupManager)
    {
      mFileSystem = fileSystem;
      mDispatcherService = dispatcherService;
      mFolderBrowserDialog = folderBrowserDialog;
      mBackupManager = backupManager;

      mMakeBackupCommand = new DelegateCommand(MakeBackupAction);
      mRestoreBackupCommand = new DelegateCommand(RestoreBackupAction);
      mSelectBackupFolderCommand = new DelegateCommand(SelectBackupFolderAction);
      mSaveAndCloseCommand = new DelegateCommand(SaveAndCloseAction);

      // The status stays None until a path is assigned.
      mBackupsDirectoryStatus = DirectoryStatus.None;
    }

    #endregion

    public override void OnWindowOpened()
    {
      base.OnWindowOpened();

      // This subscription is removed in UnhookFromEvents on save-and-close or dispose. Removing a
      // handler twice is harmless in C#.
      mBackupManager.SettingsChanged += OnBackupManagerSettingsChangedEventHandler;

      LoadSettings();
    }

    protected override void OnDispose()
    {
      base.OnDispose();

      UnhookFromEvents();
    }

    async void LoadSettings()
    {
      // IsLoading stays true for the whole fetch; finally clears it.
      IsLoading = true;

      try
      {
        await TryRefreshSettings();
      }
      finally
      {
        IsLoading = false;
      }
    }

    private void SaveSettings()
    {
      // Copies the edited path into the settings object obtained from the manager.
      Settings.BackupsDirectoryPath = BackupsDirectoryFullPath.ToDirectoryPath();

      // The save is not awaited, so RaiseCloseRequest runs before it completes.
      mBackupManager.SaveSettingsAsync(Settings);
    }

    /// <summary>
    /// Replaces Settings with the manager's copy, then assigns the path, which starts the status
    /// and last-backup chain. Exceptions are logged on a thread-pool task and never rethrown, so
    /// LoadSettings always continues.
    /// </summary>
    private async Task TryRefreshSettings()
    {
      try
      {
        //
        // Get settings
        //
        Settings = await mBackupManager.GetSettingsAsync();

        //
        // Update view
        //
        BackupsDirectoryFullPath = Settings.BackupsDirectoryPath.FullPath;
      }
      catch (Exception e)
      {
        Task.Run(() => Log.Error(e, "Error while getting settings"));
      }
    }

    /// <summary>
    /// Builds the summary strings, e.g. "Last Backup: " plus the backup file name without its
    /// extension, the formatted size and the formatted finish time.
    /// </summary>
    private async void RefreshLastBackupInfo()
    {
      try
      {
        var lastBackup = await mBackupManager.GetLastBackupAsync(BackupsDirectoryFullPath.ToDirectoryPath());

        if (lastBackup != null)
        {
          // The size is read from the file system, not from the backup record.
          long lastBackupSize = await mFileSystem.GetFileSizeAsync(lastBackup.BackupFilePath.FullPath);

          LastBackupInfo = new LastBackupInfo(
              $"Last Backup: {lastBackup.BackupFilePath.FileName.NameWithoutExtension}",
              $"Size: {FileAttributesFormatter.FormatFileSize(lastBackupSize)}",
              $"Created: {DateTimeFormatter.Format(lastBackup.BackupFinishedAt)}"
              );
        }
        else
        {
          LastBackupInfo = null;
        }
      }
      catch (Exception e)
      {
        Log.Error(e, "Error while getting last backup info");
      }
    }

    private async void RefreshBackupDirectoryStatus()
    {
      try
      {
        // An empty path yields None without touching the disk.
        if (BackupsDirectoryFullPath.IsNullOrEmpty())
        {
          BackupsDirectoryStatus = DirectoryStatus.None;
        }
        else
        {
          BackupsDirectoryStatus = await mFileSystem.GetDirectoryStatusAsync(BackupsDirectoryFullPath);
        }

        // We need to refresh LastBackupInfo because we can check status on background
        // and things like directory deletion can be missed
        RefreshLastBackupInfo();
      }
      catch (Exception e)
      {
        // The status resets to None. RefreshLastBackupInfo is skipped because the exception occurs
        // before it.
        BackupsDirectoryStatus = DirectoryStatus.None;
        Log.Error(e, "Error while cheking status");
      }
    }

    private void UnhookFromEvents()
    {
      mBackupManager.SettingsChanged -= OnBackupManagerSettingsChangedEventHandler;
    }

    #region events

    /// <summary>
    /// The task returned by TryRefreshSettings is not awaited inside the queued work; its own catch
    /// handles errors.
    /// </summary>
    private void OnBackupManagerSettingsChangedEventHandler(object sender, EventArgs e)
    {
      // Always perform update on main thread
      // and do it asynchronously to not block current thread
      mDispatcherService.QueueWorkAsync(() => { TryRefreshSettings(); });
    }

    #endregion
  }
}
