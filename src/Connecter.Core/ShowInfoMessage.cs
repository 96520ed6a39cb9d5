/*
 * Carries informational text and how long to show it; both are fixed at construction.
 */
using System;

namespace Connecter
{
    public class ShowInfoMessage
    {
        public string Message { get; private set; }

        public TimeSpan Duration { get; private set; }

        public ShowInfoMessage(string message, TimeSpan duration)
        {
            Message = message;
            Duration = duration;
        }
    }
}
