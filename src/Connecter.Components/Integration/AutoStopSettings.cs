/*
 * Holds the single time interval for an auto-stop setting, fixed at construction.
 */
using System;

namespace Connecter.Components.Integration
{
    internal class AutoStopSettings
    {
        public TimeSpan Interval { get; private set; }

        public AutoStopSettings(TimeSpan interval)
        {
            this.Interval = interval;
        }
    }
}
