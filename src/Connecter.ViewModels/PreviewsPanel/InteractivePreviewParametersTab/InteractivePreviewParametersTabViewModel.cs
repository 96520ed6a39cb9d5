/*
 * Shows the parameter set of an interactive preview session as a tab in the previews panel. The
 * tab never opens a session itself. For a qualifying selection, OnStartSession only turns on the
 * loading state. The session then arrives through the SessionChanged event of the interactive
 * preview tab, which this tab listens to only between OnEnabled and OnDisabled. ShowSession
 * publishes the session's parameters, refreshes the commands and shows the tab. A null session or
 * the end of the tab session clears everything through ResetState, and a failed start replaces the
 * loading state with a message in FriendlyStateViewModel.
 */
using System.Collections.Generic;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels.Gallery;
using Connecter.ViewModels.PreviewsPanel.InteractiveTab;
using sybelio;

namespace Connecter.ViewModels.PreviewsPanel.InteractivePreviewParametersTab
{
	/// <summary>
	/// Interactive preview viewmodel
	/// </summary>
    internal class InteractivePreviewParametersTabViewModel : PreviewsPanelTabViewModel, IInteractivePreviewParametersTabViewModel
	{
		#region Fields

        /// <summary>
        /// Used only to learn when the panel's active tab changes, so this tab can come forward
        /// with the interactive preview.
        /// </summary>
        private readonly PreviewsPanelMainViewModel mPreviewsPanelMainViewModel;
        private readonly InteractivePreviewTabViewModel mInteractivePreviewTabViewModel;
        /// <summary>
        /// Backing field for Parameters. It is written only through the setter, so bindings always
        /// get a "Parameters" change notification.
        /// </summary>
        private IParameterSet mParameters;

		#endregion

		#region Properties

        /// <summary>
        /// Set only by ShowSession and cleared only by ResetState. A non-null value means this tab
        /// is currently showing a session, and both ResetState and ActivateMeIfAvailable check for
        /// that.
        /// </summary>
        internal InteractivePreviewSession Session { get; private set; }
        internal ISubstanceMaterialsApplicationService SubstanceMaterialsService { get; private set; }

		protected override string IconID
		{
            get { return "FileIconGeometry"; }
        }

		public override string ToolTip
		{
			get
			{
                return "Substance Material Parameters";
			}
		}
        
        public IParameterSet Parameters
        {
            get { return mParameters; }
            private set
            {
                mParameters = value;
                OnPropertyChanged("Parameters");
            }
        }

        public IEnumerable<ViewModelCommand> Commands { get; private set; }

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

		#endregion

        #region Ctor

        public InteractivePreviewParametersTabViewModel(
             ICurrentStateService stateService, 
            ISubstanceMaterialsApplicationService substanceMaterialsService,
             PreviewsPanelMainViewModel previewsPanelMainViewModel, 
             InteractivePreviewTabViewModel interactivePreviewTabViewModel)
			: base(stateService)
		{
            SubstanceMaterialsService = substanceMaterialsService;
            mPreviewsPanelMainViewModel = previewsPanelMainViewModel;
            mInteractivePreviewTabViewModel = interactivePreviewTabViewModel;
            FriendlyStateViewModel = new FriendlyStateViewModel();
            // The commands are created once with this view model as their owner. ShowSession
            // refreshes their properties each time a new session is shown.
            Commands =  new ViewModelCommand[] { new ExportSbsarMapsViewModelCommand(this)};

		}

		#endregion

		#region Protected Methods

        /// <summary>
        /// A selection that passes IsAvailableFor gets the fixed relevance 25. Any other selection
        /// makes the tab unavailable.
        /// </summary>
        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            if (IsAvailableFor(selectionSnapshot))
            {
                return TabViewModelStatus.WithRelevance(25);
            }

            return TabViewModelStatus.NotAvailabe;
        }

        /// <summary>
        /// Runs the base logic first, then at most turns on IsLoading. It is later turned off by
        /// ShowSession, by the start-failure handler, or by ResetState, which does so only when a
        /// session was shown. A null first item changes nothing here.
        /// </summary>
        protected override void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnStartSession(selectionSnapshot);
           
            if (!IsAvailableFor(selectionSnapshot))
            {
                return;
            }

