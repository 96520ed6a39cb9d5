/*
 * Holds a message, a fixed list of actions and an optional close callback for the notification
 * queue. The Create factory and the two shorter constructors all end in the constructor that takes
 * an action sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter
{
    public class Notification : INotification
    {
        public static Notification Create(string message, string actionName, Action action, Action onClosedByUser = null, 
            bool removeNotificationOnButtonClick = false)
        {
            return new Notification(message, new NotificationAction(actionName, removeNotificationOnButtonClick, action), onClosedByUser);
        }

        public string Message { get; private set; }
        public IEnumerable<INotificationAction> Actions { get; private set; }

        private readonly Action mOnClosedByUser;

        public Notification(string message, Action onClosedByUser = null) : this(message, Enumerable.Empty<INotificationAction>(), onClosedByUser)
        { }

        public Notification(string message, INotificationAction action, Action onClosedByUser = null) : this(message, new[] {action}, onClosedByUser)
        { }

        public Notification(string message, IEnumerable<INotificationAction> actions, Action onClosedByUser = null)
        {
            Message = message;
            // ToArray copies the sequence, so later changes to the caller's collection do not
            // reach Actions; a null sequence throws ArgumentNullException.
            Actions = actions.ToArray();
            mOnClosedByUser = onClosedByUser;
        }

        /// <summary>
        /// Runs the close callback only when one was supplied.
        /// </summary>
        public void OnClosedByUser()
        {
            if (mOnClosedByUser != null)
                mOnClosedByUser();
        }
    }
}
