/*
 * Serves as the WPF Application base for the desktop client, offering protected startup steps that
 * a derived application calls in turn: working directories, MEF composition, settings, updater,
 * workspace activation, theme, integration, analytics and the main window. Later steps use state
 * that earlier ones stored in protected fields, so InitializeSettings and InitializeUpdater must
 * run before InitializeWorkspace, and mMediator must be set by then. ShutDownApplication sends two
 * mediator notifications around virtual hooks before ending the app. Unhandled dispatcher and
 * AppDomain exceptions are logged, tracked in analytics and followed by a bug report window.
 */
namespace Connecter
{
    using sybelio.Diagnostics;
    using sybelio.Diagnostics.Contract;
    using Connecter.Controls;
    using Connecter.Integration;
    using Connecter.Messaging;
    using Connecter.Services;
    using System.Collections.Generic;
    using System.Diagnostics.Contracts;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Composition;
    using sybelio.Utilities;

    public class EvleVolication : Application
    {
        /// <summary>
        /// Null when the running Application is not this type.
        /// </summary>
        public static EvleVolication CurrentDCApp => Current as EvleVolication;

        /// <summary>
        /// Null until MainWindow holds a window that implements IDCMainWindow.
        /// </summary>
        public IDCMainWindow DcMainWindow => MainWindow as IDCMainWindow;

        protected IMessageMediator mMediator;
        protected ISettingsManager mSettings;
        protected IUpdateManager mUpdater;
        protected IThemeManager mThemeManager;
        protected IWindowManager mWindowManager;
        /// <summary>
        /// Set by the dispatcher handler so that the AppDomain handler does not report the same
        /// crash a second time.
        /// </summary>
        protected bool mDispatcherUnhandledExceptionOccurred;

        public EvleVolication()
        {
            // Closing windows does not end the process; only an explicit Shutdown does, as in
            // ShutDownApplication or the updater's CloseAppNow handler.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        protected void InitializeComposition(IEnumerable<string> appModulesDirs, 
            string libDir, IEnumerable<string> pluginAssemblies)
        {
            var dllsFromLibFolder = GetDllsFromLibFolder(libDir);

            // Union drops duplicate paths using ordinal string equality. A plugin path that
            // exactly matches a lib path gets one catalog, but the same path in different casing
            // gets two.
            var composer = new DirsComposer(appModulesDirs, pluginAssemblies.Union(dllsFromLibFolder).ToArray());

            // Assemblies AND AppModules MUST be initialized BEFORE CompositionCore is initialized
            // because the CompositionContainer is created in CompositionCore ctor 
            CompositionContainerInitializer.ApplyComposer(composer);
            CompositionCore.Initialize();
        }

        private string[] GetDllsFromLibFolder(string libDir)
        {
            // Fixed list of nine assembly paths under libDir. DirsComposer logs and skips any file
            // that fails to load, so a missing one does not stop startup.
            return new[]
            {
                Path.Combine(libDir, "sybelio.api.dll"),
                Path.Combine(libDir, "sybelio.FileFormats.Blender.dll"),
                Path.Combine(libDir, "sybelio.FileFormats.C4D.dll"),
                Path.Combine(libDir, "Sybelio.FileFormats.Dwg.dll"),
                Path.Combine(libDir, "Sybelio.FileFormats.Ies.dll"),
                Path.Combine(libDir, "sybelio.FileFormats.Max.dll"),
                Path.Combine(libDir, "Sybelio.FileFormats.Pdf.dll"),
                Path.Combine(libDir, "Sybelio.FileFormats.Skp.dll"),
                Path.Combine(libDir, "Sybelio.FileFormats.Revit.dll")
            };
        }

        protected UpdateState InitializeUpdater(string applicationPath)
        {
            mUpdater = CompositionCore.Get<IUpdateManager>();
            // Subscribed before Initialize, so a close request raised while the updater
            // initializes already reaches the handler.
            mUpdater.CloseAppNow += OnUpdaterCloseAppNow;
            return mUpdater.Initialize(applicationPath);
        }

        protected void InitializeSettings(string applicationDataDir,
            string defaultUserDataDirectory,
            string pluginsDataDir,
            string logsDir,
            string libDir)
        {
            mSettings = CompositionCore.Get<ISettingsManager>();

            mSettings.Initialize(applicationDataDir, defaultUserDataDirectory,
                pluginsDataDir, logsDir, libDir);
        }
        
        /// <summary>
        /// Returns false only when a workspace manager fails to initialize, after showing an error
        /// with a support button. Otherwise it returns true, even when no workspace was activated
        /// and a workspace view was shown instead. Requires mMediator, mSettings and mUpdater to be
        /// set.
        /// </summary>
        protected bool InitializeWorkspace(ApplicationInitializationContext initializationContext)
        {
            // This sequence is enumerated again by Any, FirstOrDefault and OrderBy further on.
            var workspaceManagers = CompositionCore.GetMany<IWorkspaceManager>();

            bool hasError = false;
            foreach (var workspaceManager in workspaceManagers)
            {
                try
                {
                    workspaceManager.Initialize();
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex, "Error while initializing workspace manager {0}", workspaceManager.WorkspaceType);
                    hasError = true;
                    // The first failure ends the loop, so the remaining managers are never
                    // initialized.
                    break;
                }
            }