            IBaseItem item = selectionSnapshot.TryGetFirstItemFromLastSelectedElement();
            if (item != null)
            {
                if (item.IsFileMissingInFS)
                {
                    // For an item whose file is missing on disk, a message is shown instead of a
                    // loading state, and IsLoading stays unchanged.
                    FriendlyStateViewModel.Show(IconID, "Nothing to see here");
                    return;
                }

                IsLoading = true;
            }
        }

        protected override void OnEndSession()
        {
            base.OnEndSession();
            ResetState();
        }

        protected override void OnEnabled()
		{
			base.OnEnabled();
            // These three subscriptions must stay paired with the three removals in OnDisabled, or
            // handlers keep firing while the tab is disabled.
            mInteractivePreviewTabViewModel.SessionChanged += OnInteractivePreviewTabViewModelSessionChangedEventHandler;
            mInteractivePreviewTabViewModel.StartingSessionFailed += OnInteractivePreviewTabViewModelStartingSessionFailedEventHandler;
            mPreviewsPanelMainViewModel.SinglePreviewsPanelActiveTabChanged += OnSinglePreviewsPanelActiveTabChangedEventHandler;
		}

        protected override void OnDisabled()
		{
			base.OnDisabled();
            mInteractivePreviewTabViewModel.SessionChanged -= OnInteractivePreviewTabViewModelSessionChangedEventHandler;
            mInteractivePreviewTabViewModel.StartingSessionFailed -= OnInteractivePreviewTabViewModelStartingSessionFailedEventHandler;
            mPreviewsPanelMainViewModel.SinglePreviewsPanelActiveTabChanged -= OnSinglePreviewsPanelActiveTabChangedEventHandler;
        }

		#endregion

		#region Private Methods

		private bool IsAvailableFor(ItemsSelectionSnapshot selectionSnapshot)
        {
			// The && short-circuits, so FirstSelectedItem is read only when exactly one item is
			// selected.
			return selectionSnapshot.HasSignleSelectedItemOnly && SubstanceMaterialsService.Supports(selectionSnapshot.FirstSelectedItem.Extension);
		}

        private void ResetState()
        {
            // The friendly message is hidden even when no session exists. Everything after the
            // null check runs only if a session was shown, so a second call does nothing more.
            FriendlyStateViewModel.Hide();

            if (Session == null)
            {
                return;
            }

            HideMe();
            IsLoading = false;
            Session = null;
            Parameters = null;
        }

        private void ShowSession(InteractivePreviewSession session)
        {
            // Session and Parameters are assigned before the command refresh so the commands see
            // the new session. The tab is shown before the loading state is cleared.
            Session = session;
            Parameters = Session.Parameters;
            foreach (var command in Commands)
            {
                command.RefreshProperties();
            }

            ShowMe();
            IsLoading = false;
            // A parameter set with zero parameters gets the message. A null set, or one with
            // parameters, hides it.
            if (Parameters != null && Parameters.ParametersCount == 0)
            {
                FriendlyStateViewModel.Show(IconID, "Nothing to see here");
            }
            else
            {
                FriendlyStateViewModel.Hide();
            }
        }

        private void ActivateMeIfAvailable()
        {
            if (Session != null)
            {
                ActivateMe();
            }
        }

        #endregion

        #region Events handlers

        private void OnSinglePreviewsPanelActiveTabChangedEventHandler(object sender, SingleValueEventArgs<PreviewsPanelTabViewModel> e)
        {
            // Reacts only when the newly active tab is an InteractivePreviewTabViewModel or a type
            // derived from it. Other tab changes are ignored.
            if (e.Value != null && e.Value is InteractivePreviewTabViewModel)
            {
                ActivateMeIfAvailable();
            }
        }

        private void OnInteractivePreviewTabViewModelSessionChangedEventHandler(object sender, SingleValueEventArgs<InteractivePreviewSession> e)
        {
            // A null value means the interactive session ended, so the state of this tab is
            // cleared too.
            if (e.Value == null)
            {
                ResetState();
                return;
            }

            // A session whose asset extension the service does not support is ignored, and
            // whatever this tab showed before is left as it was.
            if (SubstanceMaterialsService.Supports(e.Value.Asset.Extension))
            {
                ShowSession(e.Value);
            }
        }

        private void OnInteractivePreviewTabViewModelStartingSessionFailedEventHandler(object sender, SingleValueEventArgs<string> e)
        {
            // The failure text from the event is shown as the message itself.
            IsLoading = false;
            FriendlyStateViewModel.Show(IconID, e.Value);
        }

		#endregion
    }
}
