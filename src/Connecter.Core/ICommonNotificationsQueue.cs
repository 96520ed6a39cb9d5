/*
 * Notification queue contract: push one, dequeue one or all pending, test whether any are pending,
 * and an event for when notifications become available.
 */
using System;
using System.Collections.Generic;

namespace Connecter
{
    public interface ICommonNotificationsQueue<TNotification>
    {
        bool HasNotifications { get; }

        void PushNotification(TNotification notification);

        TNotification DequeueNotification();

        IEnumerable<TNotification> DequeuNotifications();

        event EventHandler NotificationsAvailable;
    }
}
