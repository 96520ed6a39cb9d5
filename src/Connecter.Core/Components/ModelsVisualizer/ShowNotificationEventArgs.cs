/*
 * Event arguments that carry one notification text, set in the constructor and exposed through a
 * property with a private setter.
 */
using System;

namespace Connecter.Components.ModelsVisualizer
{
    public class ShowNotificationEventArgs : EventArgs
    {
        public string NotificationText { get; private set; }

        public ShowNotificationEventArgs(string notificationText)
        {
            NotificationText = notificationText;
        }
    }
}
