/*
 * Base view-model for a window listing preview studios, keeping StudioViewModel instances in a
 * collection exposed through a sorted, filtered ListCollectionView. A studio is shown only if
 * every filter passes it: the three built-in filters plus any that subclasses add with AddFilters.
 * Filter RequiredRefresh events are deferred to application idle, then update the reset-filters
 * title and re-run the view's filter. Subclasses implement ReloadStudios and change the list with
 * AddStudio(s), RemoveStudio and ClearStudios; only AddStudios rebuilds the filter options.
 * CommandGroups must be assigned by a subclass before IsLoading changes or disposal, since both
 * iterate it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Data;
using sybelio;
using sybelio.Collections;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;
using Connecter.Components.Lightbox;
using Connecter.Services;
using Connecter.ViewModels;
using Connecter.Web;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal abstract class StudiosViewModelBase : WindowAwareViewModelBase
    {
        /// <summary>
        /// Cancelled and disposed in OnDispose; subclasses use mCancellationToken to stop work
        /// started for this view-model.
        /// </summary>
        private readonly CancellationTokenSource mCancellationTokenSource;
        protected readonly CancellationToken mCancellationToken;
        /// <summary>
        /// Replaced with a new array by AddFilters, never mutated in place.
        /// </summary>
        private IEnumerable<IStudioFilterViewModel> mFilters;

        
        /// <summary>
        /// Owns its StudioViewModel instances, which are disposed when removed, cleared or when
        /// this view-model is disposed.
        /// </summary>
        protected readonly ObservableCollectionEx<StudioViewModel> mStudios;
        protected readonly ListCollectionView mStudiosCollectionView;
        private bool mIsLoading;

        internal IWebClient WebClient { get; private set; }
        internal IFileSystem FileSystem { get; private set; }
        internal IDispatcherService Dispatcher { get; private set; }
    
        internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }

        internal ILightboxPresenterService LightboxPresenterService { get; private set; }
        
        internal IItemPreviewWithStudioGenerationManager ItemPreviewWithStudioGenerationManager { get; private set; }
        
        // The view-models to access the models as ICollectionView to take advantage of sorting and filtering.
        public ICollectionView Studios => mStudiosCollectionView;

        /// <summary>
        /// The unfiltered studios, unlike Studios, which only yields those passing the filters.
        /// </summary>
        internal IEnumerable<StudioViewModel> StudiosInternal => mStudios;

        /// <summary>
        /// Initial text matches an empty list; RefreshStudiosText keeps it in step with the visible
        /// count.
        /// </summary>
        private string mStudiosText = "0 preview studios";
        public string StudiosText
        {
            get => mStudiosText;
            set
            {
                if (string.Equals(mStudiosText, value))
                {
                    return;
                }
                mStudiosText = value;
                OnPropertyChanged(nameof(StudiosText));
            }
        }

        public bool IsLoading
        {
            get => mIsLoading;
            set
            {
                if (mIsLoading == value)
                {
                    return;
                }
                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                OnIsLoadingChanged();
            }
        }

        /// <summary>
        /// Command groups re-read their properties when the loading state flips, so CommandGroups
        /// must not be null by then.
        /// </summary>
        private void OnIsLoadingChanged()
        {
            RefreshCommands();
        }

        /// <summary>
        /// Starts at zero because no filter is active initially; RefreshResetFiltersTitle
        /// recomputes the count.
        /// </summary>
        private string mResetFiltersTitle = "Reset filters (0)";
        
        public string ResetFiltersTitle
        {
            get => mResetFiltersTitle;
            set
            {
                if (mResetFiltersTitle == value)
                {
                    return;
                }
                mResetFiltersTitle = value;
                OnPropertyChanged(nameof(ResetFiltersTitle));
            }
        }
        
        /// <summary>
        /// Set by subclasses; iterated without a null check by RefreshCommands and OnDispose.
        /// </summary>
        public IEnumerable<ViewModelCommandGroup> CommandGroups { get; protected set; }

        public BySearchStringStudioFilterViewModel BySearchStringFilterViewModel { get; private set; }
        public ByHostAppStudioFilterViewModel ByHostAppFilterViewModel { get; private set; }
        public ByRendererStudioFilterViewModel ByRendererFilterViewModel { get; private set; }
        public DelegateCommand RefreshCommand { get; private set; }
        
        /// <summary>
        /// Filters are cleared before the subclass reloads, so the reloaded studios are not hidden
        /// by earlier selections.
        /// </summary>
        private void RefreshCommandAction()
        {
            ResetFilters();
            ReloadStudios();
        }

        protected abstract void ReloadStudios();

        public DelegateCommand ResetFiltersCommand { get; private set; }

        /// <summary>
        /// The view must be refreshed explicitly because resetting the search filter raises no
        /// RequiredRefresh.
        /// </summary>
        private void ResetFiltersCommandAction()
        {
            ResetFilters();
            RefreshStudiosCollectionView();
        }

        public StudiosViewModelBase(IWebClient webClient, IFileSystem fileSystem, IDispatcherService dispatcher, IPopupNotificationsQueue popupNotificationsQueue,
            ILightboxPresenterService lightboxPresenterService, IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager)
        {
            Dispatcher = dispatcher;
            WebClient = webClient;
            FileSystem = fileSystem;
            Dispatcher = dispatcher;
            PopupNotificationsQueue = popupNotificationsQueue;
            LightboxPresenterService = lightboxPresenterService;
            ItemPreviewWithStudioGenerationManager = itemPreviewWithStudioGenerationManager;

            mCancellationTokenSource = new CancellationTokenSource();
            mCancellationToken = mCancellationTokenSource.Token;

            mStudios = new ObservableCollectionEx<StudioViewModel>();

            // The view sorts with IContainNameComparer and asks FilterViewModel whether each item
            // is shown.
            mStudiosCollectionView = new ListCollectionView(mStudios);
            mStudiosCollectionView.CustomSort = IContainNameComparer.Instance;
            mStudiosCollectionView.Filter = FilterViewModel;
            
            BySearchStringFilterViewModel = new BySearchStringStudioFilterViewModel();
            ByHostAppFilterViewModel = new ByHostAppStudioFilterViewModel();
            ByRendererFilterViewModel = new ByRendererStudioFilterViewModel();
            RefreshCommand = new DelegateCommand(RefreshCommandAction);
            ResetFiltersCommand = new DelegateCommand(ResetFiltersCommandAction);

            // The built-in filters, each subscribed below so any change re-filters the view.
            mFilters = new IStudioFilterViewModel[] { BySearchStringFilterViewModel, ByHostAppFilterViewModel, ByRendererFilterViewModel };

            foreach (IStudioFilterViewModel filter in mFilters)
            {
                filter.RequiredRefresh += OnFilterRequiredRefreshEventHandler;
            }
        }

        protected void RefreshCommands()
        {
            foreach (ViewModelCommandGroup commandGroup in CommandGroups)
            {
                commandGroup.RefreshProperties();
            }
        }

        /// <summary>
        /// Hook for subclasses when a studio's selection changes; does nothing here.
        /// </summary>
        internal virtual void IsSelectedChanged(StudioViewModel studioViewModel)
        {
        }

        /// <summary>
        /// An empty call changes nothing; otherwise the new filters are appended and only they are
        /// subscribed, so existing ones are not subscribed twice.
        /// </summary>
        protected void AddFilters(params IStudioFilterViewModel[] filters)
        {
            if (filters.Any())
            {
                mFilters = mFilters.Concat(filters).ToArray();

                foreach (IStudioFilterViewModel filter in filters)
                {
                    filter.RequiredRefresh += OnFilterRequiredRefreshEventHandler;
                }
            }
        }
        
        /// <summary>
        /// Unlike AddStudios, this leaves the filter options untouched.
        /// </summary>
        protected void AddStudio(IPreviewRenderingStudio studio)
        {
            mStudios.Add(new StudioViewModel(this, studio));
        }

        protected void AddStudios(IEnumerable<IPreviewRenderingStudio> studios)
        {
            foreach (IPreviewRenderingStudio studio in studios)
            {
                mStudios.Add(new StudioViewModel(this, studio));
            }
            
            // Options are rebuilt once from the whole collection after all studios are added, not
            // per studio.
            RefreshFilters();
        }

        /// <summary>
        /// Each view-model is disposed before the collection is emptied; filter options are not
        /// rebuilt here.
        /// </summary>
        protected void ClearStudios()
        {
            foreach (StudioViewModel studioViewModel in mStudios)
            {
                studioViewModel.Dispose();
            }
            mStudios.Clear();
        }
        
        protected void ResetFilters()
        {
            foreach (IStudioFilterViewModel filter in mFilters)
            {
                filter.Reset();
            }
            RefreshResetFiltersTitle();
        }
        
        private void RefreshFilters()
        {
            foreach (IStudioFilterViewModel filter in mFilters)
            {
                filter.Refresh(mStudios);
            }
            
            RefreshResetFiltersTitle();
        }
        
        protected void RefreshStudiosText()
        {
            // Uses the view's Count, i.e. only studios passing the filters. Example: 1 gives "1
            // preview studio", 0 gives "0 preview studios".
            int studiosCount = mStudiosCollectionView.Count;
            StudiosText = $"{studiosCount} preview {(studiosCount == 1 ? "studio" : "studios")}";
        }

        private void RefreshResetFiltersTitle()
        {
            // Counts active filters, e.g. search text set plus one renderer checked gives "Reset
            // filters (2)".
            ResetFiltersTitle = $"Reset filters ({mFilters.Count(f => f.IsActive)})";
        }
        
        /// <summary>
        /// Re-runs sorting and filtering, then lets subclasses react through
        /// OnStudiosCollectionViewRefreshed.
        /// </summary>
        private void RefreshStudiosCollectionView()
        {
            mStudiosCollectionView.Refresh();
            OnStudiosCollectionViewRefreshed();
        }
        
        protected virtual void OnStudiosCollectionViewRefreshed()
        {
        }
        
        private bool FilterViewModel(object obj)
        {
            // All filters must pass; an inactive filter returns true, so with none active every
            // studio is shown.
            return mFilters.All(filter => filter.PassesFilter((StudioViewModel)obj));
        }

        /// <summary>
        /// A studio with no view-model here is ignored.
        /// </summary>
        protected void RefreshStudio(IPreviewRenderingStudio studio)
        {
            // Find the view-model for the studio
            StudioViewModel studioViewModel = FindViewModelForStudio(studio);

            // Refresh it
            studioViewModel?.Refresh();
        }
        
        protected void RemoveStudio(IPreviewRenderingStudio studioToRemove)
        {
            StudioViewModel studioViewModel = FindViewModelForStudio(studioToRemove);
            if (studioViewModel != null)
            {
                // Disposed before removal so its resources are released even though it leaves the
                // collection.
                studioViewModel.Dispose();
                mStudios.Remove(studioViewModel);
            }
        }

        protected StudioViewModel FindViewModelForStudio(IPreviewRenderingStudio studioToRemove)
        {
            // Matching is by reference identity of the studio object, not by value.
            return mStudios.FirstOrDefault(i => ReferenceEquals(i.Studio, studioToRemove));
        }
        
        private void OnFilterRequiredRefreshEventHandler(object sender, EventArgs e)
        {
            // The work runs later through the dispatcher's idle callback rather than inside the
            // filter's event, updating the title before re-filtering the view.
            Dispatcher.OnApplicationIdle(() =>
            {
                RefreshResetFiltersTitle();
                RefreshStudiosCollectionView();
            });
        }
        
        protected override void OnDispose()
        {
            base.OnDispose();
            // Cancelling first signals any pending work tied to mCancellationToken before the
            // source is disposed.
            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();

            foreach (IStudioFilterViewModel studioFilterViewModel in mFilters)
            {
                // Only filters that are BaseViewModel instances are disposed; every filter is
                // unsubscribed regardless.
                if (studioFilterViewModel is BaseViewModel viewModel)
                {
                    viewModel.Dispose();
                }
                studioFilterViewModel.RequiredRefresh -= OnFilterRequiredRefreshEventHandler;
            }
            
            foreach (StudioViewModel studioViewModel in mStudios)
            {
                studioViewModel.Dispose();
            }
            
            foreach (ViewModelCommandGroup viewModelCommandGroup in CommandGroups)
            {
                viewModelCommandGroup.Dispose();
            }
        }
    }
}
