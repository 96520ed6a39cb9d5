using System;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Components.ManageExternalFiles;
using Connecter.Components.WhatsNew;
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
            mMessageMediator.RegisterHandler<ShowRatingMessage>(message => ShowDialog(new RatingWindow(message.IsNeverShowAgainVisible)));
            mMessageMediator.RegisterHandler<ShowManageExternalFilesWindow>(message => mManageExternalFilesPresenterService.Value.Show(message.Params));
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
