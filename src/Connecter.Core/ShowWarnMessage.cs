/*
 * Carries warning text fixed at construction and a DialogResult that anyone may set.
 */
using Connecter.Services;

namespace Connecter
{
    public class ShowWarnMessage
    {
        public string Message { get; private set; }

        public MessageDialogResult DialogResult { get; set; }

        public ShowWarnMessage(string message)
        {
            Message = message;
        }
    }
}
