/*
 * Filters that narrow a list of studio view-models, each exposing IsActive, Reset, Refresh,
 * PassesFilter and a RequiredRefresh event that the owning list handles by re-filtering. The
 * drop-down filters hold checkbox commands in mCommands; the checked ones are the active options,
 * and a studio passes when no option is checked or when any checked option matches it, so options
 * within one filter combine with OR. Each checkbox's action is RaiseRequiresRefresh, so toggling
 * an option raises RequiredRefresh. Host-app and renderer options are rebuilt from the current
 * studios by Refresh, while download-status options are fixed and the search filter matches on the
 * studio name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sybelio;
using Connecter.Model;
using Connecter.ViewModels;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal abstract class StudioFilterDropDownViewModelBase : DropDownWithTitleViewModel
    {
        public event EventHandler RequiredRefresh;

        protected StudioFilterDropDownViewModelBase(string title) : base(title, true)
        {
            // Clears the base class's close-on-command flag, so checking one option does not close
            // the drop-down before others are toggled.
            mCloseDropDownWhenCommandIsExecuted = false;
        }

        protected void RaiseRequiresRefresh()
        {
            RequiredRefresh?.Invoke(this, EventArgs.Empty);
        }
    }
    
    internal class ByDownloadStatusStudioFilterViewModel : StudioFilterDropDownViewModelBase, IStudioFilterViewModel
    {
        private readonly IItemPreviewWithStudioGenerationManager mItemPreviewWithStudioGenerationManager;

        /// <summary>
        /// Cast assumes every entry in mCommands is a DownloadStatusFilterViewModel; any other
        /// entry throws when the sequence is enumerated.
        /// </summary>
        private IEnumerable<DownloadStatusFilterViewModel> RendererFilters => mCommands.Cast<DownloadStatusFilterViewModel>();
        /// <summary>
        /// Lazily re-evaluated on each access, so it always reflects the current IsChecked values.
        /// </summary>
        private IEnumerable<DownloadStatusFilterViewModel> ActiveFilters => RendererFilters.Where(f => f.IsChecked);

        public bool IsActive => ActiveFilters.Any();

        public ByDownloadStatusStudioFilterViewModel(IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager) : base("Status")
        {
            mItemPreviewWithStudioGenerationManager = itemPreviewWithStudioGenerationManager;

            mCommandsCollectionView.CustomSort = IContainTitleComparer.Instance;

            mCommands.Add(new DownloadStatusFilterViewModel("Download", StudioStatus.NotDownloaded, RaiseRequiresRefresh));
            mCommands.Add(new DownloadStatusFilterViewModel("Downloaded", StudioStatus.Downloaded, RaiseRequiresRefresh));

            // A download changes studio statuses, so the list must re-filter; this subscription is
            // removed in OnDispose.
            mItemPreviewWithStudioGenerationManager.StudiosDownloaded += OnStudiosDownloadedEventHandler;
        }

        public void Reset()
        {
            // The checked options are copied to an array first, so the set being cleared is fixed
            // before any IsChecked changes.
            foreach (DownloadStatusFilterViewModel activeFilter in ActiveFilters.ToArray())
            {
                activeFilter.IsChecked = false;
            }
        }

        /// <summary>
        /// The status options are fixed in the constructor, so there is nothing to rebuild from the
        /// studios.
        /// </summary>
        public void Refresh(IEnumerable<StudioViewModel> studioViewModels)
        {
        }

        /// <summary>
        /// Example: with both "Download" and "Downloaded" checked, a studio with either status
        /// passes; with neither checked, every studio passes.
        /// </summary>
        public bool PassesFilter(StudioViewModel studioViewModel)
        {
            if (ActiveFilters.Any())
            {
                return ActiveFilters.Any(c => c.PassesFilter(studioViewModel));
            }
            return true;
        }
        private void OnStudiosDownloadedEventHandler(object sender, SingleValueEventArgs<IEnumerable<IPreviewRenderingStudio>> e)
        {
            RaiseRequiresRefresh();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            mItemPreviewWithStudioGenerationManager.StudiosDownloaded -= OnStudiosDownloadedEventHandler;
        }
    }
    
    internal class DownloadStatusFilterViewModel : CheckBoxViewModelCommand, IContainTitle
    {
        public StudioStatus StudioStatus { get; private set; }
        
        public DownloadStatusFilterViewModel(string title, StudioStatus studioStatus, Action commandAction) : base(title, commandAction, true)
        {
            StudioStatus = studioStatus;
        }
        
        public bool PassesFilter(StudioViewModel studioViewModel)
        {
            return StudioStatus == studioViewModel.StudioStatus;
        }
    }
    
    internal class BySearchStringStudioFilterViewModel : BaseViewModel, IStudioFilterViewModel
    {
        private string mSearchString;
        
        public event EventHandler RequiredRefresh;

        /// <summary>
        /// Active whenever the search text is neither null nor empty.
        /// </summary>
        public bool IsActive => mSearchString.IsNotNullOrEmpty();

        public string SearchString
        {
            get => mSearchString;
            set
            {
                // Setting the same text again returns early, raising no property change and no
                // re-filtering.
                if (string.Equals(mSearchString, value))
                {
                    return;
                }
                mSearchString = value;
                OnPropertyChanged(nameof(SearchString));
                OnSearchStringChanged();
            }
        }

        private void OnSearchStringChanged()
        {
            RaiseRequiresRefresh();
        }

        /// <summary>
        /// Writes the field directly instead of going through the setter, so no RequiredRefresh is
        /// raised; ResetFiltersCommandAction and RefreshCommandAction handle the refresh after
        /// resetting.
        /// </summary>
        public void Reset()
        {
            mSearchString = string.Empty;
            OnPropertyChanged(nameof(SearchString));
        }

        public void Refresh(IEnumerable<StudioViewModel> studioViewModels)
        {
        }

        public bool PassesFilter(StudioViewModel studioViewModel)
        {
            // An empty or null search lets every studio through; otherwise the studio's Name must
            // contain the search text.
            return !SearchString.IsNotNullOrEmpty() || studioViewModel.Name.Contains(SearchString, true);
        }
        protected void RaiseRequiresRefresh()
        {
            RequiredRefresh?.Invoke(this, EventArgs.Empty);
        }
    }
    
    internal class ByHostAppStudioFilterViewModel : StudioFilterDropDownViewModelBase, IStudioFilterViewModel
    {
        private IEnumerable<HostAppFilterViewModel> RendererFilters => mCommands.Cast<HostAppFilterViewModel>();

        private IEnumerable<HostAppFilterViewModel> ActiveFilters => RendererFilters.Where(f => f.IsChecked);

        public bool IsActive => ActiveFilters.Any();

        public ByHostAppStudioFilterViewModel() : base("Host app")
        {
        }

        public void Reset()
        {
            foreach (HostAppFilterViewModel activeFilter in ActiveFilters.ToArray())
            {
                activeFilter.IsChecked = false;
            }
        }
        
        /// <summary>
        /// Discards the existing options and rebuilds one per distinct host app, so previously
        /// checked host apps end up unchecked. Distinctness ignores case and keeps the first
        /// spelling seen, e.g. "Max", "max", "Maya" give two options, "Max" and "Maya".
        /// </summary>
        public void Refresh(IEnumerable<StudioViewModel> studioViewModels)
        {
            mCommands.Clear();
            HashSet<string> uniqueHostApps = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (StudioViewModel studioViewModel in studioViewModels)
            {
                if (uniqueHostApps.Add(studioViewModel.HostApp))
                {
                    mCommands.Add(new HostAppFilterViewModel(studioViewModel.HostApp, RaiseRequiresRefresh));
                }
            }
        }
        
        public bool PassesFilter(StudioViewModel studioViewModel)
        {
            if (ActiveFilters.Any())
            {
                // A studio passes when its host app equals that of any checked option, or when no
                // option is checked.
                return ActiveFilters.Any(c => c.HostApp == studioViewModel.HostApp);
            }
            return true;
        }
    }
    
    internal class HostAppFilterViewModel : CheckBoxViewModelCommand, IContainTitle
    {
        /// <summary>
        /// The host app string doubles as the checkbox title.
        /// </summary>
        public string HostApp => base.Title;

        public HostAppFilterViewModel(string hostApp, Action commandAction) : base(hostApp, commandAction, true)
        {
        }
    }
    
    internal class ByRendererStudioFilterViewModel : StudioFilterDropDownViewModelBase, IStudioFilterViewModel
    {
        private IEnumerable<RendererFilterViewModel> RendererFilters => mCommands.Cast<RendererFilterViewModel>();

        private IEnumerable<RendererFilterViewModel> ActiveFilters => RendererFilters.Where(f => f.IsChecked);

        public bool IsActive => ActiveFilters.Any();

        public ByRendererStudioFilterViewModel() : base("Renderer")
        {
            mCommandsCollectionView.CustomSort = IContainTitleComparer.Instance;
        }

        public void Reset()
        {
            foreach (RendererFilterViewModel activeFilter in ActiveFilters.ToArray())
            {
                activeFilter.IsChecked = false;
            }
        }

        /// <summary>
        /// Rebuilds the options as one per distinct renderer, using RendererInfo's own equality for
        /// the HashSet; as with host apps, checked selections are lost.
        /// </summary>
        public void Refresh(IEnumerable<StudioViewModel> studioViewModels)
        {
            mCommands.Clear();
            HashSet<RendererInfo> uniqueRenderers = new HashSet<RendererInfo>();
            
            foreach (StudioViewModel studioViewModel in studioViewModels)
            {
                if (uniqueRenderers.Add(studioViewModel.Studio.Renderer))
                {
                    mCommands.Add(new RendererFilterViewModel(studioViewModel.Studio.Renderer, RaiseRequiresRefresh));
                }
            }
        }

        public bool PassesFilter(StudioViewModel studioViewModel)
        {
            if (ActiveFilters.Any())
            {
                // Matching uses RendererInfo's == operator against the studio's renderer.
                return ActiveFilters.Any(c => c.RendererInfo == studioViewModel.Studio.Renderer);
            }
            return true;
        }
    }
    
    internal class RendererFilterViewModel : CheckBoxViewModelCommand, IContainTitle
    {
        internal RendererInfo RendererInfo { get; private set; }
        
        /// <summary>
        /// The checkbox title is the renderer's Name.
        /// </summary>
        public RendererFilterViewModel(RendererInfo rendererInfo, Action commandAction) : base(rendererInfo.Name, commandAction, true)
        {
            RendererInfo = rendererInfo;
        }
    }
}
