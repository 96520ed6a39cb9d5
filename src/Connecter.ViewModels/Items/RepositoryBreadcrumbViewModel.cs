/*
 * Backs the breadcrumb bar for the selected repository. SetRepository rebuilds a list of segments
 * exposed through a ListCollectionView. The list starts with name-only segments for the
 * directories above the outermost repository, followed by one segment per repository down to the
 * selected one, each linked to the next through Child. An edit mode lets the user type a path, and
 * both confirmed edits and recent-path items go through SelectFolder. SelectFolder checks the path
 * against the file system and the repositories view, expands it asynchronously, and reports each
 * failure as a popup notification. The hidden-segment and recent-path dropdowns build their item
 * lists only while they are open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;
using Connecter.ViewModels.Items;
using sybelio.Collections;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;
namespace Connecter.ViewModels.Items;
internal class RepositoryBreadcrumbViewModel : BaseViewModel
{
    private readonly IFileSystem mFileSystem;
    private readonly IRepositoriesView mRepositoriesView;
    private readonly ICurrentStateService mCurrentStateService;
    private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
    /// <summary>
    /// Currently shown repository; null before the first SetRepository and after Reset.
    /// </summary>
    private IRepository mRepository;
    private bool mIsVisible;
    private bool mIsInEditMode;
    private bool mIsEditRepositoryPathVisible;
    private IEnumerable<BreadcrumbRepositoryViewModel> mHiddenRepositories;
    private IEnumerable<RecentRepositoryPathViewModel> mRecentRepositories;
    private bool mIsHiddenRepositoriesDropDownOpened;
    private bool mIsLatestRepositoriesDropDownOpened;
    private string mEditedRepositoryPath;

    /// <summary>
    /// Segments ordered from the outermost directory to the selected repository. This class creates
    /// and disposes them.
    /// </summary>
    private readonly ObservableCollectionEx<BreadcrumbRepositoryViewModel> mRepositories;
    private readonly ListCollectionView mRepositoriesCollectionView;
    private DelegateCommand mConfirmEditCommand;
    private readonly DelegateCommand mCancelEditCommand;

    /// <summary>
    /// Exposed so segments can queue their child-count refreshes on it.
    /// </summary>
    internal IDispatcherService Dispatcher { get; private set; }

    public bool IsVisible
    {
        get { return mIsVisible; }
        set
        {
            if (mIsVisible == value) return;
            mIsVisible = value;
            OnPropertyChanged(nameof(IsVisible));
        }
    }

    public bool IsInEditMode
    {
        get { return mIsInEditMode; }
        private set
        {
            if (mIsInEditMode == value) return;
            mIsInEditMode = value;
            OnPropertyChanged(nameof(IsInEditMode));
            // Keeps IsEditRepositoryPathVisible mirroring IsInEditMode whenever the mode changes.
            RefreshIsEditRepositoryPathVisible();
        }
    }

    public bool IsEditRepositoryPathVisible
    {
        get { return mIsEditRepositoryPathVisible; }
        set
        {
            if (mIsEditRepositoryPathVisible == value) return;
            mIsEditRepositoryPathVisible = value;
            OnPropertyChanged(nameof(IsEditRepositoryPathVisible));
        }
    }

    public IEnumerable<BreadcrumbRepositoryViewModel> HiddenRepositories
    {
        get { return mHiddenRepositories; }
        set
        {
            mHiddenRepositories = value;
            OnPropertyChanged(nameof(HiddenRepositories));
        }
    }

    public IEnumerable<RecentRepositoryPathViewModel> RecentRepositories
    {
        get { return mRecentRepositories; }
        set
        {
            mRecentRepositories = value;
            OnPropertyChanged(nameof(RecentRepositories));
        }
    }

    public bool IsHiddenRepositoriesDropDownOpened
    {
        get { return mIsHiddenRepositoriesDropDownOpened; }
        set
        {
            if (mIsHiddenRepositoriesDropDownOpened == value) return;
            mIsHiddenRepositoriesDropDownOpened = value;
            OnPropertyChanged(nameof(IsHiddenRepositoriesDropDownOpened));
            OnIsHiddenRepositoriesDropDownOpenedChanged();
        }
    }

    private void OnIsHiddenRepositoriesDropDownOpenedChanged()
    {
        // Takes a snapshot of the segments flagged IsHiddenInUI. These belong to mRepositories, so
        // closing the dropdown just drops the array and disposes nothing.
        if (mIsHiddenRepositoriesDropDownOpened) { HiddenRepositories = mRepositories.Where(r => r.IsHiddenInUI).ToArray(); }
        else { HiddenRepositories = Enumerable.Empty<BreadcrumbRepositoryViewModel>(); }
    }

    public bool IsLatestRepositoriesDropDownOpened
    {
        get { return mIsLatestRepositoriesDropDownOpened; }
        set
        {
            if (mIsLatestRepositoriesDropDownOpened == value) return;
            mIsLatestRepositoriesDropDownOpened = value;
            OnPropertyChanged(nameof(IsLatestRepositoriesDropDownOpened));
            OnIsLatestRepositoriesDropDownOpenedChanged();
        }
    }

    private void OnIsLatestRepositoriesDropDownOpenedChanged()
    {
        if (mIsLatestRepositoriesDropDownOpened)
        {
            // Reverse lists the stored paths in the opposite order to the service. Each FullPath
            // becomes an item that calls back into SelectFolder.
            RecentRepositories = mCurrentStateService
                .RecentRepositoryPaths
                .Reverse()
                .Select(r => new RecentRepositoryPathViewModel(this, r.FullPath))
                .ToArray();
        }
        else { RecentRepositories = Enumerable.Empty<RecentRepositoryPathViewModel>(); }
    }

    public string EditedRepositoryPath
    {
        get { return mEditedRepositoryPath; }
        set
        {
            if (mEditedRepositoryPath == value) return;
            mEditedRepositoryPath = value;
            OnPropertyChanged(nameof(EditedRepositoryPath));
        }
    }

    public ICollectionView Repositories { get { return mRepositoriesCollectionView; } }

    public DelegateCommand EnterEditModeCommand { get; private set; }

    private void EnterEditModeCommandAction()
    {
        // The edit box starts with the current repository's full directory path, so a repository
        // must already be set.
        EditedRepositoryPath = mRepository.DirectoryPath.FullPath;
        IsInEditMode = true;
    }

    public DelegateCommand ToggleModeCommand { get; private set; }

    private void ToggleModeCommandAction()
    {
        // Leaving edit mode does not apply the typed text; only ConfirmEditCommand does.
        if (IsInEditMode) { CancelEditCommandAction(); }
        else { EnterEditModeCommandAction(); }
    }

    public ICommand ConfirmEditCommand { get { return mConfirmEditCommand; } }

    /// <summary>
    /// Null or empty text is ignored and edit mode stays on. SelectFolder is async void, so the
    /// refresh below runs once it hits its first await or fails validation, before any expansion
    /// finishes; edit mode ends only later, on a successful expand.
    /// </summary>
    public void ConfirmEditAction()
    {
        var repositoryFullPath = EditedRepositoryPath;
        if (repositoryFullPath.IsNotNullOrEmpty()) { SelectFolder(repositoryFullPath); }

        RefreshIsEditRepositoryPathVisible();
    }

    public ICommand CancelEditCommand { get { return mCancelEditCommand; } }

    private void CancelEditCommandAction()
    {
        IsInEditMode = false;

        RefreshIsEditRepositoryPathVisible();
    }

    public RepositoryBreadcrumbViewModel(IDispatcherService dispatcher, IFileSystem fileSystem, IRepositoriesView repositoriesView, ICurrentStateService currentStateService, IPopupNotificationsQueue popupNotificationsQueue)
    {
        Dispatcher = dispatcher;
        mFileSystem = fileSystem;
        mRepositoriesView = repositoriesView;
        mCurrentStateService = currentStateService;
        mPopupNotificationsQueue = popupNotificationsQueue;
        mRepositories = new ObservableCollectionEx<BreadcrumbRepositoryViewModel>();
        mRepositoriesCollectionView = new ListCollectionView(mRepositories);

        EnterEditModeCommand = new DelegateCommand(EnterEditModeCommandAction);
        mConfirmEditCommand = new DelegateCommand(ConfirmEditAction);
        mCancelEditCommand = new DelegateCommand(CancelEditCommandAction);
        ToggleModeCommand = new DelegateCommand(ToggleModeCommandAction);
    }

    public void SetRepository(IRepository repository)
    {
        // Passing the same instance keeps the current segments. A different one, including null,
        // resets the bar first.
        if (ReferenceEquals(mRepository, repository)) return;
        // Reset disposes the old segments, which unsubscribes the old final segment from its
        // repository's events.
        Reset();
        mRepository = repository;

        // The new repository must be non-null here, since LoadRepositories walks its ancestors.
        LoadRepositories();

        IsVisible = true;
    }

    public void Reset()
    {
        // Does nothing while hidden. SetRepository makes the bar visible only after loading, so a
        // visible bar has segments to dispose.
        if (!mIsVisible) return;
        IsVisible = false;
        mRepository = null;

        foreach (var breadcrumbRepositoryViewModel in mRepositories) { breadcrumbRepositoryViewModel.Dispose(); }
        mRepositories.Clear();
    }

    internal void SelectRepository(IRepository repository)
    {
        // Closes the hidden-segments dropdown after passing the selection to the view.
        mRepositoriesView.SelectRepository(repository);
        IsHiddenRepositoriesDropDownOpened = false;
    }

    /// <summary>
    /// Runs three checks in order: the path is a directory, the view contains it, and the expansion
    /// succeeds. The first failure pushes a notification and stops. Because the method is async
    /// void, callers cannot await the outcome.
    /// </summary>
    internal async void SelectFolder(string repositoryFullPath)
    {
        if (!mFileSystem.IsDirectory(repositoryFullPath)) { mPopupNotificationsQueue.PushErrorNotification("The text is not valid folder path", "Enter a valid folder path and try again"); }
        else
        {
            var repositoryPath = repositoryFullPath.ToDirectoryPath();

            if (!mRepositoriesView.IsRepositoryPathContained(repositoryPath)) { mPopupNotificationsQueue.PushErrorNotification("The path is not exist in Connecter", "Check your path and try again"); }
            else
            {
                var result = await mRepositoriesView.ExpandRepositoryAsync(repositoryPath, ExpandRepositoryOptions.Default);

                switch (result)
                {
                    // On success, closes the recent-paths dropdown and leaves edit mode, and the
                    // IsInEditMode setter then hides the edit box.
                    case ExpandRepositoryResult.Successful:
                    {
                        IsLatestRepositoriesDropDownOpened = false;
                        IsInEditMode = false;
                        break;
                    }
                    case ExpandRepositoryResult.NotFound:
                    {
                        mPopupNotificationsQueue.PushErrorNotification("The path can not be found in the repository three", "Check your path and try again");
                        break;
                    }
                    case ExpandRepositoryResult.NotVisibleInView:
                    {
                        mPopupNotificationsQueue.PushErrorNotification("The repository that you try to open is not visible in repository tree", "Make it visible and try again");
                        break;
                    }
                    case ExpandRepositoryResult.FailedWithUnexpectedError:
                    {
                        mPopupNotificationsQueue.PushErrorNotification("Something went wrong while trying to open the folder", null);
                        break;
                    }
                }
            }
        }
    }

    private void LoadRepositories()
    {
        // Reverses the order produced by AncestorsAndSelf, and the first element is then treated
        // as the outermost repository. For a chain A, B, C with C selected, the segments come out
        // in that order with C last.
        var repositories = mRepository.AncestorsAndSelf().Reverse().ToArray();
        var firstRepository = repositories.First();

        // If the outermost repository is not at a file-system root, each directory name in its
        // parent path becomes a name-only segment ahead of the repository segments.
        if (!firstRepository.DirectoryPath.IsRoot)
        {
            var parentPathDirectoryNames = firstRepository.DirectoryPath.Parent.GetDirectoryNamesInPath();
            foreach (var directoryName in parentPathDirectoryNames)
            {
                var viewModel = new BreadcrumbRepositoryViewModel(this, directoryName);
                // Links the current last segment to the new one, so the Child chain follows list
                // order across both loops.
                if (mRepositories.IsNotEmpty()) { mRepositories.Last().Child = viewModel; }
                mRepositories.Add(viewModel);
            }
        }

        foreach (var repository in repositories)
        {
            var viewModel = new BreadcrumbRepositoryViewModel(this, repository);
            if (mRepositories.IsNotEmpty()) { mRepositories.Last().Child = viewModel; }

            mRepositories.Add(viewModel);
        }

        // After both loops, only the final segment, the selected repository's, has a null Child.
        AttachEventHandlersToLastChild();
    }

    private void AttachEventHandlersToLastChild()
    {
        // That null-Child segment is a repository segment, so AttachEventHandlers finds a
        // repository to subscribe to. Only the selected repository's segment tracks changes to its
        // children.
        var repositoryToAttachEventHandlersTo = mRepositories.Where(r => r.Child == null).First();
        repositoryToAttachEventHandlersTo.AttachEventHandlers();
    }

    private void RefreshIsEditRepositoryPathVisible()
    {
        // The edit box is visible exactly while edit mode is on.
        IsEditRepositoryPathVisible = IsInEditMode;
    }
}
