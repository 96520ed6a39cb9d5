using System;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Extensibility;
using Connecter.Messaging;
using Connecter.ViewModels;
using Connecter.Views;

namespace Connecter.Services
{
    /// <summary>
    /// Opens a store product's details window (WebProductDetailsWindow) on the tab that the
    /// products' messages name (ShowWebProductGalleryMessage, ShowWebProductDescriptionMessage,
    /// ShowWebProductFilesMessage, sent by the product tiles and the gallery's "match product
    /// files" state). The window is modeless, as the files tab's matching is started by the
    /// message sent right after the files message; one is open at a time, since the files tab of
    /// every open window answers that message. Set up as a core initialization step.
    /// </summary>
    [Export(typeof(ICoreInitializationAction))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class WebProductDetailsPresenter : ICoreInitializationAction
    {
        private readonly IMessageMediator mMessageMediator;
        private Window mOpenWindow;

        [ImportingConstructor]
        public WebProductDetailsPresenter(IMessageMediator messageMediator)
        {
            mMessageMediator = messageMediator;
        }

        public double OrderingPriority => 0;

        public void Execute()
        {
            mMessageMediator.RegisterHandler<ShowWebProductGalleryMessage>(message => Show(message.WebProduct, viewModel => viewModel.SwitchToGalleryTab()));
            mMessageMediator.RegisterHandler<ShowWebProductDescriptionMessage>(message => Show(message.WebProduct, viewModel => viewModel.SwitchToDescriptionTab()));
            mMessageMediator.RegisterHandler<ShowWebProductFilesMessage>(message => Show(message.WebProduct, viewModel => viewModel.SwitchToFilesTab()));
        }

        private void Show(object webProduct, Action<IWebProductDetailsViewModel> switchToTab)
        {
            if (mOpenWindow != null)
                mOpenWindow.Close();

            var window = new WebProductDetailsWindow();
            var owner = Application.Current.MainWindow;
            if (owner != null && owner != window)
                window.Owner = owner;

            var viewModel = (IWebProductDetailsViewModel)window.DataContext;
            viewModel.Initialize(webProduct);
            switchToTab(viewModel);

            window.Closed += (sender, e) =>
            {
                if (mOpenWindow == window)
                    mOpenWindow = null;
            };
            mOpenWindow = window;
            window.Show();
        }
    }
}
