using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Composition;
using Connecter.Diagnostics;
using Connecter.Extensibility;
using Connecter.Messaging;
using sybelio.Diagnostics;

namespace Connecter
{
    /// <summary>
    /// The program's start: calls the init helpers of <see cref="EvleVolication"/> in the order
    /// their comments require, then starts the application components, shows the main window and
    /// runs the startup actions. Closing the main window (or the shutdown/restart messages) goes
    /// through the base's shutdown path.
    /// </summary>
    public class App : EvleVolication
    {
        /// <summary>
        /// Resource of this assembly (build action Resource) the splash screen shows.
        /// </summary>
        private const string SplashScreenResourceName = "SplashScreen.png";

        private readonly TracerXLoggerConfiguration mLoggerConfiguration = new TracerXLoggerConfiguration();

        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var folders = StartFolders.ForCurrentUser();
            EnsureWorkingDirs(folders.ApplicationDataDirectory, folders.DefaultUserDataDirectory, folders.PluginsDataDirectory);
            mLoggerConfiguration.Initialize(folders.LogsDirectory);
            Log.SetLoggerFactory(mLoggerConfiguration.LoggerFactory);
            Log.Info("application is starting ...");

            using (var initializationContext = new ApplicationInitializationContext(SplashScreenResourceName))
            {
                initializationContext.ShowSplashScreen();

                // Read by InitializeWorkspace (the last active workspace type).
                ApplicationConfiguration.Initialize(folders.ApplicationDataDirectory);

                // Installed add-ons (their pending removals, updates and installs applied first)
                // join the composition.
                PluginManager.Initialize(folders.PluginsDataDirectory, folders.ApplicationDataDirectory);
                InitializeComposition(folders.ModulesDirectories, folders.LibDirectory, PluginManager.GetPluginAssemblyPaths());
                mMediator = CompositionCore.Get<IMessageMediator>();
                mMediator.RegisterHandler(MediatorActionMessages.ShutdownApplication, OnShutdownApplicationMessage);
                mMediator.RegisterHandler(MediatorActionMessages.RestartApplication, RestartApplication);
                // Sent by the preview tools when the last open tool closes.
                mMediator.RegisterHandler(MediatorActionMessages.ActivateMainWindow, () => MainWindow?.Activate());
                // The workspace actions make the chosen workspace the startup one and then send
                // this message: the start activates the startup workspace of the stored type, so a
                // restart opens it.
                mMediator.RegisterHandler<ActivateWorkspaceMessage>(message =>
                {
                    ApplicationConfiguration.SetActiveWorkspaceType(message.Workspace.WorkspaceType);
                    RestartApplication();
                });

                InitializeSettings(folders.ApplicationDataDirectory, folders.DefaultUserDataDirectory, folders.PluginsDataDirectory, folders.LogsDirectory, folders.LibDirectory);
                InitializeUpdater(ResourceAssembly.Location);
                RegisterForUnhandledExceptionsAndFailedContracts();
                InitializeUITheme();
                AppActions.ExecuteCoreInitializationActions(CompositionCore.GetMany<ICoreInitializationAction>());

                if (!InitializeWorkspace(initializationContext))
                {
                    Shutdown();
                    return;
                }

                InitializeAnalytics();
                // The window manager imports the main window, which so becomes the application's
                // MainWindow before the components initialize: the keyboard service hooks its key
                // events on it there. ShowMainWindow shows it afterwards.
                mWindowManager = CompositionCore.Get<IWindowManager>();
                AppComponentsManager.Initialize();
                AppComponentsManager.Start();
                // The view models made with the main window wait for these: the tool and
                // integration plug-ins are initialized, then the settings read before the window shows.
                mMediator.SendMessage<string>(MediatorNotificationMessages.ApplicationInitializing);
                mMediator.SendMessage<string>(MediatorNotificationMessages.BeforeApplicationFullyInitialized);

                ShowMainWindow();
                mWindowManager.MainWindow.Closing += OnMainWindowClosing;
            }

            AppActions.ExecuteInitializationActions(CompositionCore.GetMany<IInitializationAction>());
            // Plug-ins join their drop-downs, saved view settings and notifications load.
            mMediator.SendMessage<string>(MediatorNotificationMessages.ApplicationFullyInitialized);
            await AppActions.ExecuteStartupActionsAsync(CompositionCore.GetMany<IStartupAction>());
        }

        protected override Task<ShutdownAction> ExecuteShutdownContiionsAsync()
        {
            return AppActions.ExecuteShutdownConditionsAsync(CompositionCore.GetMany<IShutDownCondition>());
        }

        protected override void OnBeforeShutDown()
        {
            AppComponentsManager.BeforeShutDown();
        }

        protected override async Task OnShuttingDownAsync()
        {
            await AppActions.ExecuteShutdownActionsAsync(CompositionCore.GetMany<IShutdownAction>());
            AppComponentsManager.ShutDown();
            Analytics.Stop();
        }

        /// <summary>
        /// A close the application did not issue is turned into the application's shutdown, which
        /// may be stopped by a shutdown condition; the close the shutdown itself makes goes on.
        /// </summary>
        private async void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            if (IsShuttingDownIssuedByApplication)
                return;

            e.Cancel = true;
            IsShuttingDownIssuedByApplication = true;
            await ShutDownApplicationAsync();
        }

        private async void OnShutdownApplicationMessage()
        {
            IsShuttingDownIssuedByApplication = true;
            await ShutDownApplicationAsync();
        }
    }
}
