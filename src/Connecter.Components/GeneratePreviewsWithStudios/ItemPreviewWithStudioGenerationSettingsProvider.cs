/*
 * Supplies the settings for generating item previews with studios, using two stores. The studios
 * directory path lives in a workspace-shared settings provider that the constructor picks. The
 * generation settings are kept as JSON in a component settings provider scoped to ComponentName.
 * The constructor must choose the shared provider and key before StudiosDirectoryPath is used, and
 * a personal workspace takes precedence over a teamwork one. Setting the directory path writes or
 * deletes the stored value and then raises StudiosDirectoryPathChanged with the new value.
 */
using Connecter;
using Connecter.Teamwork;
using sybelio;
using System.ComponentModel.Composition;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    [Export(typeof(IItemPreviewWithStudioGenerationSettingsProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemPreviewWithStudioGenerationSettingsProvider : IItemPreviewWithStudioGenerationSettingsProvider
    {
        #region Fields

        public const string ComponentName = nameof(GeneratePreviewsWithStudios);

        private const string SectionID = "c3a09ff2-2102-431d-90df-84d8ff3ec379";

        private readonly ISettingsProvider mSharedSettingsProvider;
        private readonly ushort mStudiosDirectoryPathSettingKey;

        private readonly IComponentSettingsProvider mComponentSettingsProvider;

        #endregion

        #region Properties

        public IO.DirectoryPath StudiosDirectoryPath
        {
            get
            {
                // Refreshes on every get, so the path is read only after the provider has reloaded
                // its settings.
                mSharedSettingsProvider.RefreshSettings();
                var value = mSharedSettingsProvider.TryGetStringValue(mStudiosDirectoryPathSettingKey);
                return StringUtil.ToDirectoryPath(value);
            }
            set
            {
                // A null or empty path removes the stored entry rather than saving an empty
                // string; the event below is raised in both branches, carrying the value as given.
                if (value.IsNullOrEmpty())
                {
                    mSharedSettingsProvider.DeleteSetting(mStudiosDirectoryPathSettingKey);
                }
                else
                {
                    mSharedSettingsProvider.SetStringValue(mStudiosDirectoryPathSettingKey, value.FullPath);
                }

                RaiseStudiosDirectoryPathChanged(value);
            }
        }

        public PreviewWithStudioGenerationSettings PreviewWithStudioGenerationSettings
        {
            // Stored as JSON under its own key; the lambda supplies a new default instance for the
            // case where nothing can be read.
            get => mComponentSettingsProvider.TryGetSettingValueJSON(ItemPreviewWithStudioGenerationSettingKeys.PreviewWithStudioGenerationSettings, () => new PreviewWithStudioGenerationSettings());
            set => mComponentSettingsProvider.SetSettingValueJSON(ItemPreviewWithStudioGenerationSettingKeys.PreviewWithStudioGenerationSettings, value);
        }

        #endregion

        #region Events

        public event SingleValueArgsEventHandler<IO.DirectoryPath> StudiosDirectoryPathChanged;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public ItemPreviewWithStudioGenerationSettingsProvider(
            Personal.IPersonalModuleState personalModuleState,
            Teamwork.ITeamworkModuleState teamworkModuleState,
            IComponentSettingsProvider componentSettingsProvider,
            IHostedTeamworkSharedSettingsProviderFactory hostedTeamworkSharedSettingsProviderFactory,
            IServerlessTeamworkSharedSettingsProviderFactory serverlessTeamworkSharedSettingsProviderFactory)
        {
            mComponentSettingsProvider = componentSettingsProvider;
            // Initialized first so that the component settings used by
            // PreviewWithStudioGenerationSettings are scoped to ComponentName.
            mComponentSettingsProvider.Initialize(ComponentName);

            // The personal workspace is checked first and uses its own settings provider with key
            // 3001. If no workspace of either kind is active, or the teamwork type matches neither
            // case, mSharedSettingsProvider stays null.
            if (personalModuleState.ActiveWorkspace is not null)
            {
                mSharedSettingsProvider = personalModuleState.ActiveWorkspace.SettingsProvider;
                mStudiosDirectoryPathSettingKey = 3001;
            }
            else if (teamworkModuleState.ActiveWorkspace is not null)
            {
                mStudiosDirectoryPathSettingKey = ItemPreviewWithStudioGenerationSettingKeys.StudiosDirectoryPath;

                switch (teamworkModuleState.ActiveWorkspace.WorkspaceType)
                {
                    case WorkspaceType.Teamwork:
                        // Both teamwork kinds get a provider from their own factory, scoped by
                        // SectionID, with the workspace cast to the interface matching its
                        // WorkspaceType.
                        mSharedSettingsProvider = serverlessTeamworkSharedSettingsProviderFactory.CreateSettingsProvider((IServerlessTeamworkWorkspace)teamworkModuleState.ActiveWorkspace, SectionID);
                        break;
                    case WorkspaceType.HostedTeamwork:
                        mSharedSettingsProvider = hostedTeamworkSharedSettingsProviderFactory.CreateSettingsProvider((IHostedTeamworkWorkspace)teamworkModuleState.ActiveWorkspace, SectionID);
                        break;
                }
            }
        }

        #endregion

        #region Methods

        private void RaiseStudiosDirectoryPathChanged(IO.DirectoryPath directoryPath)
        {
            // The null-conditional call means that setting the path with no subscribers does
            // nothing beyond storing it.
            StudiosDirectoryPathChanged?.Invoke(this, new SingleValueEventArgs<IO.DirectoryPath>(directoryPath));
        }

        #endregion
    }

    internal class ItemPreviewWithStudioGenerationSettingKeys
    {
        public const ushort StudiosDirectoryPath = 2;
        public const ushort PreviewWithStudioGenerationSettings = 2;
    }
}
