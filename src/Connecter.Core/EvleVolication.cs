/*
 * Serves as the WPF Application base for Connecter, offering protected startup and shutdown steps
 * for a derived app to call. Services come from CompositionCore, so InitializeComposition must run
 * first; InitializeSettings and InitializeUpdater set mSettings and mUpdater, which workspace
 * activation, analytics and the crash handlers read later. Shutdown is explicit:
 * ShutDownApplicationAsync asks an overridable condition check, then sends mediator messages and
 * runs hooks before calling Shutdown. Unhandled dispatcher and AppDomain exceptions release
 * resources and open a crash report, with a shared flag keeping the second handler from repeating
 * the first.
 */
using Connecter.Controls;
using Connecter.Extensibility;
using Connecter.Messaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Globalization;
using Connecter.Services;
using System.ComponentModel.Composition.Hosting;
using Connecter.Composition;
using sybelio.Diagnostics;

namespace Connecter
{
    public class EvleVolication : Application
    {        
        // Fields //////////////////////////////////////////////////////////////

        protected IMessageMediator mMediator;
        protected ISettingsManager mSettings;
        protected IUpdateManager mUpdater;
        protected IThemeManager mThemeManager;
        protected IWindowManager mWindowManager;
        /// <summary>
        /// Set by the dispatcher handler so the AppDomain handler can tell the crash was already
        /// reported and return early.
        /// </summary>
        protected bool mDispatcherUnhandledExceptionOccurred;


        // Properties //////////////////////////////////////////////////////////

        public static EvleVolication CurrentDCApp
        {
            // Null when the running Application is not an EvleVolication.
            get { return Current as EvleVolication; }
        }

        /// <summary>
        /// RestartApplication sets this, and ShutDownApplicationAsync clears it again when the
        /// shutdown conditions stop the shutdown.
        /// </summary>
        public bool IsShuttingDownIssuedByApplication
        {
            get;
            protected set;
        }

        public IDCMainWindow DcMainWindow
        {
            get { return MainWindow as IDCMainWindow; }
        }


        // Constructors ////////////////////////////////////////////////////////

