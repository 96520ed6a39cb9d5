/*
 * Application component that, unless switched off in its settings, creates a workspace events
 * monitor at start, registers it as a background process and starts it, then stops it at shutdown.
 * Initialize reads the enabled flag, Start builds the hosted or serverless monitor for the active
 * workspace, and ShutDown stops it. All imported IWorkspaceEventsHandler parts are passed to
 * whichever monitor is built.
 */
namespace Connecter.Teamwork
{
    #region using...

    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using Connecter.Extensibility;

    #endregion

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IApplicationComponent))]
    internal class WorkspaceEventsMonitor : ApplicationComponentBase
    {
        #region Private classes

        /// <summary>
        /// Keys used with the settings provider for this component.
        /// </summary>
        static class WorkspaceEventsMonitorSettings
        {
            public const ushort IsEnabled = 1;
        }

        #endregion

        #region Private members

        readonly ITeamworkModuleState mTeamworkModuleState;
        readonly IComponentSettingsProvider mSettingsProvider;
        readonly IEnumerable<IWorkspaceEventsHandler> mHandlers;
        readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        readonly IHostedTeamworkUserSettingsProviderFactory mTeamworkUserSettingsProviderFactory;
        
        /// <summary>
        /// Set by Initialize; Start does nothing while it is false.
        /// </summary>
        bool mIsEnabled;
        /// <summary>
        /// Null until Start runs with the component enabled, which is why ShutDown checks it.
        /// </summary>
        WorkspaceEventsMonitorBase mMonitor;
        
        #endregion

        #region Constructor

        [ImportingConstructor]
        public WorkspaceEventsMonitor(ITeamworkModuleState teamworkModuleState,
                                      IComponentSettingsProvider settingsProvider,
                                      IBackgroundProcessesManager backgroundProcessesManager,
                                      IHostedTeamworkUserSettingsProviderFactory teamworkUserSettingsProviderFactory,
                                      [ImportMany] 
                                      IEnumerable<IWorkspaceEventsHandler> handlers)
        {
            mHandlers = handlers;
            mTeamworkModuleState = teamworkModuleState;
            mSettingsProvider = settingsProvider;
            mBackgroundProcessesManager = backgroundProcessesManager;
            mTeamworkUserSettingsProviderFactory = teamworkUserSettingsProviderFactory;
        }

        #endregion

        #region Overriden methods

        public override AppComponentInitResult Initialize()
        {
            mSettingsProvider.Initialize("WorkspaceEventsMonitor");

            // Defaults to enabled. A missing or unparsable stored value keeps true and writes true
            // back; for example, a stored "yes" fails bool.TryParse and is replaced, while "False"
            // disables the monitor.
            mIsEnabled = true;

            if (mSettingsProvider.Exists(WorkspaceEventsMonitorSettings.IsEnabled))
            {

                string value = mSettingsProvider.TryGetStringValue(WorkspaceEventsMonitorSettings.IsEnabled);
                bool isEnabled;

                if (bool.TryParse(value, out isEnabled))
                    mIsEnabled = isEnabled;
                else
                    mSettingsProvider.SetBoolValue(WorkspaceEventsMonitorSettings.IsEnabled, true);
            }
            else
                mSettingsProvider.SetBoolValue(WorkspaceEventsMonitorSettings.IsEnabled, true);

            // A disabled component reports Discard; Start also checks mIsEnabled on its own.
            if (!mIsEnabled)
                return AppComponentInitResult.Discard;

            return AppComponentInitResult.Keep;
        }

        public override void Start()
        {
            if (mIsEnabled)
            {
                // Every workspace type other than HostedTeamwork gets the serverless monitor;
                // ActiveWorkspace must be non-null here or this throws NullReferenceException.
                if (mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
                    mMonitor = new HostedWorkspaceEventsMonitor(mTeamworkModuleState, mHandlers, mTeamworkUserSettingsProviderFactory);
                else
                    mMonitor = new ServerlessWorkspaceEventsMonitor(mTeamworkModuleState, mHandlers);

                // Order: the monitor is initialized, then registered with the background processes
                // manager, and only then starts monitoring.
                mMonitor.Initialize();

                mBackgroundProcessesManager.RegisterProcess(mMonitor);
                mMonitor.StartMonitoring();
            }
        }

        public override void ShutDown()
        {
            // Null when the component was disabled or Start never ran, in which case there is
            // nothing to stop.
            if (mMonitor != null)
                mMonitor.StopMonitoring();
        }

        #endregion
    }
}