            if (hasError)
            {
                // The support button's action reads mSettings only when it is clicked.
                mMediator.SendMessage(
                    new ShowErrorMessage(
                        "Sorry... an error occured while starting Connecter\n\nContact support for more informaction",
                        new MessageDialogButtonInfo("OK"), new MessageDialogButtonInfo("Contact Our Support",
                            () => Feedbacker.Open(mSettings.LogsDirectory.FullPath))));
                return false;
            }

            // Two cases show a view instead of an active workspace: no manager has any connection,
            // or the last used workspace could not be activated. In both cases the splash is
            // closed before the view is requested.
            var hasConnections = workspaceManagers.Any(m => m.HasConnectionsToWorkspaces());
            if (!hasConnections)
            {
                // no workspace connections
                initializationContext.CloseSplashScreen();
                mMediator.SendMessage(ViewMessages.ShowCreateBrowseWorkspacesView);
            }
            else if (!ActivateLastUsedWorkspace(workspaceManagers))
            {
                // no last used or unable to activate workspace (doesn't exist)
                initializationContext.CloseSplashScreen();
                mMediator.SendMessage(ViewMessages.ShowWorkspaceManagementView);
            }

            return true;
        }

        /// <summary>
        /// Takes the saved workspace type, or the default type on a first launch, finds that type's
        /// manager and activates its startup workspace. On success the workspace is handed to the
        /// settings.
        /// </summary>
        private bool ActivateLastUsedWorkspace(IEnumerable<IWorkspaceManager> workspaceManagers)
        {
            var lastActiveWorkspaceType = 
                ApplicationConfiguration.GetActiveWorkspaceType();

            if (lastActiveWorkspaceType == WorkspaceType.Unknown)
            {
                // Set default ordering of Workspaces when launching Connecter for the first time
                lastActiveWorkspaceType = GetDefaultWorkspaceType(workspaceManagers);
            }

            Log.Info("Workspace type is {0}", lastActiveWorkspaceType);

            var workspaceManager = workspaceManagers.FirstOrDefault(m => m.WorkspaceType == lastActiveWorkspaceType);
            if (workspaceManager == null)
            {
                // Thrown outside the try below, so it propagates out of InitializeWorkspace.
                throw new UnrecoverableException(
                    string.Format("Cannot find WorkspaceManager for WorkspaceType {0}", lastActiveWorkspaceType));
            }

            try
            {
                IWorkspace workspace;
                if (TryActivateWorkspace(workspaceManager, out workspace))
                {
                    mSettings.InitializeActiveWorkspace(workspace);
                    return true;
                } 
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error activating last active {0} workspace", lastActiveWorkspaceType);
            }

            // Reached on both a false result and a caught exception. For the same failure,
            // TryActivateWorkspace may already have called Wait.
            mUpdater.Wait();
            return false;
        }