        public EvleVolication()
        {
            // With OnExplicitShutdown, closing windows does not end the process; the app keeps
            // running until Shutdown is called, as ExecuteShutdownProcedureAsync and
            // OnUpdaterCloseAppNow do.
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // Threads that have no culture set explicitly format numbers and dates with the
            // invariant culture, whatever the user's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        }


        // Methods /////////////////////////////////////////////////////////////

        protected void InitializeComposition(IEnumerable<string> appModulesDirs, string libDir, IEnumerable<string> pluginAssemblies)
        {
            // The fixed lib DLL paths are merged with the plugin assemblies. Union drops any path
            // that appears in both lists, and ToArray fixes the list before it goes to the
            // composer.
            var dllsFromLibFolder = this.GetDllsFromLibFolder(libDir);
            var composer = new DirsComposer(appModulesDirs, pluginAssemblies.Union(dllsFromLibFolder).ToArray());
            // The composer must be applied before CompositionCore.Initialize. Every later
            // CompositionCore.Get in this class depends on this method having run.
            CompositionContainerInitializer.ApplyComposer(composer);
            Composition.CompositionCore.Initialize();
        }

        /// <summary>
        /// Builds full paths only. A file that is not there is caught and logged by DirsComposer's
        /// assembly loop and does not stop composition.
        /// </summary>
        private string[] GetDllsFromLibFolder(string libDir)
        {
            // We are not sure that all of these dlls will eventually exist - hence the "magick-string-problem" - 
            // but frankly we will have too long assembly strings in the lib folder as xml config file  
            return new[] 
            {
                Path.Combine(libDir, "sybelio.api.dll"), 
                Path.Combine(libDir, "sybelio.FileFormats.Blender.dll"), 
                Path.Combine(libDir, "sybelio.FileFormats.C4D.dll"),
			    Path.Combine(libDir, "Sybelio.FileFormats.Dwg.dll"),
                Path.Combine(libDir, "Sybelio.FileFormats.Ies.dll"),
                Path.Combine(libDir, "sybelio.FileFormats.Max.dll"),
                Path.Combine(libDir, "Sybelio.FileFormats.Skp.dll"),
                Path.Combine(libDir, "Sybelio.FileFormats.Revit.dll"),
			    Path.Combine(libDir, "Sybelio.FileFormats.OpenNURBS.dll")
			};
        }

        protected UpdateState InitializeUpdater(string applicationPath)
        {
            mUpdater = CompositionCore.Get<IUpdateManager>();
            // The handler is attached before Initialize, so a close request raised during
            // initialization already reaches OnUpdaterCloseAppNow.
            mUpdater.CloseAppNow += this.OnUpdaterCloseAppNow;
            return mUpdater.Initialize(applicationPath);
        }

        protected void InitializeSettings(string applicationDataDir, string defaultUserDataDirectory, string pluginsDataDir, string logsDir, string libDir)
        {
            // Must run before InitializeAnalytics and workspace activation, because both read
            // mSettings.
            mSettings = CompositionCore.Get<ISettingsManager>();
            mSettings.Initialize(applicationDataDir, defaultUserDataDirectory, pluginsDataDir, logsDir, libDir);
        }

        protected bool InitializeWorkspace(ApplicationInitializationContext initializationContext)
        {
            var workspaceManagers = CompositionCore.GetMany<IWorkspaceManager>();
            var initializeWorkspaceManagersError = false;

            // The loop stops at the first manager whose Initialize throws. Managers after it stay
            // uninitialized, and startup is reported as failed.
            foreach (var workspaceManager in workspaceManagers)
            {
                try
                {
                    workspaceManager.Initialize();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while initializing workspace manager {0}", workspaceManager.WorkspaceType);
                    initializeWorkspaceManagersError = true;
                    break;
                }
            }

            if (initializeWorkspaceManagersError)
            {
                var messageDialog = CompositionCore.Get<IMessageDialog>();

                // The Yes button is captioned OK and the No button opens the feedback channel, so
                // only a No result leads to an action.
                var dialogOptions = new MessageDialogOptions
                {
                    MessageType = MessageDialogType.Error,
                    Message = "Sorry... an error occured while starting Connecter\n\nContact support for more informaction",
                    ButtonOptions = MessageDialogButtonOption.YesNo,
                    YesButtonCaption = "OK",
                    NoButtonCaption = "Contact Our Support"
                };

                var result = messageDialog.ShowDialog(dialogOptions);
                if (result == MessageDialogResult.No)
                {
                    this.GetFeedbacker().Open();
                }

                // Returning false tells the caller that startup failed. This path does not close
                // the splash.
                return false;
            }
            else
            {
                // If no manager has a connection to any workspace, the user is sent to create or
                // browse one. Otherwise the last used workspace is activated, and if that fails
                // the management view is shown. Both cases return true.
                var hasConnectionsToWorkspaces = workspaceManagers.Any(m => m.HasConnectionsToWorkspaces());
                if (!hasConnectionsToWorkspaces)
                {
                    initializationContext.CloseSplashScreen();
                    mMediator.SendMessage<string>(ViewMessages.ShowCreateBrowseWorkspacesView);
                }
                else if (!ActivateLastUsedWorkspace(workspaceManagers))
                {
                    initializationContext.CloseSplashScreen();
                    mMediator.SendMessage<string>(ViewMessages.ShowWorkspaceManagementView);
                }

                return true;
            }
        }

        private bool ActivateLastUsedWorkspace(IEnumerable<IWorkspaceManager> workspaceManagers)
        {
            // A stored type of Unknown falls back to the first manager by priority that has a last
            // used workspace, or to Personal.
            var activeWorkspaceType = ApplicationConfiguration.GetActiveWorkspaceType();
            if (activeWorkspaceType == WorkspaceType.Unknown)
            {
                activeWorkspaceType = GetDefaultWorkspaceType(workspaceManagers);
            }
            Log.Info("Workspace type is {0}", activeWorkspaceType);

            var workspaceManager = workspaceManagers.FirstOrDefault(m => m.WorkspaceType == activeWorkspaceType);
            // This throw sits outside the try below, so a missing manager ends startup with
            // UnrecoverableException instead of returning false.
            if (workspaceManager == null)
            {
                throw new UnrecoverableException(string.Format("Cannot find WorkspaceManager for WorkspaceType {0}", activeWorkspaceType));
            }

            try
            {
                IWorkspace workspace;
                // On success the activated workspace is registered with the settings manager
                // before the method reports true.
                if (TryActivateWorkspace(workspaceManager, out workspace))
                {
                    mSettings.InitializeActiveWorkspace(workspace);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error activating last active {0} workspace", activeWorkspaceType);
            }

            // Reached both when activation returns false and when activation or settings
            // registration throws.
            mUpdater.Wait();

            return false;
        }

        private bool TryActivateWorkspace(IWorkspaceManager workspaceManager, out IWorkspace workspace)
        {
            try
            {
                // A false result is logged and returned as it is. In this method the updater wait
                // happens only after an exception.
                if (!workspaceManager.TryActivateStartupWorkspace(out workspace))
                {
                    Log.Info("Activating workspace {0} failed", workspaceManager.WorkspaceType);
                    return false;
                }

                Log.Info("Activating workspace {0}", workspace.Location);
                return true;
            }
            catch (Exception ex)
            {
                // Each known workspace exception gets its own log text, a UserException is logged
                // with its own message, and anything else gets a generic one. None of them is
                // rethrown.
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

            // Reached only after an exception, and clears workspace before returning false.
            workspace = null;
            return false;
        }

        private WorkspaceType GetDefaultWorkspaceType(IEnumerable<IWorkspaceManager> workspaceManagers)
        {
            // Managers are tried in ascending ActivationOrderingPriority. With priorities 2 and 1
            // and a last used workspace in both, the one with priority 1 wins. If no manager has
            // one, Personal is used.
            foreach (var mgr in workspaceManagers.OrderBy(m => m.ActivationOrderingPriority))
            {
                if (mgr.HasLastUsedWorkspace())
                {
                    return mgr.WorkspaceType;
                }
            }

            return WorkspaceType.Personal;
        }

        protected void InitializeUITheme()
        {
            mThemeManager = CompositionCore.Get<IThemeManager>();
            mThemeManager.SetTheme("Default");
        }

        protected void InitializeAnalytics()
        {
            // Reads mSettings, so InitializeSettings must have run first. When analytics is not
            // allowed, Analytics.Start is not called.
            if (mSettings.AllowAnalytics)
            {
                Analytics.Start();
            }
        }

        protected void ShowMainWindow()
        {
            // The window manager is resolved on the first call and kept in mWindowManager for
            // later calls.
            if (mWindowManager == null) 
                mWindowManager = Connecter.Composition.CompositionCore.Get<IWindowManager>();
            mWindowManager.MainWindow.Show();
        }

        protected void EnsureWorkingDirs(string applicationDataDir, string defaultUserDataDirectory, string pluginsDataDir)
        {
            // Each directory is created only if it is missing. CreateDirectory also creates any
            // missing parent folders.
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
            // Needs InitializeUpdater to have set mUpdater.
            mUpdater.CheckForUpdate();
        }

        private IFeedbacker GetFeedbacker()
        {
            return Composition.CompositionCore.Get<IFeedbacker>();
        }

        protected void RegisterForUnhandledExceptionsAndFailedContracts()
        {
            // The dispatcher event covers UI-thread exceptions and the AppDomain event covers
            // other threads. Code Contracts failures are only logged.
            this.DispatcherUnhandledException += this.OnEvleVolicationDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += this.OnCurrentDomainUnhandledException;

            Contract.ContractFailed += this.OnContractFailed;
        }
        
        /// <summary>
        /// This method is async void, so callers cannot await the restart. The new process is
        /// started from the app's own assembly after Shutdown was requested, and only when the
        /// shutdown was not stopped.
        /// </summary>
        protected async void RestartApplication()
        {
            IsShuttingDownIssuedByApplication = true;

            var result = await ShutDownApplicationAsync();
            if (result == ShutdownAction.ContinueShutdown)
            {
                Process.Start(ResourceAssembly.Location);
            }
        }

        protected async Task<ShutdownAction> ShutDownApplicationAsync()
        {
            // The base conditions always return StopShutdown, so without an override no shutdown
            // happens and the flag is cleared.
            var action = await ExecuteShutdownContiionsAsync();
            switch (action)
            {
                case ShutdownAction.StopShutdown:
                    Log.Info("application shut down stopped");
                    IsShuttingDownIssuedByApplication = false;
                    break;
                case ShutdownAction.ContinueShutdown:
                    await ExecuteShutdownProcedureAsync();
                    break;
            }
            return action;
        }

        /// <summary>
        /// Derived apps override this to decide, possibly asynchronously, whether shutdown may go
        /// ahead; the default stops it.
        /// </summary>
        protected virtual Task<ShutdownAction> ExecuteShutdownContiionsAsync()
        {
            return Task.FromResult(ShutdownAction.StopShutdown);
        }

        protected virtual void OnBeforeShutDown()
        {
            // Does nothing by default
        }

        /// <summary>
        /// Returns a completed task by default. Overrides run asynchronous cleanup right before
        /// Shutdown.
        /// </summary>
        protected virtual Task OnShuttingDownAsync()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The order is fixed: the before-shutdown message, the synchronous hook, the
        /// is-shutting-down message, the asynchronous hook, and then Shutdown. A message send that
        /// throws is logged and shutdown continues, but an exception from either hook leaves
        /// Shutdown uncalled.
        /// </summary>
        private async Task ExecuteShutdownProcedureAsync()
        {
            Log.Info("application is shutting down ...");

            try
            {
                mMediator.SendMessage<string>("BeforeApplicationShutDownMessage");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while raising BeforeApplicationShutDown");
            }

            OnBeforeShutDown();

            try
            {
                mMediator.SendMessage<string>("ApplicationIsShuttingDownMessage");

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while raising ApplicationIsShuttingDown");
            }

            await OnShuttingDownAsync();

            this.Shutdown();
        }


        // Event Handlers //////////////////////////////////////////////////////

        private void OnUpdaterCloseAppNow(object sender, EventArgs e)
        {
            // Shuts down at once, without the shutdown conditions, messages or hooks.
            this.Shutdown();
        }

        private void OnEvleVolicationDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Set first, and e.Handled is left false, so when the same crash reaches the AppDomain
            // handler that handler skips its duplicate release and report.
            mDispatcherUnhandledExceptionOccurred = true;
            Log.Error(e.Exception, "Dispatcher Unhandled Exception!");
            Analytics.TrackException(e.Exception, "Dispatcher Unhandled Exception!");
            Analytics.Stop();

            // A failing message send is logged inside SendReleaseResourcesMessage, so the
            // AppComponentsManager release and the crash report still run.
            this.SendReleaseResourcesMessage();
            AppComponentsManager.ReleaseResources();
            mUpdater.Wait();

            this.GetFeedbacker().OpenForCrashReport();
        }

        private void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Skips everything when the dispatcher handler already handled this crash.
            if (mDispatcherUnhandledExceptionOccurred) 
                return;

            // Unlike the dispatcher handler, this handler releases resources before it logs and
            // tracks the exception.
            this.SendReleaseResourcesMessage();
            AppComponentsManager.ReleaseResources();
            mUpdater.Wait();

            // ExceptionObject is typed as object, so as gives null when the thrown object is not
            // an Exception.
            var ex = e.ExceptionObject as Exception;
            Log.Error(ex, "AppDomain Unhandled Exception!");
            Analytics.TrackException(ex, "AppDomain Unhandled Exception!");
            Analytics.Stop();

            this.GetFeedbacker().OpenForCrashReport();
        }

        protected void SendReleaseResourcesMessage()
        {
            try
            {
                // Send failures are logged rather than rethrown, so the crash handlers that call
                // this go on to release the remaining resources.
                mMediator.SendMessage<string>("ReleaseResourcesnMessage");
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Error while sending {0}", "ReleaseResourcesnMessage");
            }
        }

        private void OnContractFailed(object sender, ContractFailedEventArgs e)
        {
            // Only logs the failure; the handler does not call SetHandled.
            Log.Error(e.OriginalException, "contract has failed - Condition: {0}, Message: {1}", e.Condition, e.Message);
        }
    }
}
