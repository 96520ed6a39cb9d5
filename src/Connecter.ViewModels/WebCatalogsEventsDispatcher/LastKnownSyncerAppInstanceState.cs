/*
 * Holds the last observed state of a syncer app instance.
 */
using System;

namespace Connecter.ViewModels.WebCatalogsEventsDispatcher
{
    internal class LastKnownSyncerAppInstanceState
    {
        public DateTime LastRefreshTime { get; set; }
        public bool IsRefreshingSyncerState { get; set; }
        public string Username { get; set; }
        public bool IsActive { get; set; }

        public LastKnownSyncerAppInstanceState()
        {
            // MinValue means it has never been refreshed.
            LastRefreshTime = DateTime.MinValue;
        }
    }
}
