/*
 * Opens the sync queue window through the presenter service. The command stays disabled while the
 * parent is loading or while the queue is already visible. The constructor subscribes to the
 * service's opened and closed events, so each change in visibility triggers a property refresh.
 * Dispose removes both handlers, so the service's events no longer reference the command.
 */
using System;
using System.Collections.Generic;
using sybelio.Diagnostics;
using Connecter.Services;
using Connecter.UI.Items;

namespace Connecter.ViewModels.VersionControl
{
    internal class OpenSyncQueueCommand : ViewModelCommand
    {
        private readonly ISupportLoadingViewModel mParent;
        private readonly IVersionControlSyncQueuePresenterService mVersionControlSyncQueuePresenterService;

        public OpenSyncQueueCommand(ISupportLoadingViewModel parent, IVersionControlSyncQueuePresenterService versionControlSyncQueuePresenterService) : base("Sync Queue".ToUpper(), true)
        {
            this.mParent = parent;
            this.mVersionControlSyncQueuePresenterService = versionControlSyncQueuePresenterService;
            this.mTooltip = "Open the \"Sync Queue\" interface to monitor all version control processes";
            this.mIconConfiguration = new IconConfiguration("VersionControlSyncQueueIconGeometry", double.NaN, double.NaN, 0d, 0d);

            mVersionControlSyncQueuePresenterService.SyncQueueOpened += OnSyncQueueOpenedClosedEventHandler;
            mVersionControlSyncQueuePresenterService.SyncQueueClosed += OnSyncQueueOpenedClosedEventHandler;

            // Runs once after subscribing so IsEnabled reflects the current loading and visibility
            // state from the start.
            RefreshProperties();
        }

        protected override void Execute()
        {
            mVersionControlSyncQueuePresenterService.Show();
        }

        protected override void OnRefreshProperties()
        {
            // Example: with the parent idle and the queue hidden, the command is enabled; opening
            // the queue raises SyncQueueOpened, which refreshes and disables it.
            this.IsEnabled = !mParent.IsLoading && !mVersionControlSyncQueuePresenterService.IsSyncQueueVisible;
        }

        void OnSyncQueueOpenedClosedEventHandler(object sender, EventArgs e)
        {
            RefreshProperties();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            mVersionControlSyncQueuePresenterService.SyncQueueOpened -= OnSyncQueueOpenedClosedEventHandler;
            mVersionControlSyncQueuePresenterService.SyncQueueClosed -= OnSyncQueueOpenedClosedEventHandler;
        }
    }
}
