/*
 * Describes how keep-alive checks for a dedicated instance run: a mode, the number of failed
 * keep-alives allowed and the interval in seconds, all fixed at construction. Two ready-made
 * values exist: one disabled with zeros, and one in parallel mode that uses the default constants.
 */
namespace Connecter.Components.Integration
{
    internal class DedicatedInstanceKeepAliveSettings
    {

        public static readonly DedicatedInstanceKeepAliveSettings Disabled            = new DedicatedInstanceKeepAliveSettings(DedicatedInstnaceKeepAliveMode.Disabled, 0, 0);
        /// <summary>
        /// Using constants declared further down is fine, because const values are compiled in
        /// rather than initialized in declaration order like static fields.
        /// </summary>
        public static readonly DedicatedInstanceKeepAliveSettings DefaultInParallel   = new DedicatedInstanceKeepAliveSettings(DedicatedInstnaceKeepAliveMode.InParallel, DefaultMaxFailedKeepAliveCount, DefaultKeepAliveIntervalInSeconds);

        public const int DefaultMaxFailedKeepAliveCount = 3;
        public const int DefaultKeepAliveIntervalInSeconds = 5;

        public DedicatedInstnaceKeepAliveMode KeepAliveMode { get; private set; }

        public int MaxFailedKeepAliveCount { get; private set; }
        public int KeepAliveIntervalInSeconds { get; private set; }

        /// <summary>
        /// Nothing checks the ranges, so zero or negative counts and intervals are stored as given.
        /// </summary>
        public DedicatedInstanceKeepAliveSettings(DedicatedInstnaceKeepAliveMode keepAliveMode, int maxFailedKeepAliveCount, int keepAliveIntervalInSeconds)
        {
            this.MaxFailedKeepAliveCount  = maxFailedKeepAliveCount;
            this.KeepAliveIntervalInSeconds      = keepAliveIntervalInSeconds;
            this.KeepAliveMode = keepAliveMode;
        }

    }
}
