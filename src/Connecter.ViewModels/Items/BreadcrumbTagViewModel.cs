/*
 * View model for one tag segment of a tag breadcrumb, mirroring the tag's name and icon and
 * offering select and deselect commands that forward to the owning TagBreadcrumbViewModel. Child
 * tag view models are built only while the children drop-down is open and are disposed when it
 * closes, so closed segments hold no child subscriptions. Changes raised by the tag are not
 * applied directly but queued on the parent's dispatcher service for idle time. PropertyChanged is
 * subscribed in the constructor, while ChildrenChanged is subscribed only when AttachEventHandlers
 * is called; OnDispose removes both.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Media;

namespace Connecter.ViewModels.Items
{
    internal class BreadcrumbTagViewModel : BaseViewModel, Connecter.IOrderable, Connecter.IContainName
    {
        private readonly ITag mTag;
        private readonly TagBreadcrumbViewModel mParent;
        private string mName;
        private Geometry mIcon;
        private SolidColorBrush mIconBrush;

        /// <summary>
        /// The observable collection is wrapped in a ListCollectionView so a CustomSort matching
        /// the current sort mode can be applied when the drop-down opens; the collection stays
        /// empty while the drop-down is closed.
        /// </summary>
        private readonly ObservableCollectionEx<BreadcrumbTagViewModel> mChildTags;
        private readonly ListCollectionView mChildTagsCollectionView;

        /// <summary>
        /// Next segment in the breadcrumb chain, assigned by TagBreadcrumbViewModel.LoadTags; it
        /// stays null on the last segment and on drop-down children.
        /// </summary>
        private BreadcrumbTagViewModel mChild;
        private bool mHasChildTags;
        private bool mShowSeparator;
        private bool mIsShowChildrenDropDownOpened;

        /// <summary>
        /// Tied to the owner's IsHiddenInUI flag; while it is true the children drop-down cannot be
        /// opened.
        /// </summary>
        internal bool DisableChildrenDropdowns => mParent.IsHiddenInUI;
        internal ICurrentStateService CurrentStateService => mParent.CurrentStateService;
        /// <summary>
        /// Computed from the parent's selection on every read and never raised through
        /// OnPropertyChanged, so bindings see a new value only when re-read.
        /// </summary>
        public bool IsSelected => mParent.IsSelected(mTag);

        public string Name
        {
            get => mName;
            set
            {
                if (string.Equals(mName, value))
                {
                    return;
                }
                mName = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public Geometry Icon
        {
            get => mIcon;
            set
            {
                mIcon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public SolidColorBrush IconBrush
        {
            get => mIconBrush;
            set
            {
                mIconBrush = value;
                OnPropertyChanged(nameof(IconBrush));
            }
        }

        public ICollectionView ChildTags => mChildTagsCollectionView;

        public BreadcrumbTagViewModel Child
        {
            get => mChild;
            set
            {
                mChild = value;
                OnPropertyChanged(nameof(Child));
            }
        }

        public bool HasChildTags
        {
            get => mHasChildTags;
            set
            {
                if (mHasChildTags == value)
                {
                    return;
                }
                mHasChildTags = value;
                OnPropertyChanged(nameof(HasChildTags));
            }
        }

        public bool ShowSeparator
        {
            get => mShowSeparator;
            set
            {
                if (mShowSeparator == value)
                {
                    return;
                }
                mShowSeparator = value;
                OnPropertyChanged(nameof(ShowSeparator));
            }
        }

        public double OrderingPriority => mTag.OrderingPriority;

        public bool IsShowChildrenDropDownOpened
        {
            get => mIsShowChildrenDropDownOpened;
            set
            {
                if (mIsShowChildrenDropDownOpened == value)
                {
                    return;
                }
                // Opening is refused while drop-downs are disabled, but closing still goes
                // through, so an open drop-down can always be shut and its children unloaded.
                if (DisableChildrenDropdowns)
                {
                    if (value)
                    {
                        return;
                    }
                }
                mIsShowChildrenDropDownOpened = value;
                OnPropertyChanged(nameof(IsShowChildrenDropDownOpened));
                // Runs only after the equality guard, so children are loaded once per open and
                // unloaded once per close.
                OnIsShowChildrenDropDownOpenedChanged();
            }
        }

        public DelegateCommand SelectTagCommand { get; private set; }
        /// <summary>
        /// After selecting, the drop-down is closed, which disposes and clears the child view
        /// models.
        /// </summary>
        private void SelectTagCommandAction()
        {
            if (mTag != null)
            {
                mParent.SelectTag(mTag);
            }
            IsShowChildrenDropDownOpened = false;
        }

        public DelegateCommand DeselectTagCommand { get; private set; }
        private void DeselectTagCommandAction()
        {
            if (mTag != null)
            {
                mParent.DeselectTag(mTag);
            }
            IsShowChildrenDropDownOpened = false;
        }

        public BreadcrumbTagViewModel(
            TagBreadcrumbViewModel parent,
            ITag tag)
        {
            mTag = tag;
            mParent = parent;
            // The name is copied once here; later renames arrive through
            // OnTagPropertyChangedEventHandler.
            mName = mTag.Name;
            mChildTags = new ObservableCollectionEx<BreadcrumbTagViewModel>();
            mChildTagsCollectionView = new ListCollectionView(mChildTags);
            SelectTagCommand = new DelegateCommand(SelectTagCommandAction);
            DeselectTagCommand = new DelegateCommand(DeselectTagCommandAction);
            mTag.PropertyChanged += OnTagPropertyChangedEventHandler;
            SyncDisplayDataWithTag();
            RefreshHasChildTags();
        }

        /// <summary>
        /// Only subscribes to child changes; the parent calls this for the last segment alone, so
        /// other segments never refresh HasChildTags after construction.
        /// </summary>
        internal void AttachEventHandlers()
        {
            mTag.ChildrenChanged += OnTagChildrenChangedEventHandler;
        }

        private void OnIsShowChildrenDropDownOpenedChanged()
        {
            if (mIsShowChildrenDropDownOpened)
            {
                // The sort is chosen each time the drop-down opens, so a sort mode changed while
                // it is closed takes effect on the next open; a mode outside these three cases
                // leaves CustomSort as it was.
                switch (CurrentStateService.TagsSortMode)
                {
                    case TagsSortMode.ByNameAscending:
                        mChildTagsCollectionView.CustomSort = ViewModels.IContainNameComparer.Instance;
                        break;
                    case TagsSortMode.ByNameDescending:
                        mChildTagsCollectionView.CustomSort = ViewModels.IContainNameDescendingComparer.Instance;
                        break;
                    case TagsSortMode.ByOrderingPriority:
                        mChildTagsCollectionView.CustomSort = ViewModels.OrderableComparer.Instance;
                        break;
                }
                // Children are added after CustomSort is set, so the view places each new item in
                // sorted order.
                LoadChildren();
            }
            else
            {
                UnloadChildren();
            }
        }

        private void LoadChildren()
        {
            foreach (var child in mTag.Children)
            {
                // Each open creates fresh child view models; they get no AttachEventHandlers call,
                // so their HasChildTags reflects the child count at creation.
                mChildTags.Add(new BreadcrumbTagViewModel(mParent, child));
            }
        }

        private void UnloadChildren()
        {
            // Each child is disposed before the clear so its tag subscriptions and any loaded
            // grandchildren are released too.
            foreach (var child in mChildTags)
            {
                child.Dispose();
            }
            mChildTags.Clear();
        }

        private void RefreshHasChildTags()
        {            
            HasChildTags = mTag.ChildrenCount > 0;
            // A tag with 3 children that is selected gets HasChildTags true and ShowSeparator
            // true; with 0 children, or when not selected, ShowSeparator is false.
            ShowSeparator = HasChildTags && IsSelected;
        }

        private void SyncDisplayDataWithTag()
        {
            var displayData = mParent.TagIconsProvider.ResolveDisplayData(mTag);
            Icon = displayData.IconGeometry;
            IconBrush = displayData.IconBrush;
        }

        private void OnTagChildrenChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The refresh is deferred to application idle through the parent's dispatcher service
            // and not run on the raising thread.
            mParent.DispatcherService.OnApplicationIdle(() =>
            {
                RefreshHasChildTags();
            });
        }

        private void OnTagPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ITag.DisplayData))
            {
                mParent.DispatcherService.OnSystemIdleAsync(() =>
                {
                    SyncDisplayDataWithTag();
                });
            }
            else if (e.PropertyName == nameof(ITag.Name))
            {
                mParent.DispatcherService.OnSystemIdleAsync(() =>
                {
                    // The name is read from the sender when the queued action runs, so the latest
                    // name at that moment is used.
                    Name = (sender as ITag).Name;
                });
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Unloading disposes any open child view models before the tag handlers are removed.
            UnloadChildren();
            if (mTag != null)
            {
                mTag.ChildrenChanged -= OnTagChildrenChangedEventHandler;
                mTag.PropertyChanged -= OnTagPropertyChangedEventHandler;
            }
        }
    }
}
