/*
 * Runs the main top bar: a global search box with several scopes, the edit, settings, help, tool
 * and integration drop-downs, two notification drop-downs and the workspace area. One shared MEF
 * instance is exported as the view model and as both plugin services, so plugins registered
 * through either service land in the same drop-down lists the view binds to. Search text and mode
 * go to the current-state service through StartSearchAction and come back through its
 * search-mode-entered event. Repository, tag and web-account events decide which scope options are
 * shown. Each initialization handler unregisters itself after its first message, so each startup
 * phase is forwarded once.
 */
using Connecter.Composition;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.Web;
using Connecter.Services;
using Connecter.Teamwork;
using Connecter.ViewModels.Notifications;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using sybelio.IO;
using System.Windows.Threading;
using System.Windows;

namespace Connecter.ViewModels.MainArea
{
    /// <summary>
    /// The Shared creation policy makes every import of the view model, the tool plugin service and
    /// the integration plugin service resolve to this one object. Without it, a plugin registered
    /// through a service could go to an instance the view never shows.
    /// </summary>
    [ExportViewModel("MainAreaViewModel")]
    [Export(typeof(IIntegrationPluginsService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IToolPluginsService))]
    internal class MainAreaViewModel : BaseViewModel, 
                                       IMainAreaViewModel, 
                                       IToolPluginsService,
                                       IIntegrationPluginsService
    {
        #region | Private Fields |

        private readonly IFeedbacker mFeedbacker;
        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsManager mSettingsManager;
        private readonly IMessageMediator mMessageMediator;
        private readonly IDispatcherService mDispatcherService;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IDCWebAccountManager mDcWebAccountManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        /// <summary>
        /// Pairs ActivateFor around the close message this instance broadcasts in
        /// SwithSearchModeAndFocusOnSearchBox with Guard around its own handler for that same
        /// message, so the options it has just opened are not hidden again when its own broadcast
        /// comes back.
        /// </summary>
        private readonly EventCascadeGuard mCloseSearchFieldGuard;
        /// <summary>
        /// The view model cannot touch the text box itself, so it raises this request and the bound
        /// view moves keyboard focus into the box.
        /// </summary>
        private readonly ViewModelRequest mFocusSearchBoxRequest;
        private readonly ViewModelRequest mUnfocusSearchBoxRequest;

        private string mSearchString;
        private GlobalSearchMode mSearchMode;

        private bool mSearchOptionsAreVisible;
        private bool mDisplaySearchInSelectedFolderOption;
        private bool mDisplaySearchInProductsOption;
        private bool mDisplaySearchInSelectedTagsOption;

        private BaseViewModel mWorkspaceViewModel;

        private DelegateCommand mStartSearchCommand;
        private DelegateCommand mClearSearchCommand;
        private DelegateCommand mShowApplicationSettingsCommand;
        private DelegateCommand mShowWorkspacesWindowCommand;

        #endregion

        #region | Public Properties |

        public IViewModelRequest FocusSearchBoxRequest => mFocusSearchBoxRequest;

        public IViewModelRequest UnfocusSearchBoxRequest => mUnfocusSearchBoxRequest;

        public DropDownMenuViewModel EditMenuViewModel { get; private set; }

        public RunnablePluginsDropDownViewModel ToolPluginsViewModel { get; private set; }

        public RunnablePluginsDropDownViewModel IntegrationPluginsViewModel { get; private set; }

        public DropDownMenuViewModel HelpMenuViewModel { get; private set; }

        public DropDownMenuViewModel SettingsViewModel { get; private set; }

        /// <summary>
        /// Stays null until first assigned. Besides notifying the view, every real change
        /// re-evaluates StartSearchCommand, because CanStartSearch depends on this text.
        /// </summary>
        public string SearchString
        {
            get { return mSearchString; }
            set
            {
                // Null equals null here, but null and the empty string differ, so clearing a
                // never-set box from null to empty still raises notifications.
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
            mStartSearchCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Defaults to Files from the constructor. Changing it also notifies SearchWatermark,
        /// because the watermark is computed from the mode and stores no value of its own.
        /// </summary>
        public GlobalSearchMode SearchMode
        {
            get { return mSearchMode; }
            set
            {
                if (mSearchMode == value)
                {
                    return;
                }

                mSearchMode = value;

                OnPropertyChanged(nameof(SearchMode));

                OnSearchModeChanged();
            }
        }

        private void OnSearchModeChanged()
        {
            OnPropertyChanged(nameof(SearchWatermark));
        }

        /// <summary>
        /// Files and FilesInSelectedFolder share the same text. The tag modes have no case, so
        /// they keep the empty string.
        /// </summary>
        public string SearchWatermark
        {
            get
            {
                string result = string.Empty;

                switch (mSearchMode)
                {
                    case GlobalSearchMode.Files:
                        result = "Search files";
                        break;
                    case GlobalSearchMode.FilesInSelectedFolder:
                        result = "Search files";
                        break;
                    case GlobalSearchMode.WebProducts:
                        result = "Search products";
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Setting this in either direction refreshes the folder and tag option flags from the
        /// current state, so hiding the options also updates them.
        /// </summary>
        public bool SearchOptionsAreVisible
        {
            get { return mSearchOptionsAreVisible; }
            set
            {
                if (mSearchOptionsAreVisible == value)
                {
                    return;
                }

                mSearchOptionsAreVisible = value;

                OnPropertyChanged(nameof(SearchOptionsAreVisible));

                OnSearchOptionsAreVisibleChanged(value);
            }
        }

        private void OnSearchOptionsAreVisibleChanged(bool newVal)
        {
            bool isSelectedRepositoryFolder = mCurrentStateService.SelectedRepository != null;

            // With no repository selected, FilesInSelectedFolder has nothing to search. The mode falls
            // back to Files before the option is hidden, so the watermark and the next
            // search never point at a missing folder.
            if (!isSelectedRepositoryFolder)
            {
                if (SearchMode == GlobalSearchMode.FilesInSelectedFolder)
                {
                    SearchMode = GlobalSearchMode.Files;
                }
            }

            DisplaySearchInSelectedFolderOption = isSelectedRepositoryFolder;
            // Reads the count at the moment the options change. Between refreshes,
            // OnTagsSelectionChangedEventHandler keeps the flag current. For example, 0 selected
            // tags hides the option and 2 show it.
            DisplaySearchInSelectedTagsOption = (mCurrentStateService.TagsSelection.SelectedTagsCount > 0);
        }

        public bool DisplaySearchInSelectedFolderOption
        {
            get { return mDisplaySearchInSelectedFolderOption; }
            set
            {
                if (mDisplaySearchInSelectedFolderOption == value)
                {
                    return;
                }

                mDisplaySearchInSelectedFolderOption = value;

                OnPropertyChanged(nameof(DisplaySearchInSelectedFolderOption));
            }
        }

        /// <summary>
        /// Starts false and changes only in the login and logout handlers, so it reflects the last
        /// such event raised after construction.
        /// </summary>
        public bool DisplaySearchInProductsOption
        {
            get { return mDisplaySearchInProductsOption; }
            set
            {
                if (mDisplaySearchInProductsOption == value)
                {
                    return;
                }

                mDisplaySearchInProductsOption = value;

                OnPropertyChanged(nameof(DisplaySearchInProductsOption));
            }
        }

        public bool DisplaySearchInSelectedTagsOption
        {
            get { return mDisplaySearchInSelectedTagsOption; }
            set
            {
                if (mDisplaySearchInSelectedTagsOption == value)
                {
                    return;
                }

                mDisplaySearchInSelectedTagsOption = value;

                OnPropertyChanged(nameof(DisplaySearchInSelectedTagsOption));
            }
        }

        public NotificationsDropDownViewModel NotificationsViewModel { get; private set; }

        public WorkspaceNotificationsDropDownViewModel WorkspaceNotificationsViewModel { get; private set; }

        /// <summary>
        /// Compared by reference, so assigning the same instance again raises no notification.
        /// </summary>
        public BaseViewModel WorkspaceViewModel
        {
            get { return mWorkspaceViewModel; }
            set
            {
                if (mWorkspaceViewModel == value)
                {
                    return;
                }

                mWorkspaceViewModel = value;

                OnPropertyChanged(nameof(WorkspaceViewModel));
            }
        }

        /// <summary>
        /// Exposed as ICommand so bindings can execute it, while only this class can call
        /// RaiseCanExecuteChanged on the DelegateCommand behind it.
        /// </summary>
        public ICommand StartSearchCommand => mStartSearchCommand;

        public ICommand ClearSearchCommand => mClearSearchCommand;

        public ICommand ShowApplicationSettingsCommand => mShowApplicationSettingsCommand;

        public ICommand ShowWorkspacesWindowCommand => mShowWorkspacesWindowCommand;

        #endregion

        #region | Constructors |

        /// <summary>
        /// The commands are created before any handler is registered. This matters because the
        /// SearchString setter calls mStartSearchCommand, so text arriving from an event before
        /// that point would hit a null field.
        /// </summary>
        [ImportingConstructor]
        public MainAreaViewModel(IFeedbacker feedbacker,
                                 IUndoManager undoManager,
                                 IMessageDialog messageDialog, 
                                 IKeyboardService keyboardService, 
                                 IMessageMediator messanger,
                                 ISettingsManager settingsManager,
                                 IDispatcherService dispatcherService,
                                 ICurrentStateService stateService, 
                                 INotificationsQueue notificationsQueue,
                                 IDCWebAccountManager dcWebAccountManager,
                                 ITeamworkModuleState teamworkModuleState,
                                 IPopupNotificationsQueue popupNotificationsQueue,
                                 IWorkspaceNotificationsQueue workspaceNotificationsQueue,
                                 IWorkspacesApplicationService workspacesApplicationService,
                                 IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager,

                                 [ImportMany]
                                 IEnumerable<IToolPlugin> toolPlugins,

                                 [ImportMany]
                                 IEnumerable<IIntegrationPlugin> integrationPlugins)
        {
            mFeedbacker = feedbacker;
            mMessageMediator = messanger;
            mMessageDialog = messageDialog;
            mDispatcherService = dispatcherService;
            mCurrentStateService = stateService;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mDcWebAccountManager = dcWebAccountManager;
            mSettingsManager = settingsManager;

            NotificationsViewModel = new NotificationsDropDownViewModel(dispatcherService, notificationsQueue);
            WorkspaceNotificationsViewModel = new WorkspaceNotificationsDropDownViewModel(dispatcherService, workspaceNotificationsQueue);
            mFocusSearchBoxRequest = new ViewModelRequest(this);
            mUnfocusSearchBoxRequest = new ViewModelRequest(this);

            mStartSearchCommand = new DelegateCommand(StartSearchAction, CanStartSearch);
            mClearSearchCommand = new DelegateCommand(ClearSearchAction, CanClearSearch);
            mShowApplicationSettingsCommand = new DelegateCommand(ShowApplicationSettingsAction, CanShowApplicationSettings);
            mShowWorkspacesWindowCommand = new DelegateCommand(ShowWorkspacesWindowAction, CanShowWorkspacesWindow);

            // Ctrl+F goes through OnCtrlFKeyCombinationHandler, which acts only while the mouse is
            // over the items area.
            keyboardService.RegisterHandler(Key.F, ModifierKeys.Control, OnCtrlFKeyCombinationHandler);

            mMessageMediator.RegisterHandler("ActivateWebProductsSearchModeMessage", OnActivateWebProductsSearchModeMessageHandler);
            mMessageMediator.RegisterHandler("CloseSearchFieldsMessage", OnCloseSearchFieldsMessageHandler);
            mMessageMediator.RegisterHandler("ApplicationFullyInitializedMessage", OnAppFullyInitializedMessageHandler);
            mMessageMediator.RegisterHandler("ApplicationInitializing", OnApplicationInitializingMessageHandler);

            // Assigns the field directly, so no property-change or watermark notification fires
            // during construction.
            mSearchMode =  GlobalSearchMode.Files; // default
            mCloseSearchFieldGuard = new EventCascadeGuard();

            // These subscriptions keep the search text, mode and scope options in step with the
            // current-state service for the life of this shared instance.
            mCurrentStateService.SelectedRepositoryChanged += OnStateServiceSelectedRepositoryChangedEventHandler;
            mCurrentStateService.ItemsSearchModeEntered += OnStateServiceItemsSearchModeEnteredEventHandler;
            mCurrentStateService.TagsSelection.SelectedTagsChanged += OnTagsSelectionChangedEventHandler;

            ToolPluginsViewModel = new RunnablePluginsDropDownViewModel("Tools", toolPlugins);
            IntegrationPluginsViewModel = new RunnablePluginsDropDownViewModel("Integrations", integrationPlugins);
            mDcWebAccountManager.UserLoggedIn += OnDcWebAccountManagerUserLoggedInEventHandler;
            mDcWebAccountManager.UserLoggedOut += OnDcWebAccountManagerUserLoggedOutEventHandler;

            // A hosted teamwork workspace gets its own view model. The casts require
            // ActiveWorkspace and ActiveUser to implement the hosted interfaces, or an
            // InvalidCastException is thrown. Any other case, including no active workspace, uses
            // the settings manager's active workspace.
            if (teamworkModuleState.ActiveWorkspace != null &&
                teamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                mWorkspaceViewModel = new MainAreaHostedWorkspaceViewModel(
                mMessageDialog,
                mMessageMediator,
                mPopupNotificationsQueue,
                workspacesApplicationService,
                hostedTeamworkWorkspaceManager,
                (IHostedTeamworkWorkspace)teamworkModuleState.ActiveWorkspace,
                (IHostedTeamworkWorkspaceUser)teamworkModuleState.ActiveUser);
            }
            else
            { 
                mWorkspaceViewModel = new MainAreaWorkspaceViewModel(mMessageMediator, mSettingsManager.ActiveWorkspace);
            }

            // Both entries share one undo manager, so undo and redo work on the same history.
            EditMenuViewModel = new DropDownMenuViewModel(new object[] {
                new Connecter.ViewModels.MainArea.EditDropdown.UndoCommand(undoManager),
                new Connecter.ViewModels.MainArea.EditDropdown.RedoCommand(undoManager),
            });


            // Each entry only sends a view message through the mediator. Whichever part handles
            // that message opens the window. Preferences sends the same message as
            // ShowApplicationSettingsCommand.
            SettingsViewModel = new DropDownMenuViewModel(new object[] {
                new ViewModelCommand("Preferences", 
                                    () => mMessageMediator.SendMessage(ViewMessages.ShowPreferencesView), 
                                    initialIsEnabled:true),

                new ViewModelCommand("Asset Types", 
                                    () => mMessageMediator.SendMessage(ViewMessages.ShowAssetTypesView),
                                    initialIsEnabled:true),

                new ViewModelCommand("Custom Properties", 
                                    () => mMessageMediator.SendMessage(ViewMessages.ShowManageCustomPropertiesView),
                                    initialIsEnabled:true),
            });


            // Mixes entries that open a web page, entries that send mediator messages, one that
            // opens the feedback tool, and Reset Tooltips, which runs the asynchronous
            // confirmation in ResetTooltips.
            HelpMenuViewModel = new DropDownMenuViewModel(new object[] {
                new OpenUrlViewModelCommand("Guide", @"https://www.connecter.example/guide/"),
                new OpenUrlViewModelCommand("Videos", @"https://www.youtube.com/channel/CHANNEL_ID"),
                new ViewModelCommand("What's New",
                                    () => mMessageMediator.SendMessage(ViewMessages.ShowWhatsNew),
                                    initialIsEnabled:true),

                new ViewModelCommand("Reset Tooltips", ResetTooltips,
                                     initialIsEnabled:true),

                new ViewModelCommand("Report a Problem", 
                                    () => mFeedbacker.Open(), 
                                    initialIsEnabled:true),

                new OpenUrlViewModelCommand("Send Feedback", @"https://www.connecter.example/#feedback"),

                new ViewModelCommand("Rate Connecter",
                                    () => mMessageMediator.SendMessage(new ShowRatingMessage(isNeverShowAgainVisible: false)), 
                                    initialIsEnabled:true),

                new ViewModelCommand("About Connecter",
                                    () => mMessageMediator.SendMessage(ViewMessages.ShowAboutView), 
                                    initialIsEnabled:true),
            });
        }

        #endregion

        #region | Public Methods |

        /// <summary>
        /// The synchronous register and unregister calls change the drop-down on the calling
        /// thread. The Async variants below queue the same work through the dispatcher service
        /// instead.
        /// </summary>
        void IToolPluginsService.RegisterPlugin(IToolPlugin plugin)
        {
            ToolPluginsViewModel.Register(plugin);
        }

        void IToolPluginsService.UnregisterPlugin(IToolPlugin plugin)
        {
            ToolPluginsViewModel.Unregister(plugin);
        }

        /// <summary>
        /// The cast is needed because RegisterPlugin is an explicit interface implementation, and
        /// both interfaces declare a method of that name. The caller gets the task returned by
        /// SendWorkAsync.
        /// </summary>
        Task IToolPluginsService.RegisterPluginAsync(IToolPlugin plugin)
        {
            return mDispatcherService.SendWorkAsync(() =>
            {
                ((IToolPluginsService)this).RegisterPlugin(plugin);

            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Queues the removal with the same Normal priority as registration.
        /// </summary>
        Task IToolPluginsService.UnregisterPluginAsync(IToolPlugin plugin)
        {
            return mDispatcherService.SendWorkAsync(() =>
            {
                ((IToolPluginsService)this).UnregisterPlugin(plugin);

            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Mirrors the tool plugin methods for the integration drop-down, with the same
        /// explicit-implementation pattern.
        /// </summary>
        void IIntegrationPluginsService.RegisterPlugin(IIntegrationPlugin plugin)
        {
            IntegrationPluginsViewModel.Register(plugin);
        }

        void IIntegrationPluginsService.UnregisterPlugin(IIntegrationPlugin plugin)
        {
            IntegrationPluginsViewModel.Unregister(plugin);
        }

        /// <summary>
        /// Casts to IIntegrationPluginsService so the call resolves to the integration overload
        /// rather than the tool one.
        /// </summary>
        Task IIntegrationPluginsService.RegisterPluginAsync(IIntegrationPlugin plugin)
        {
            return mDispatcherService.SendWorkAsync(() =>
            {
                ((IIntegrationPluginsService)this).RegisterPlugin(plugin);

            }, DispatcherPriority.Normal);
        }

        Task IIntegrationPluginsService.UnregisterPluginAsync(IIntegrationPlugin plugin)
        {
            return mDispatcherService.SendWorkAsync(() =>
            {
                ((IIntegrationPluginsService)this).UnregisterPlugin(plugin);

            }, DispatcherPriority.Normal);
        }

        #endregion

        #region | Private Methods |

        /// <summary>
        /// Declared async void so it fits the Action parameter of ViewModelCommand. The caller
        /// cannot await it or catch its exceptions.
        /// </summary>
        private async void ResetTooltips()
        {
            var messageResult = await mMessageDialog.ShowQuestionAsync(
                message: "Reset tooltips?",
                yesButtonCaption: "Yes",
                noButtonCaption: "No",
                showCancel: false);

            // Only Yes acts. No, or any other result, leaves the tooltips unchanged and shows no
            // notification.
            if (messageResult == MessageDialogResult.Yes)
            {
                // Broadcasts the reset to all message handlers, then queues a popup saying that
                // the change takes effect after a restart.
                mMessageMediator.SendMessage("ResetTooltips");

                mPopupNotificationsQueue.PushNotification("Connecter needs restart to apply this change");
            }
        }

        /// <summary>
        /// Shared by Ctrl+F, which uses Files, and by the web-products activation message, which
        /// uses WebProducts.
        /// </summary>
        private void SwithSearchModeAndFocusOnSearchBox(GlobalSearchMode mode)
        {
            // Read before SearchMode is assigned. Pressing the same mode's trigger while its
            // options are open hides them, for example Ctrl+F twice with Files. Any other
            // case shows them and focuses the box.
            bool toggleSearchOption = SearchOptionsAreVisible && SearchMode == mode;

            SearchMode = mode;

            if (toggleSearchOption)
            {
                SearchOptionsAreVisible = false;
                mUnfocusSearchBoxRequest.Raise();
            }
            else
            {
                SearchOptionsAreVisible = true;
                mFocusSearchBoxRequest.Raise();
            }

            // The close message is sent on both paths, after the options were shown or hidden. The
            // guard keeps this instance's own handler from acting on it.
            mCloseSearchFieldGuard.ActivateFor(() => mMessageMediator.SendMessage("CloseSearchFieldsMessage"));
        }

        /// <summary>
        /// Maps the state service's items mode onto the search mode. Each of the four
        /// search-related modes has a match. Any other items mode leaves SearchMode as it was, and
        /// WebProducts is never chosen here.
        /// </summary>
        private void SyncSearchModeWithCurrentStateService()
        {
            if (mCurrentStateService.ItemsMode == ItemsSupplyMode.SearchInAllFolders)
            {
                SearchMode = GlobalSearchMode.Files;
                return;
            }

            if (mCurrentStateService.ItemsMode == ItemsSupplyMode.SearchInSelectedFolder)
            {
                SearchMode = GlobalSearchMode.FilesInSelectedFolder;
                return;
            }

            if (mCurrentStateService.ItemsMode == ItemsSupplyMode.SearchInSelectedTags)
            {
                SearchMode = GlobalSearchMode.FilesInSelectedTags;
                return;
            }

            if (mCurrentStateService.ItemsMode == ItemsSupplyMode.InSelectedTagsIntersection)
            {
                SearchMode = GlobalSearchMode.InSelectedTagsIntersection;
                return;
            }
        }

        #endregion

        #region | Search Commands |

        /// <summary>
        /// The check is repeated here so that calling Execute directly with blank text does
        /// nothing, whatever the button state is.
        /// </summary>
        private void StartSearchAction()
        {
            if (!CanStartSearch())
            {
                return;
            }

            // Each case records an analytics feature and then hands the text and scope to the
            // state service. Both tag modes record the same feature. A mode not listed here does
            // nothing.
            switch (SearchMode)
            {
                case GlobalSearchMode.Files:

                    Analytics.TrackFeature(Analytics.Features.General_SearchFiles);

                    mCurrentStateService.EnterItemsSearchMode(SearchString, ItemsSupplyMode.SearchInAllFolders);
                    break;

                case GlobalSearchMode.FilesInSelectedTags:

                    Analytics.TrackFeature(Analytics.Features.General_SearchFilesInTags);

                    mCurrentStateService.EnterItemsSearchMode(SearchString, ItemsSupplyMode.SearchInSelectedTags);
                    break;

                case GlobalSearchMode.FilesInSelectedFolder:

                    Analytics.TrackFeature(Analytics.Features.General_SearchFilesInSelectedFolder);

                    mCurrentStateService.EnterItemsSearchMode(SearchString, ItemsSupplyMode.SearchInSelectedFolder);
                    break;

                case GlobalSearchMode.InSelectedTagsIntersection:

                    Analytics.TrackFeature(Analytics.Features.General_SearchFilesInTags);

                    mCurrentStateService.EnterItemsSearchMode(SearchString, ItemsSupplyMode.InSelectedTagsIntersection);
                    break;

                case GlobalSearchMode.WebProducts:

                    Analytics.TrackFeature(Analytics.Features.General_SearchWebProducts);

                    // Web products use a separate entry point that takes only the text, with no
                    // items supply mode.
                    mCurrentStateService.EnterWebProductsSearchMode(SearchString);
                    break;
            }
        }

        /// <summary>
        /// For example, null, an empty string or "   " disable searching, while " a " enables it.
        /// </summary>
        private bool CanStartSearch()
        {
            return !string.IsNullOrWhiteSpace(SearchString);
        }

        private void ClearSearchAction()
        {
            // Sets an empty string rather than null. The setter then re-evaluates
            // StartSearchCommand, which becomes disabled.
            SearchString = string.Empty;
        }

        private bool CanClearSearch()
        {
            // Always enabled, even when the box is already empty, in which case clearing changes
            // nothing.
            return true;
        }

        #endregion

        #region | Drop Down Commands |

        /// <summary>
        /// Sends the same message as the Preferences entry of the settings drop-down.
        /// </summary>
        private void ShowApplicationSettingsAction()
        {
            mMessageMediator.SendMessage(ViewMessages.ShowPreferencesView);
        }

        private bool CanShowApplicationSettings()
        {
            return true;
        }

        /// <summary>
        /// Only sends the message. The workspace window itself is opened by whichever handler
        /// receives it.
        /// </summary>
        private void ShowWorkspacesWindowAction()
        {
            mMessageMediator.SendMessage(ViewMessages.ShowWorkspaceManagementView);
        }

        private bool CanShowWorkspacesWindow()
        {
            return true;
        }

        #endregion

        #region | Event Handlers |

        private void OnCtrlFKeyCombinationHandler()
        {
            // Outside the items area the shortcut is ignored. Inside it, a second press while
            // Files options are open hides them again.
            if (UIState.Instance.IsMouseOverItemsArea)
            {
                SwithSearchModeAndFocusOnSearchBox(GlobalSearchMode.Files);
            }
        }

        private void OnApplicationInitializingMessageHandler()
        {
            // Both plugin drop-downs get the early startup phase before this handler removes
            // itself, so a repeated message does not run it again.
            ToolPluginsViewModel.OnApplicationInitializing();
            IntegrationPluginsViewModel.OnApplicationInitializing();

            mMessageMediator.UnregisterHandler("ApplicationInitializing", OnApplicationInitializingMessageHandler);
        }

        private void OnAppFullyInitializedMessageHandler()
        {
            // The notification drop-downs are initialized only here, after full startup, not in
            // the constructor.
            ToolPluginsViewModel.OnApplicationInitialized();
            IntegrationPluginsViewModel.OnApplicationInitialized();

            NotificationsViewModel.Initialize();
            WorkspaceNotificationsViewModel.Initialize();

            // Unregisters itself so the plugin and notification initialization happens at most
            // once.
            mMessageMediator.UnregisterHandler("ApplicationFullyInitializedMessage", OnAppFullyInitializedMessageHandler);
        }

        private void OnCloseSearchFieldsMessageHandler()
        {
            // Inside Guard, so the close message sent by this same instance right after it opened
            // its options is kept from hiding them.
            mCloseSearchFieldGuard.Guard(() =>
            {
                SearchOptionsAreVisible = false;
                mUnfocusSearchBoxRequest.Raise();
            });
        }

        private void OnActivateWebProductsSearchModeMessageHandler()
        {
            // Opens the options in WebProducts mode without checking
            // DisplaySearchInProductsOption.
            SwithSearchModeAndFocusOnSearchBox(GlobalSearchMode.WebProducts);
        }

        /// <summary>
        /// Copies the text first and then the mode, so the box shows what the state service is
        /// searching for. If the items mode has no matching search mode, only the text changes.
        /// </summary>
        private void OnStateServiceItemsSearchModeEnteredEventHandler(object sender, EventArgs e)
        {
            SearchString = mCurrentStateService.ItemsSearchString;
            SyncSearchModeWithCurrentStateService();
        }

        private void OnTagsSelectionChangedEventHandler(object sender, SelectedTagsChangedEventArgs e)
        {
            // Uses Any on the new selection, while OnSearchOptionsAreVisibleChanged uses the
            // selected count. Both give true for one or more tags.
            DisplaySearchInSelectedTagsOption = e.NewValue.Any();
        }

        private void OnDcWebAccountManagerUserLoggedInEventHandler(object sender, EventArgs e)
        {
            // Only shows the products option. The current search mode is left as it is.
            DisplaySearchInProductsOption = true;
        }

        /// <summary>
        /// After logout the products option is hidden, and an active WebProducts mode falls back to
        /// Files so the next search does not target the web.
        /// </summary>
        private void OnDcWebAccountManagerUserLoggedOutEventHandler(object sender, EventArgs e)
        {
            // The option is hidden before the mode falls back, so the view never offers a products
            // option for a logged-out account.
            DisplaySearchInProductsOption = false;

            if (SearchMode == GlobalSearchMode.WebProducts)
            {
                SearchMode = GlobalSearchMode.Files;
            }
        }

        private void OnStateServiceSelectedRepositoryChangedEventHandler(object sender, SelectedRepositoryChangedEventArgs args)
        {
            // The folder option follows the selected repository. A null new value hides it. Unlike
            // the options refresh above, this does not move the mode off FilesInSelectedFolder.
            DisplaySearchInSelectedFolderOption = (args.NewValue != null);
        }

        #endregion
    }
}
