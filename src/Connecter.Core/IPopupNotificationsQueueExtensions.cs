/*
 * Builds PopupNotification objects and pushes each onto an IPopupNotificationsQueue, using any mix
 * of text, a short description, an icon resource key, a display duration or one button. Most
 * overloads call a PopupNotification constructor or WithButton factory directly. The icon, warning
 * and error helpers chain through other overloads here, so they end in the three-string
 * constructor with a zero duration. Error helpers use the MessageDialogErrorIconGeometry key and
 * warning helpers use MessageDialogWarningIconGeometry. Func<Task> button handlers are adapted to
 * Action, and their tasks are not awaited.
 */
using System;
using System.Threading.Tasks;
using Connecter.Services;

namespace Connecter
{
    public static class IPopupNotificationsQueueExtensions
    {
        public static void PushNotification(this IPopupNotificationsQueue queue, string message)
        {
            queue.PushNotification(new PopupNotification(message));
        }

        public static void PushNotificationFormat(this IPopupNotificationsQueue queue, string messageFormat, params object[] args)
        {
            // string.Format throws FormatException when messageFormat refers to more arguments
            // than args holds, and then nothing is pushed.
            queue.PushNotification(new PopupNotification(string.Format(messageFormat, args)));
        }

        public static void PushNotificationWithIconFormat(this IPopupNotificationsQueue queue, IconID iconID, string messageFormat, params object[] args)
        {
            // The IconID is converted to its string key and the short description is left empty;
            // the duration becomes zero through the three-string constructor.
            queue.PushNotification(new PopupNotification(string.Format(messageFormat, args), string.Empty, (string)iconID));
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
        
        public static void PushNotificationWithIcon(this IPopupNotificationsQueue queue, string message, string iconID)
        {
            // Three string arguments bind to the message, shortDescription, iconID overload below,
            // so the result has an empty description and zero duration.
            queue.PushNotificationWithIcon(message, string.Empty, iconID);
        }

        public static void PushNotificationWithIcon(this IPopupNotificationsQueue queue, string message, string iconID, TimeSpan duration)
        {
            // Resolves to the four-argument PushNotification overload above, which keeps the given
            // duration.
            queue.PushNotification(message, string.Empty, iconID, duration);
        }

        public static void PushNotificationWithIcon(this IPopupNotificationsQueue queue, string message, string shortDescription, string iconID)
        {
            queue.PushNotification(new PopupNotification(message, shortDescription, iconID));
        }

        public static void PushNotificationWithButton(this IPopupNotificationsQueue queue, string message,
                                                                 string buttonCaption, Action buttonAction)
        {
            // closeOnButtonClick is left at its false default.
            queue.PushNotification(PopupNotification.WithButton(message, buttonCaption, buttonAction));
        }

        public static void PushNotificationWithButton(this IPopupNotificationsQueue queue, string message,
                                                                 string buttonCaption, Action buttonAction, TimeSpan duration)
        {
            // Same as the overload above, but it goes through the WithButton factory that sets
            // Duration; closeOnButtonClick is still false.
            queue.PushNotification(PopupNotification.WithButton(message, buttonCaption, false, duration, buttonAction));
        }

        public static void PushNotificationWithButton(this IPopupNotificationsQueue queue, string message,
                                                                 string buttonCaption, bool closeOnButtonClick, TimeSpan duration, Action buttonAction)
        {
            queue.PushNotification(PopupNotification.WithButton(message, buttonCaption, closeOnButtonClick, duration, buttonAction));
        }

        public static void PushNotificationWithButton(this IPopupNotificationsQueue queue, string message,
                                                                 string buttonCaption, Func<Task> buttonAction)
        {
            // The lambda starts the task and drops it, so nothing in this path awaits the returned
            // task.
            queue.PushNotification(PopupNotification.WithButton(message, buttonCaption, () => buttonAction()));
        }

        public static void PushNotificationWithButton(this IPopupNotificationsQueue queue, string message,
                                                                 string buttonCaption, bool closeOnButtonClick, Action buttonAction)
        {
            // Uses the WithButton overload that takes closeOnButtonClick last, so the argument
            // order differs from this method's signature.
            queue.PushNotification(PopupNotification.WithButton(message, buttonCaption, buttonAction, closeOnButtonClick));
        }

        public static void PushNotificationWithButton(this IPopupNotificationsQueue queue, string message,
                                                                 string buttonCaption, bool closeOnButtonClick, Func<Task> buttonAction)
        {
            queue.PushNotification(PopupNotification.WithButton(message, buttonCaption, () => buttonAction(), closeOnButtonClick));
        }

        public static void PushWarnNotification(this IPopupNotificationsQueue queue, string message, string description = null)
        {
            // A null description passes through as a null ShortDescription, whereas
            // PushErrorNotificationFormat passes an empty string.
            queue.PushNotificationWithIcon(message, description, "MessageDialogWarningIconGeometry");
        }

        public static void PushWarnNotificationWithButton(this IPopupNotificationsQueue queue, string message,
                                                                 string buttonCaption, Action buttonAction)
        {
            // The warning icon is attached through the WithButton overload that takes an IconID;
            // the short description stays empty.
            queue.PushNotification(PopupNotification.WithButton(message, (IconID)"MessageDialogWarningIconGeometry", buttonCaption, buttonAction));
        }

        public static void PushErrorNotification(this IPopupNotificationsQueue queue, string message, string errorDescription = null)
        {
            queue.PushNotificationWithIcon(message, errorDescription, "MessageDialogErrorIconGeometry");
        }

        public static void PushErrorNotificationFormat(this IPopupNotificationsQueue queue, string messageFormat, params object[] args)
        {
            // The formatted text becomes the message, and the short description is left empty.
            queue.PushNotificationWithIcon(string.Format(messageFormat, args), string.Empty, "MessageDialogErrorIconGeometry");
        }

        public static void PushErrorNotification(this IPopupNotificationsQueue queue, Exception ex, string replacementMessage)
        {
            // Looks at the exception itself and then one level of InnerException for a
            // UserException. For example, an exception wrapping a UserException shows that
            // UserException's message, but one nested two levels deep is not found and
            // replacementMessage is shown.
            var userException = ex as UserException;

            if (userException == null)
                userException = ex.InnerException as UserException;

            var message = userException == null
                ? replacementMessage
                : userException.Message;

            // The chosen text goes out with the error icon and a null description.
            queue.PushErrorNotification(message);
        }

        public static void PushUnexpectedErrorOccured(this IPopupNotificationsQueue queue)
        {
            // Two strings bind to the message, iconID overload, so the error icon is shown with an
            // empty description.
            queue.PushNotificationWithIcon("Unexpected error occured", "MessageDialogErrorIconGeometry");
        }
    }
}
