/*
 * Records a single activity message with a timestamp. Now stamps it with local time and UtcNow
 * with UTC. The two DateTime kinds differ, so timestamps from both factories should not be
 * compared directly.
 */
using System;

namespace Connecter
{
    public class ProcessActivity
    {
        public static ProcessActivity Now(string message)
        {
            return new ProcessActivity(message, DateTime.Now);
        }
        public static ProcessActivity UtcNow(string message)
        {
            return new ProcessActivity(message, DateTime.UtcNow);
        }

        public string Message { get; private set; }
        public DateTime Timestamp { get; private set; }

        public ProcessActivity(string message, DateTime timestamp)
        {
            Message = message;
            Timestamp = timestamp;
        }
    }
}
