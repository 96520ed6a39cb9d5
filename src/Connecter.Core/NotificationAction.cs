/*
 * Pairs a name with a callback and a RemoveNotificationOnExecute flag, which the two-argument
 * constructor sets to false; Execute calls the stored callback.
 */
using System;

namespace Connecter
{
    public class NotificationAction : INotificationAction
    {
        private readonly Action mExecuteAction;

        public string Name { get; private set; }
        public bool RemoveNotificationOnExecute { get; private set; }

        public NotificationAction(string name, Action executeAction) : this(name, false, executeAction)
        { }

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
