using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Components.WhatsNew;
using Connecter.Extensibility;
using Connecter.Messaging;
using Connecter.Views;

namespace Connecter.Services
{
    /// <summary>
    /// Opens the views that the view messages (<see cref="ViewMessages"/>) name when the main
    /// area and the workspace managers send them through the message mediator. Set up as a core
    /// initialization step, so messages sent while the workspace opens are already heard.
    /// Views come up modal, owned by the main window when there is one.
    /// </summary>
    [Export(typeof(IViewMessagesHandler))]
    [Export(typeof(ICoreInitializationAction))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ViewMessagesHandler : IViewMessagesHandler, ICoreInitializationAction
    {
        private readonly IMessageMediator mMessageMediator;
        private bool mIsInitialized;

        [ImportingConstructor]
        public ViewMessagesHandler(IMessageMediator messageMediator)
        {
            mMessageMediator = messageMediator;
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
