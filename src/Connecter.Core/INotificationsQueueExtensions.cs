/*
 * Wraps message text, optional callbacks and one button into Notification objects and pushes each
 * onto an INotificationsQueue. Every button overload goes through the private
 * PushNotificationWithButtonCore, which builds the notification with Notification.Create. A
 * Func<Task> handler is first adapted to an Action by a lambda that starts the task and drops it,
 * so nothing here awaits the work.
 */
using System;
using System.Threading.Tasks;

namespace Connecter
{
    public static class INotificationsQueueExtensions
    {
        public static void PushNotification(this INotificationsQueue queue, string message)
        {
            queue.PushNotification(new Notification(message));
        }

        /// <summary>
        /// The single action becomes a one-element action list.
        /// </summary>
        public static void PushNotification(this INotificationsQueue queue, string message, INotificationAction action, Action onClosedByUser = null)
        {
            queue.PushNotification(new Notification(message, action, onClosedByUser));
        }

        public static void PushNotificationWithButton(this INotificationsQueue queue, string message,
                                                                 string buttonCaption, Func<Task> buttonAction, bool removeNotificationOnButtonClick = false)
        {
            // Only this overload forwards removeNotificationOnButtonClick; the other button
            // overloads leave it false.
            queue.PushNotificationWithButtonCore(message, buttonCaption, () => buttonAction(), null, removeNotificationOnButtonClick);
        }

        public static void PushNotificationWithButton(this INotificationsQueue queue, string message,
                                                                 string buttonCaption, Func<Task> buttonAction, Action onClosedByUser)
        {
            queue.PushNotificationWithButtonCore(message, buttonCaption, () => buttonAction(), onClosedByUser);
        }

        public static void PushNotificationWithButton(this INotificationsQueue queue, string message,
                                                                 string buttonCaption, Func<Task> buttonAction, Func<Task> onClosedByUser)
        {
            // Both delegates are wrapped, so neither returned task is awaited or observed here.
            queue.PushNotificationWithButtonCore(message, buttonCaption, () => buttonAction(), () => onClosedByUser());
        }

        public static void PushNotificationWithButton(this INotificationsQueue queue, string message,
                                                                 string buttonCaption, Action buttonAction, Action onClosedByUser = null)
        {
            queue.PushNotificationWithButtonCore(message, buttonCaption, buttonAction, onClosedByUser);
        }

        /// <summary>
        /// Create puts the caption, handler and remove flag into one NotificationAction; a null
        /// onClosedByUser makes closing a no-op.
        /// </summary>
        private static void PushNotificationWithButtonCore(this INotificationsQueue queue, string message,
                                                                 string buttonCaption, Action buttonAction, Action onClosedByUser = null, bool removeNotificationOnButtonClick = false)
        {
            queue.PushNotification(Notification.Create(message, buttonCaption, buttonAction, onClosedByUser, removeNotificationOnButtonClick));
        }
    }
}
