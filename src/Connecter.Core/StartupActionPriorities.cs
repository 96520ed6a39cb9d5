using System;

namespace Connecter
{
    /// <summary>
    /// Order keys for startup actions; lower values run earlier and are awaited first.
    /// </summary>
    public static class StartupActionPriorities
    {
        public const Double WhatsNew = 50;
        public const Double AskForAnalytics = 100;
        public const Double Rating = 150;
    }
}
