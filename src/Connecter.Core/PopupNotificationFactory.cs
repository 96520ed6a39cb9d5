/*
 * Creates popup notifications from a format string or from an exception, using only the message
 * text.
 */
using System;

namespace Connecter
{
    public static class PopupNotificationFactory
    {
        public static IPopupNotification Create(string format, params object[] args)
        {
            return new PopupNotification(string.Format(format, args));
        }

        public static IPopupNotification FromException(Exception ex, string replacementMessage)
        {
            // Checks the exception and then only its direct InnerException for a UserException; if
            // neither is one, replacementMessage is used.
            var userException = ex as UserException;
            
            if (userException == null)
                userException = ex.InnerException as UserException;

            var message = userException == null
                ? replacementMessage
                : userException.Message;

            return new PopupNotification(message);
        }
    }
}
