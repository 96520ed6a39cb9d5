/*
 * View model for a tag breadcrumb: the path from a tag up through its ancestors, shown as a chain
 * of BreadcrumbTagViewModel segments linked through Child. It owns the tag selection, icon
 * provider, dispatcher and current state service that the segments reach through their parent, and
 * it forwards their select, deselect and selected checks to the tag selection. Its own icon
 * follows the tag's display data, refreshed when the system is idle. On dispose it unsubscribes
 * from the tag and disposes every segment.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;
using Connecter.Services;
using sybelio.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace Connecter.ViewModels.Items
{
    using IBreadcrumbElementViewModel = ViewModels.IBreadcrumbElementViewModel;

    internal class TagBreadcrumbViewModel : BaseViewModel, IBreadcrumbElementViewModel
    {
        private readonly ITagsSelection mTagsSelection;
        private ITag mTag;
        private Geometry mIcon;
        private bool mIsHiddenInUI;
        private SolidColorBrush mIconBrush;
        private readonly ObservableCollectionEx<BreadcrumbTagViewModel> mTags;
        private readonly ListCollectionView mTagsCollectionView;

        internal IIconsProvider TagIconsProvider { get; private set; }
        internal IDispatcherService DispatcherService { get; private set; }
        internal ICurrentStateService CurrentStateService { get; private set; }

        public Geometry Icon
        {
            get => mIcon;
            set
            {
                mIcon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        public bool IsHiddenInUI
        {
            get => mIsHiddenInUI;
            set
            {
                if (mIsHiddenInUI == value)
                {
                    return;
                }
                mIsHiddenInUI = value;
                OnPropertyChanged(nameof(IsHiddenInUI));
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

        /// <summary>
        /// Defaults to true, so a new breadcrumb is visible until told otherwise.
        /// </summary>
        private bool mIsVisible = true;
        public bool IsVisible
        {
            get => mIsVisible;
            set
            {
                if (mIsVisible == value)
                {
                    return;
                }
                mIsVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public ICollectionView Tags => mTagsCollectionView;

        public TagBreadcrumbViewModel(
            ITagsSelection tagsSelection,
            IIconsProvider tagIconsProvider,
            IDispatcherService dispatcherService,
            ICurrentStateService currentStateService,
            ITag tag)
        {
            mTagsSelection = tagsSelection;
            TagIconsProvider = tagIconsProvider;
            DispatcherService = dispatcherService;
            CurrentStateService = currentStateService;
            mTags = new ObservableCollectionEx<BreadcrumbTagViewModel>();
            mTagsCollectionView = new ListCollectionView(mTags);
            mTag = tag;
            mTag.PropertyChanged += OnTagPropertyChangedEventHandler;
            SyncDisplayDataWithTag();
            LoadTags();
        }

        /// <summary>
        /// Segments call this and the two methods below, so all of them share the one selection
        /// held here.
        /// </summary>
        internal bool IsSelected(ITag tag)
        {
            return mTagsSelection.IsTagSelected(tag);
        }

        internal void SelectTag(ITag tag)
        {
            mTagsSelection.SetSelectedTag(tag);
        }

        internal void DeselectTag(ITag tag)
        {
            mTagsSelection.RemoveTagFromSelection(tag);
        }

        private void LoadTags()
        {
            // The sequence from AncestorsAndSelf is reversed before building segments; for a
            // reversed array [A, B, C] the loop sets A.Child = B and B.Child = C, and C keeps a
            // null Child.
            var tags = mTag.AncestorsAndSelf().Reverse().ToArray();
            foreach (var tag in tags)
            {
                var tagVM = new BreadcrumbTagViewModel(this, tag);
                if (mTags.IsNotEmpty())
                {
                    mTags.Last().Child = tagVM;
                }
                mTags.Add(tagVM);
            }
            AttachEventHandlersToLastChild();
        }

        private void AttachEventHandlersToLastChild()
        {
            // The segment with no Child is the last one added; First throws
            // InvalidOperationException if no segments were loaded.
            mTags.Where(t => t.Child == null).First().AttachEventHandlers();
        }

        private void SyncDisplayDataWithTag()
        {
            var displayData = TagIconsProvider.ResolveDisplayData(mTag);
            Icon = displayData.IconGeometry;
            IconBrush = displayData.IconBrush;
        }

        private void OnTagPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ITag.DisplayData))
            {
                // The icon refresh is queued with WhenSystemIdle on the dispatcher service and not
                // run on the raising thread.
                DispatcherService.WhenSystemIdle(() =>
                {
                    SyncDisplayDataWithTag();
                });
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            if (mTag != null)
            {
                mTag.PropertyChanged -= OnTagPropertyChangedEventHandler;
            }
            // Disposing each segment removes its tag handlers and unloads any open drop-down
            // children; mTags itself is not cleared.
            foreach (var child in mTags)
            {
                child.Dispose();
            }
        }
    }
}
