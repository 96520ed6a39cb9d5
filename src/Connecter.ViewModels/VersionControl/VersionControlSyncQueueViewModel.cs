/*
 * Backs the version control sync queue view. It is a MEF export that receives its services by
 * constructor injection and passes the dispatcher, version control system, activity history
 * presenter and IContainCreatedAtDescSorter.Instance to the base queue class. It exposes the other
 * services as internal properties, so its commands and per-action view models can reach them
 * through the parent reference they receive. It builds two command groups, one acting on the
 * selection and one clearing the queue. Window settings are read from the settings provider at
 * construction and written back on dispose.
 */
using System.ComponentModel.Composition;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;

namespace Connecter.ViewModels.VersionControl
{
    /// <summary>
    /// NonShared makes the MEF container create a new instance for each import instead of reusing
    /// one.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("VersionControlSyncQueueViewModel")]
    internal class VersionControlSyncQueueViewModel : ActionsQueueViewModel<IVersionControlItemAction, VersionControlActionViewModel>
    {
        internal Messaging.IMessageMediator MessageMediator { get; private set; }

        internal IItemPreviewsManager ItemPreviewsManager { get; private set; }

        internal IVersionControlSystem VersionControlSystem { get; private set; }

        internal Connecter.Components.Lightbox.ILightboxPresenterService LightboxPresenterService { get; private set; }

        internal UI.Items.IVersionHistoryPresenterService VersionHistoryPresenterService { get; private set; }

        internal IVersionControlSettingsProvider VersionControlSettingsProvider { get; private set; }

        public SyncQueueWindowSettings WindowSettings { get; private set; }


        [ImportingConstructor]
        public VersionControlSyncQueueViewModel(Messaging.IMessageMediator messageMediator,
                                                IDispatcherService dispatcherService,
                                                IItemPreviewsManager itemPreviewsManager,
                                                IVersionControlSystem versionControlSystem,
                                                Connecter.Components.Lightbox.ILightboxPresenterService lightboxPresenterService,
                                                UI.Items.IVersionHistoryPresenterService versionHistoryPresenterService,
                                                UI.IActivityHistoryPresenterService activityHistoryPresenterService,
                                                IVersionControlSettingsProvider versionControlSettingsProvider) : base(dispatcherService, versionControlSystem, activityHistoryPresenterService, IContainCreatedAtDescSorter.Instance)
        {
            // These properties must be assigned before the commands below are built.
            // OpenVersionControlDetailsCommand reads VersionHistoryPresenterService in its own
            // constructor to subscribe to events, and would throw a NullReferenceException if the
            // property were still unset.
            MessageMediator              = messageMediator;
            ItemPreviewsManager          = itemPreviewsManager;
            VersionControlSystem         = versionControlSystem;
            LightboxPresenterService     = lightboxPresenterService;
            VersionHistoryPresenterService = versionHistoryPresenterService;
            VersionControlSettingsProvider = versionControlSettingsProvider;

            mCommandGroups.Add(new ViewModelCommandGroup(new LocateAssetCommand(this),
                                                         new OpenVersionControlDetailsCommand(this),
                                                         new CancelActionCommand(this)));

            mCommandGroups.Add(new ViewModelCommandGroup(new ClearQueueCommand(this)));

            WindowSettings = VersionControlSettingsProvider.SyncQueueWindowSettings;
        }


        protected override VersionControlActionViewModel CreateActionViewModel(IVersionControlItemAction action) => new VersionControlActionViewModel(this, action);
        

        protected override void OnDispose()
        {
            base.OnDispose();

            // The settings object read in the constructor is handed back to the provider,
            // including any changes made to it while the window was open.
            VersionControlSettingsProvider.SyncQueueWindowSettings = WindowSettings;
        }
    }
}
