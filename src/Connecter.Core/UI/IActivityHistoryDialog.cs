/*
 * An activity history dialog that reports whether it is open or closed, raises Closed, and can be
 * closed or given a refreshed activity list.
 */
using System;
using System.Collections.Generic;

namespace Connecter.UI
{
    public interface IActivityHistoryDialog
    {
        bool IsOpened { get; }
        bool IsClosed { get; }

        event EventHandler Closed;

        void Close();
        void Refresh(IEnumerable<ProcessActivity> activityHistory);
    }
}
