/*
 * Holds a first-in, first-out queue of notifications in an immutable list whose reference is
 * swapped under a lock. A list handed out is never modified afterwards. Producers push items and
 * raise NotificationsAvailable, and consumers take one item or drain the whole queue at once.
 */
#region -   Using Directives   -

using System;
using System.Collections.Generic;
using System.Collections.Immutable;

#endregion

namespace Connecter.Model
{
    public class CommonNotificationsQueue<TNotification> : ICommonNotificationsQueue<TNotification>
    {
        #region -   Fields   -

        /// <summary>
        /// Never mutated in place; each change assigns a new list under mLock.
        /// </summary>
        private ImmutableList<TNotification> mNotifications;
        private readonly Object mLock = new Object();

        #endregion

        #region -   Properties   -

        public bool HasNotifications
        {
            get
            {
                // Read without the lock; it sees whichever list reference was assigned last.
                return !this.mNotifications.IsEmpty;
            }
        }

        #endregion

        #region -   Events   -

        public event EventHandler NotificationsAvailable;

        #endregion

        #region -   Constructor   -

        public CommonNotificationsQueue()
        {
            this.mNotifications = ImmutableList<TNotification>.Empty;
        }

        #endregion

        #region -   Methods   -

        public TNotification DequeueNotification()
        {
            lock (this.mLock)
            {
                if (this.mNotifications.IsEmpty)
                {
                    // An empty queue yields default(TNotification), e.g. null for reference types,
                    // which looks the same as a pushed default value.
                    return default(TNotification);
                }

                var result = this.mNotifications[0];
                this.mNotifications = this.mNotifications.RemoveAt(0);

                return result;
            }
        }

        public IEnumerable<TNotification> DequeuNotifications()
        {
            ImmutableList<TNotification> result;

            lock (this.mLock)
            {
                // The whole list is handed out and the queue reset, so the caller can enumerate
                // after the lock is released while new pushes go to a new list.
                result = this.mNotifications;
                this.mNotifications = ImmutableList<TNotification>.Empty;
            }

            return result;
        }

        public void PushNotification(TNotification notification)
        {
            lock (this.mLock)
            {
                this.mNotifications = this.mNotifications.Add(notification);
                // The event fires while the lock is held: a handler on the same thread can dequeue
                // because the lock is reentrant, while other threads wait until it returns.
                this.RaiseNotificationsAvailableEvent();
            }
        }

        private void RaiseNotificationsAvailableEvent()
        {
            var handler = this.NotificationsAvailable;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