        private bool TryActivateWorkspace(IWorkspaceManager workspaceManager, out IWorkspace workspace)
        {
            try
            {
                // When the manager returns false, whatever it set through the out parameter is
                // passed back unchanged. Only the exception path resets workspace to null.
                if (!workspaceManager.TryActivateStartupWorkspace(out workspace))
                {
                    Log.Info("Activating workspace {0} failed", workspaceManager.WorkspaceType);
                    return false;
                }
                else
                {
                    Log.Info("Activating workspace {0}", workspace.Location);
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // The type checks run in order and only choose the log text; each exception ends
                // in a false result.
                if (ex is WorkspaceCorruptedException)
                {
                    Log.Error(ex, "Workspace is corrupted!");
                }
                else if (ex is WorkspaceAlreadyInUseException)
                {
                    Log.Error(ex, "Workspace is already in use!");
                }
                else if (ex is WorkspaceNotFoundException)
                {
                    Log.Error(ex, "Workspace not found!");
                }
                else if (ex is UserException)
                {
                    Log.Error(ex);
                }
                else
                {
                    Log.Error(ex, "Exception thrown while initializing workspace");

                }

                mUpdater.Wait();
            }

            workspace = null;
            return false;
        }

        private WorkspaceType GetDefaultWorkspaceType(IEnumerable<IWorkspaceManager> workspaceManagers)
        {
            // Managers are tried in ascending ActivationOrderingPriority. For example, if manager
            // A has priority 1 and no last used workspace, and B has priority 2 and one, A is
            // skipped and B's type is returned. If no manager has one, Personal is the fallback.
            foreach (var workspaceManager in workspaceManagers.OrderBy(m => m.ActivationOrderingPriority))
            {
                if (workspaceManager.HasLastUsedWorkspace())
                {
                    return workspaceManager.WorkspaceType;
                }
            }

            return WorkspaceType.Personal;
        }

        protected void InitializeUITheme()
        {
            mThemeManager = CompositionCore.Get<IThemeManager>();
            mThemeManager.SetTheme("Default");
        }

        protected void InitializeIntegration()
        {
            var im = CompositionCore.Get<IIntegrationManager>();
            // Pending messages are processed before listening starts.
            im.ProcessPendingMessages();
            im.StartListening();
        }

        protected void InitializeAnalytics()
        {
            // When analytics is not allowed, Start is never called, so every Analytics Track call
            // does nothing.
            if (mSettings.AllowAnalytics)
            {
                Analytics.Start();
            }
        }

        protected void ShowMainWindow()
        {
            // Resolved on first use and kept for later calls.
            if (mWindowManager == null)
            {
                mWindowManager = CompositionCore.Get<IWindowManager>();
            }

            mWindowManager.MainWindow.Show();
        }

        protected void EnsureWorkingDirs(string applicationDataDir, 
            string defaultUserDataDirectory, string pluginsDataDir)
        {
            // Only these three directories are created here. CreateDirectory also creates any
            // missing parent directories.
            if (!Directory.Exists(applicationDataDir))
            {
                Directory.CreateDirectory(applicationDataDir);
            }

            if (!Directory.Exists(pluginsDataDir))
            {
                Directory.CreateDirectory(pluginsDataDir);
            }

            if (!Directory.Exists(defaultUserDataDirectory))
            {
                Directory.CreateDirectory(defaultUserDataDirectory);
            }
        }

        protected void CheckForUpdate()
        {
            mUpdater.CheckForUpdate();
        }

        protected void RegisterForUnhandledExceptionsAndFailedContracts()
        {
            // WPF app dispatcher unhandled exception
            DispatcherUnhandledException += OnEvleVolicationDispatcherUnhandledException;

            // other threads unhandled exceptions
            System.AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;

            Contract.ContractFailed += OnContractFailed;
        }

        protected void RestartApplication()
        {
            ShutDownApplication();
            // Launches a new process from the location of the application's resource assembly,
            // after shutdown has been requested.
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
        }

        protected void ShutDownApplication()
        {
            Log.Info("application is shutting down ...");

            // Each notification send is wrapped, so a failing subscriber is logged and shutdown
            // continues. The virtual hooks are not wrapped, so an exception from an override stops
            // the sequence before Shutdown.
            try
            {
                mMediator.SendMessage(MediatorNotificationMessages.BeforeApplicationShutDown);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error while raising BeforeApplicationShutDown");
            }

            OnBeforeShutDown();

            try
            {
                mMediator.SendMessage(MediatorNotificationMessages.ApplicationIsShuttingDown);
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error while raising ApplicationIsShuttingDown");
            }

            OnShuttingDown();

            Shutdown();
        }

        /// <summary>
        /// Runs after BeforeApplicationShutDown has been sent and before ApplicationIsShuttingDown.
        /// </summary>
        protected virtual void OnBeforeShutDown()
        {
        }

        /// <summary>
        /// Runs after ApplicationIsShuttingDown has been sent, just before Shutdown.
        /// </summary>
        protected virtual void OnShuttingDown()
        {
        }

        private void OnUpdaterCloseAppNow(object sender, System.EventArgs e)
        {
            // Ends the app directly, without the notifications and hooks of ShutDownApplication.
            Shutdown();
        }

        private void OnEvleVolicationDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is left false, so the exception is not marked handled. The flag keeps the
            // AppDomain handler from reporting it again.
            mDispatcherUnhandledExceptionOccurred = true;

            Log.Error(e.Exception, "Dispatcher Unhandled Exception!");
            Analytics.TrackException(e.Exception, "Dispatcher Unhandled Exception!");
            Analytics.Stop();

            mUpdater.Wait();

            Feedbacker.OpenForBugReport(mSettings.LogsDirectory.FullPath);
        }

        private void OnCurrentDomainUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            if (mDispatcherUnhandledExceptionOccurred)
            {
                return;
            }

            mUpdater.Wait();

            // ExceptionObject may not be an Exception; exception is then null and is logged and
            // tracked as null.
            var exception = e.ExceptionObject as System.Exception;
            Log.Error(exception, "AppDomain Unhandled Exception!");
            Analytics.TrackException(exception, "AppDomain Unhandled Exception!");
            Analytics.Stop();

            Feedbacker.OpenForBugReport(mSettings.LogsDirectory.FullPath);
        }

        private void OnContractFailed(object sender, ContractFailedEventArgs e)
        {
            // Only logs the failure without marking it handled, so the contract runtime applies
            // its default behaviour.
            Log.Error(e.OriginalException,
                "contract has failed - Condition: {0}, Message: {1}",
                new object[] { e.Condition, e.Message });
        }
    }
}
