/*
 * Wraps a name and a delegate into an INotificationAction. Execute calls the delegate directly, so
 * any exception it throws reaches the caller. RemoveNotificationOnExecute defaults to false and is
 * only reported here, never acted on.
 */
using System;

namespace Connecter
{
    public class NotificationAction : INotificationAction
    {
        private readonly Action mExecuteAction;

        public string Name { get; private set; }
        public bool RemoveNotificationOnExecute { get; private set; }

        public NotificationAction(string name, Action executeAction)
            : this(name, false, executeAction) { }

        public NotificationAction(string name, bool removeNotificationOnExecute, Action executeAction)
        {
            Name = name;
            mExecuteAction = executeAction;
            RemoveNotificationOnExecute = removeNotificationOnExecute;
        }

        public void Execute()
        {
            mExecuteAction();
        }
    }
}
