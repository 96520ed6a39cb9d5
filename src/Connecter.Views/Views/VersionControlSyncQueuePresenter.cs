/*
 * Shows a single non-modal sync queue window, owned by the main window, and reports its opening
 * and closing through two events. mWindow is the only state: it is non-null while the window is
 * open, which is what IsSyncQueueVisible reports. A second Show therefore does nothing.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Services;
using Connecter.UI.Items;

namespace Connecter.Views
{
    [Export(typeof(IVersionControlSyncQueuePresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class VersionControlSyncQueuePresenter : DispatcherObjectBase<IVersionControlSyncQueuePresenterService>, IVersionControlSyncQueuePresenterService
    {
        public event EventHandler SyncQueueOpened;
        public event EventHandler SyncQueueClosed;

        private VersionControlSyncQueueWindow mWindow;

        public bool IsSyncQueueVisible => mWindow != null;

        [ImportingConstructor]
        public VersionControlSyncQueuePresenter(IDispatcherService dispatcher) : base(dispatcher)
        {
        }

        public void Show()
        {
            if (mWindow == null)
            {
                // Create and setup window.
                mWindow = new VersionControlSyncQueueWindow
                {
                    Owner = Application.Current.MainWindow
                };
                // Subscribed before showing, so the field is reset whenever the window closes. The
                // opened event then fires before the window is shown, with mWindow already set, so
                // handlers see IsSyncQueueVisible as true.
                mWindow.Closed += OnWindowClosedEventHandler;

                // Raise opened event.
                RaiseSyncQueueOpened();

                // Show window.
                mWindow.Show();
            }
        }

        private void RaiseSyncQueueOpened()
        {
            SyncQueueOpened?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseSyncQueueClosed()
        {
            SyncQueueClosed?.Invoke(this, EventArgs.Empty);
        }

        private void OnWindowClosedEventHandler(object sender, EventArgs e)
        {
            // Remove close handler.
            mWindow.Closed -= OnWindowClosedEventHandler;
            // Cleared before the closed event is raised, so handlers see IsSyncQueueVisible as
            // false, and a later Show creates a new window.
            mWindow = null;

            // Raise sync queue closed event.
            RaiseSyncQueueClosed();
        }
    }
}
