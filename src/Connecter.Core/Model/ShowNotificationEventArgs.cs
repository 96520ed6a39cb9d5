using System;

namespace Connecter.Model
{
    /// <summary>Contains info about showing notifications.</summary>
    public class ShowNotificationEventArgs : EventArgs
    {
        /// <summary>Notification text.</summary>
        public string NotificationText { get; private set; }

        /// <summary>Initializes instance of <see cref="ShowNotificationEventArgs"/> class.</summary>
        /// <param name="notificationText">Notification test.</param>
        public ShowNotificationEventArgs(string notificationText)
        {
            // The text is stored as given and is not checked for null.
            this.NotificationText = notificationText;
        }
    }
}
