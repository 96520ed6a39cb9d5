using System;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Components.ManageExternalFiles;
using Connecter.Components.WhatsNew;
using Connecter.Controls;
using Connecter.Extensibility;
using Connecter.Messaging;
using Connecter.Views;

namespace Connecter.Services
{
    /// <summary>
    /// Opens the views that the view messages (<see cref="ViewMessages"/>, and the rating message)
    /// name when the main area and the workspace managers send them through the message mediator.
    /// Set up as a core initialization step, so messages sent while the workspace opens are
    /// already heard.
    /// Views come up modal, owned by the main window when there is one.
    /// </summary>
    [Export(typeof(IViewMessagesHandler))]
    [Export(typeof(ICoreInitializationAction))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ViewMessagesHandler : IViewMessagesHandler, ICoreInitializationAction
    {
        private readonly IMessageMediator mMessageMediator;
        private readonly Lazy<IManageExternalFilesPresenterService> mManageExternalFilesPresenterService;
        private bool mIsInitialized;

        [ImportingConstructor]
        public ViewMessagesHandler(IMessageMediator messageMediator, Lazy<IManageExternalFilesPresenterService> manageExternalFilesPresenterService)
        {
            mMessageMediator = messageMediator;
            mManageExternalFilesPresenterService = manageExternalFilesPresenterService;
        }

        public double OrderingPriority => 0;

        public void Execute()
        {
            Initialize();
        }

        public void Initialize()
        {
            if (mIsInitialized)
                return;

            mIsInitialized = true;
            mMessageMediator.RegisterHandler(ViewMessages.ShowWhatsNew, () => ShowDialog(new WhatsNewWindow()));
            mMessageMediator.RegisterHandler(ViewMessages.ShowAboutView, () => ShowDialog(new AboutWindow()));
            mMessageMediator.RegisterHandler(ViewMessages.ShowPreferencesView, () => ShowDialog(new ApplicationSettingsWindow(SettingsWindowMode.Normal)));
            mMessageMediator.RegisterHandler(ViewMessages.ShowAssetTypesView, () => ShowDialog(new CommonWindow(new ManageFileTypesView())));
            mMessageMediator.RegisterHandler(ViewMessages.ShowManageCustomPropertiesView, () => ShowDialog(new CommonWindow(new ManageCustomPropertiesView())));
            // No workspace connection yet (first run) and a last workspace that fails to open both
            // land on the one workspaces screen: it creates, browses for and activates workspaces.
            mMessageMediator.RegisterHandler(ViewMessages.ShowWorkspaceManagementView, ShowWorkspacesView);
            mMessageMediator.RegisterHandler(ViewMessages.ShowCreateBrowseWorkspacesView, ShowWorkspacesView);
            mMessageMediator.RegisterHandler<ShowRatingMessage>(message => ShowDialog(new RatingWindow(message.IsNeverShowAgainVisible)));
            mMessageMediator.RegisterHandler<ShowManageExternalFilesWindow>(message => mManageExternalFilesPresenterService.Value.Show(message.Params));
        }

        /// <summary>
        /// While the program starts (the start sends the workspace messages) there is no main
        /// window yet, and the first window made becomes the application's main window: a
        /// CommonWindow would then own itself. The view opens in a window of its own there, which
        /// gives the main window role back when it closes.
        /// </summary>
        private static void ShowWorkspacesView()
        {
            if (Application.Current.MainWindow != null)
            {
                ShowDialog(new CommonWindow(new WorkspacesManagementView()));
                return;
            }

            var view = new WorkspacesManagementView();
            var window = new WindowBase
            {
                Title = "Workspaces",
                Content = view,
                DataContext = view.DataContext,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            window.ShowDialog();
            if (Application.Current.MainWindow == window)
                Application.Current.MainWindow = null;
        }

        private static void ShowDialog(Window window)
        {
            var owner = Application.Current.MainWindow;
            if (owner != null && owner != window)
                window.Owner = owner;

            window.ShowDialog();
        }
    }
}
