/*
 * Adds overloads that build a PopupNotification from plain arguments and pass it to the queue's
 * single PushNotification method. Any argument left out takes the PopupNotification constructor
 * default: an empty string for the description or icon, and TimeSpan.Zero for the duration.
 */
using System;

namespace Connecter
{
    public static class IPopupNotificationsQueueExtensions
    {
        public static void PushNotification(this IPopupNotificationsQueue queue, string message)
        {
            queue.PushNotification(new PopupNotification(message));
        }

        public static void PushNotification(this IPopupNotificationsQueue queue, string message, string shortDescription)
        {
            queue.PushNotification(new PopupNotification(message, shortDescription));
        }

        public static void PushNotification(this IPopupNotificationsQueue queue, string message, TimeSpan duration)
        {
            queue.PushNotification(new PopupNotification(message, duration));
        }

        public static void PushNotification(this IPopupNotificationsQueue queue, string message, string shortDescription, string iconID)
        {
            queue.PushNotification(new PopupNotification(message, shortDescription, iconID));
        }

        public static void PushNotification(this IPopupNotificationsQueue queue, string message, string shortDescription, TimeSpan duration)
        {
            queue.PushNotification(new PopupNotification(message, shortDescription, duration));
        }

        public static void PushNotification(this IPopupNotificationsQueue queue, string message, string shortDescription, string iconID, TimeSpan duration)
        {
            queue.PushNotification(new PopupNotification(message, shortDescription, iconID, duration));
        }
    }
}
