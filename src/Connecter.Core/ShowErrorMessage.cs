/*
 * Describes an error to show the user. Each constructor fills only its own subset of properties
 * and leaves the rest null, so Exception is set only by the second constructor and the button
 * infos only by the third.
 */
using Connecter.Services;
using System;

namespace Connecter
{
    public class ShowErrorMessage
    {
        public string Message { get; private set; }

        public Exception Exception { get; private set; }

        public MessageDialogButtonInfo OkButtonInfo { get; private set; }

        public MessageDialogButtonInfo NoButtonInfo { get; private set; }

        public ShowErrorMessage(string message)
        {
            Message = message;
        }

        public ShowErrorMessage(Exception ex, string replacementMessage)
        {
            // The given text is stored as Message next to the exception rather than being taken
            // from the exception.
            Exception = ex;
            Message = replacementMessage;
        }

        public ShowErrorMessage(string message, MessageDialogButtonInfo okButtonInfo, MessageDialogButtonInfo noButtonInfo = null)
        {
            Message = message;
            OkButtonInfo = okButtonInfo;
            NoButtonInfo = noButtonInfo;
        }
    }
}
