/*
 * Represents one segment of the repository breadcrumb bar. A segment is either a plain directory
 * name with no repository behind it, or a repository segment that can list that repository's
 * children in a dropdown. Opening the dropdown builds a segment for each child, and closing it
 * disposes them again. Selecting a segment passes its repository to the owning breadcrumb and
 * closes the dropdown. Only a segment that has AttachEventHandlers called on it listens for child
 * add and remove events. It then recomputes HasChildRepositories on the owner's dispatcher, and
 * OnDispose unsubscribes those handlers.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.ViewModels.Items;
using sybelio;
using sybelio.Presentation.WPF.Commands;
using System.Windows.Threading;
namespace Connecter.ViewModels.Items;
internal class BreadcrumbRepositoryViewModel : BaseViewModel, IBreadcrumbElementViewModel
{
    private readonly IRepository mRepository;
    /// <summary>
    /// Owning breadcrumb. It is handed on to every child segment, so all of them route selection
    /// through it and queue work on its Dispatcher.
    /// </summary>
    private readonly RepositoryBreadcrumbViewModel mParent;
    private string mName;
    private bool mIsEnabled;
    private bool mIsHiddenInUI;
    private IEnumerable<BreadcrumbRepositoryViewModel> mChildRepositories;
    /// <summary>
    /// Next segment to the right in the owner's list. Null marks the final segment, which the owner
    /// uses to decide which segment gets event handlers.
    /// </summary>
    private BreadcrumbRepositoryViewModel mChild;
    private bool mHasChildRepositories;
    private bool mIsShowChildrenDropDownOpened;

    public string Name
    {
        get { return mName; }
        set
        {
            if (string.Equals(mName, value)) return;
            mName = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    public bool IsEnabled
    {
        get { return mIsEnabled; }
        set
        {
            if (mIsEnabled == value) return;
            mIsEnabled = value;
            OnPropertyChanged(nameof(IsEnabled));
        }
    }

    public bool IsHiddenInUI
    {
        get { return mIsHiddenInUI; }
        set
        {
            if (mIsHiddenInUI == value) return;
            mIsHiddenInUI = value;
            OnPropertyChanged(nameof(IsHiddenInUI));
        }
    }

    /// <summary>
    /// There is no equality check, so every assignment raises a change notification, even one that
    /// assigns the same sequence again.
    /// </summary>
    public IEnumerable<BreadcrumbRepositoryViewModel> ChildRepositories
    {
        get { return mChildRepositories; }
        set
        {
            mChildRepositories = value;
            OnPropertyChanged(nameof(ChildRepositories));
        }
    }

    public BreadcrumbRepositoryViewModel Child
    {
        get { return mChild; }
        set
        {
            mChild = value;
            OnPropertyChanged(nameof(Child));
        }
    }

    public bool HasChildRepositories
    {
        get { return mHasChildRepositories; }
        set
        {
            if (mHasChildRepositories == value) return;
            mHasChildRepositories = value;
            OnPropertyChanged(nameof(HasChildRepositories));
        }
    }

    public bool IsShowChildrenDropDownOpened
    {
        get { return mIsShowChildrenDropDownOpened; }
        set
        {
            if (mIsShowChildrenDropDownOpened == value) return;
            mIsShowChildrenDropDownOpened = value;
            OnPropertyChanged(nameof(IsShowChildrenDropDownOpened));
            // Runs after the notification. Opening loads the children and closing unloads them,
            // and setting the same value again returns early without reloading.
            OnIsShowChildrenDropDownOpenedChanged();
        }
    }

    private void OnIsShowChildrenDropDownOpenedChanged()
    {
        if (mIsShowChildrenDropDownOpened) { LoadChildren(); }
        else { UnloadChildren(); }
    }

    private void LoadChildren()
    {
        // Name-only segments have no repository, so their dropdown is empty. ToArray materializes
        // the children so UnloadChildren later disposes the same instances; a lazy Select would
        // create fresh ones on each enumeration.
        ChildRepositories = mRepository == null
            ? Enumerable.Empty<BreadcrumbRepositoryViewModel>()
            : mRepository.Children.Select(r => new BreadcrumbRepositoryViewModel(mParent, r)).ToArray();
    }

    private void UnloadChildren()
    {
        // Disposes the instances created by LoadChildren before the list is replaced with an empty
        // one.
        foreach (var viewModel in ChildRepositories) { viewModel.Dispose(); }
        ChildRepositories = Enumerable.Empty<BreadcrumbRepositoryViewModel>();
    }

    public DelegateCommand SelectRepositoryPathCommand { get; private set; }

    private void SelectRepositoryPathCommandAction()
    {
        // A name-only segment selects nothing and only closes its dropdown.
        if (mRepository != null) { mParent.SelectRepository(mRepository); }
        // Closing the dropdown triggers UnloadChildren through the property setter.
        IsShowChildrenDropDownOpened = false;
    }

    /// <summary>
    /// Shared constructor that only stores the owner and wires the selection command.
    /// </summary>
    private BreadcrumbRepositoryViewModel(RepositoryBreadcrumbViewModel parent)
    {
        mParent = parent;

        SelectRepositoryPathCommand = new DelegateCommand(SelectRepositoryPathCommandAction);
    }

    /// <summary>
    /// Directory-name segment. It has no repository, IsEnabled stays false, and
    /// HasChildRepositories is set through the field, so no notification is raised.
    /// </summary>
    public BreadcrumbRepositoryViewModel(RepositoryBreadcrumbViewModel parent, string name)
        : this(parent)
    {
        mName = name;
        mHasChildRepositories = true;
    }

    /// <summary>
    /// Repository segment. The repository must be non-null because its Name is read right away, and
    /// the child flag is computed immediately.
    /// </summary>
    public BreadcrumbRepositoryViewModel(RepositoryBreadcrumbViewModel parent, IRepository repository)
        : this(parent)
    {
        mRepository = repository;
        mIsEnabled = true;
        mName = mRepository.Name.ToString();

        RefreshHasChildRepositories();
    }

    /// <summary>
    /// The owner calls this only on its final segment. It requires a repository, so it must not be
    /// called on a name-only segment.
    /// </summary>
    public void AttachEventHandlers()
    {
        mRepository.ChildrenAdded += OnRepositoryChildrenAddedEventHandler;
        mRepository.ChildenRemoved += OnRepositoryChildrenRemovedEventHandler;
    }

    private void RefreshHasChildRepositories()
    {
        HasChildRepositories = mRepository.ChildrenCount > 0;
    }

    private void OnRepositoryChildrenAddedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IRepository>> e)
    {
        // The refresh is queued at ApplicationIdle priority instead of running inline, so
        // HasChildRepositories changes on the dispatcher after higher-priority work.
        mParent.Dispatcher.BeginInvoke(delegate { RefreshHasChildRepositories(); }, DispatcherPriority.ApplicationIdle);
    }

    private void OnRepositoryChildrenRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IRepository>> e)
    {
        mParent.Dispatcher.BeginInvoke(delegate { RefreshHasChildRepositories(); }, DispatcherPriority.ApplicationIdle);
    }

    /// <summary>
    /// Detaches the handlers for repository segments; name-only segments have nothing to detach.
    /// </summary>
    protected override void OnDispose()
    {
        base.OnDispose();
        if (mRepository != null)
        {
            mRepository.ChildrenAdded -= OnRepositoryChildrenAddedEventHandler;
            mRepository.ChildenRemoved -= OnRepositoryChildrenRemovedEventHandler;
        }
    }
}
