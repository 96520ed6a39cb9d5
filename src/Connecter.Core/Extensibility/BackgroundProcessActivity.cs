/*
 * Read-only record pairing a background process message with its timestamp. UtcNow stamps the
 * message with the current UTC time when it is created.
 */
using System;

namespace Connecter.Extensibility
{
    public class BackgroundProcessActivity
    {
        public static BackgroundProcessActivity UtcNow(string message)
        {
            return new BackgroundProcessActivity(message, DateTime.UtcNow);
        }

        public String Message { get; private set; }
        public DateTime Timestamp { get; private set; }

        public BackgroundProcessActivity(String message, DateTime timestamp)
        {
            Message = message;
            Timestamp = timestamp;
        }
    }
}
