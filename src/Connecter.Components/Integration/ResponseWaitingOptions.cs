/*
 * Holds one TimeSpan, Interval, for how long to wait for a response, built directly or through the
 * minute and timeout factories.
 */
using System;

namespace Connecter.Components.Integration
{
    internal class ResponseWaitingOptions
    {
        /// <summary>
        /// Default uses the const declared below it; a const is a compile-time value, so the order
        /// is harmless, and Default is one minute.
        /// </summary>
        public static readonly ResponseWaitingOptions Default = new ResponseWaitingOptions(TimeSpan.FromMinutes(DefaultIntervalInMinutes));
        private const int DefaultIntervalInMinutes = 1;

        public static ResponseWaitingOptions ForMinutes(int minutes)
        {
            return new ResponseWaitingOptions(TimeSpan.FromMinutes(minutes));
        }

        public static ResponseWaitingOptions ForTimeout(TimeSpan timeSpan)
        {
            return new ResponseWaitingOptions(timeSpan);
        }

        public TimeSpan Interval { get; private set; }

        public ResponseWaitingOptions(TimeSpan interval)
        {
            Interval = interval;
        }
    }
}
