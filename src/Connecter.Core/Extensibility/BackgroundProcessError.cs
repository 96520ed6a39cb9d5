/*
 * Read-only record pairing a background process error message with its timestamp. UtcNow stamps
 * the error with the current UTC time when it is created.
 */
using System;

namespace Connecter.Extensibility
{
    public class BackgroundProcessError
    {
        public static BackgroundProcessError UtcNow(string error)
        {
            return new BackgroundProcessError(error, DateTime.UtcNow);
        }

        public String ErrorMessage { get; private set; }
        public DateTime Timestamp { get; private set; }

        public BackgroundProcessError(String error, DateTime timestamp)
        {
            ErrorMessage = error;
            Timestamp = timestamp;
        }
    }
}
