/*
 * Holds teamwork state shared as a single MEF instance: active user, active workspace, hosted
 * configuration, attributes route and application GUID. One ReaderWriterLockSlim guards the
 * writes. The application GUID is loaded lazily from the settings provider on first read.
 * Initialize sets the user, workspace and configuration once and ignores later calls.
 */
using sybelio.ComponentModel;
using System.ComponentModel.Composition;
using System.Threading;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork
{
    [Export(typeof(ITeamworkModuleState))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class TeamworkModuleState : NotifyingPropertyChangeObject, ITeamworkModuleState
    {
        #region Fields
        private readonly ReaderWriterLockSlim mLock;
        private readonly ITeamworkSettingsDataProvider mSettingsDataProvider;
        /// <summary>
        /// Set by the first Initialize and never cleared, so only that first call has any effect.
        /// </summary>
        private bool mIsInitialized;

        // Application specific
        private string mApplicationGUID;

        // Settings
        private AttributesRoute mRepositoryAttributesRoute;
        #endregion

        #region Public properties
        /// <summary>
        /// Assigned only inside Initialize; this getter reads without taking mLock.
        /// </summary>
        public ITeamworkWorkspace ActiveWorkspace
        {
            get;
            private set;
        }

        public ITeamworkWorkspaceUser ActiveUser
        {
            get;
            private set;
        }

        public string ApplicationGUID
        {
            get
            {
                // Lock-free fast path once loaded. A null or empty provider result is not kept, so
                // every later read takes the lock and calls the provider again.
                if (!string.IsNullOrEmpty(mApplicationGUID))
                    return mApplicationGUID;

                return mLock.DoUpgradeableRead(() =>
                {
                    // Rechecked under the lock because another thread may have loaded the GUID
                    // after the unlocked check.
                    if (string.IsNullOrEmpty(mApplicationGUID))
                        mLock.DoWrite(() =>
                        {
                            if (!string.IsNullOrEmpty(mApplicationGUID))
                                return;
                            mApplicationGUID = mSettingsDataProvider.GetApplicationGUID();
                        });
                    return mApplicationGUID;
                });
            }
        }
        public AttributesRoute RepositoryAttributesRoute
        {
            get => mLock.DoRead(() => mRepositoryAttributesRoute);
            // Both change notifications are raised while the write lock is held, so their handlers
            // run inside the lock.
            set => mLock.DoWrite(() =>
            {
                OnPropertyChanging(nameof(RepositoryAttributesRoute));
                mRepositoryAttributesRoute = value;
                OnPropertyChanged(nameof(RepositoryAttributesRoute));
            });
        }
        /// <summary>
        /// Unset until Initialize assigns it.
        /// </summary>
        public HostedWorkspaceConfiguration HostedWorkspaceConfiguration { get; private set; }
        #endregion

        #region Constructor
        [ImportingConstructor]
        public TeamworkModuleState(ITeamworkSettingsDataProvider settingsDataProvider)
        {
            mSettingsDataProvider = settingsDataProvider;
            // Routing starts at Default until the setter replaces it.
            mRepositoryAttributesRoute = AttributesRoute.Default;
            mLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Sets state
        /// </summary>
        /// <param name="user">Current user.</param>
        /// <param name="workspace">Current workspace.</param>
        /// <param name="configuration">The current hosted aliasworkspace configuration.</param>
        public void Initialize(ITeamworkWorkspaceUser user, ITeamworkWorkspace workspace, HostedWorkspaceConfiguration configuration)
        {
            // The flag check and all three assignments happen in one write section, so two
            // concurrent Initialize calls cannot both pass the check.
            mLock.DoWrite(() =>
            {
                if (mIsInitialized)
                    return;

                ActiveUser = user;
                ActiveWorkspace = workspace;
                HostedWorkspaceConfiguration = configuration;
                mIsInitialized = true;
            });
        }
        #endregion
    }
}
