using System;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Opens the previews-with-studios actions queue window, modeless and at most once.
    /// </summary>
    [Export(typeof(IPreviewWithStudioGenerationActionsQueuePresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PreviewWithStudioGenerationActionsQueuePresenterService : DispatcherObjectBase<IPreviewWithStudioGenerationActionsQueuePresenterService>, IPreviewWithStudioGenerationActionsQueuePresenterService
    {
        public event EventHandler QueueOpened;
        public event EventHandler QueueClosed;

        private PreviewWithStudioGenerationActionsQueueWindow mWindow;

        public bool IsQueueVisible => mWindow != null;

        [ImportingConstructor]
        public PreviewWithStudioGenerationActionsQueuePresenterService(IDispatcherService dispatcher) : base(dispatcher)
        {
        }

        public void Show()
        {
            // While the window is open, showing again only brings it forward.
            if (mWindow != null)
            {
                mWindow.Activate();
                return;
            }

            mWindow = new PreviewWithStudioGenerationActionsQueueWindow
            {
                Owner = Application.Current.MainWindow
            };
            mWindow.Closed += OnWindowClosedEventHandler;

            QueueOpened?.Invoke(this, EventArgs.Empty);

            mWindow.Show();
        }

        private void OnWindowClosedEventHandler(object sender, EventArgs e)
        {
            mWindow.Closed -= OnWindowClosedEventHandler;
            mWindow = null;

            QueueClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
