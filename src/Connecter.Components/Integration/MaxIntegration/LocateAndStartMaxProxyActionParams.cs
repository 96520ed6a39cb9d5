/*
 * Groups three flags and a BackgroundProcessReporter into one object whose values are fixed at
 * construction, as every setter is private.
 */
using Connecter.Extensibility;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class LocateAndStartMaxProxyActionParams
    {
        public bool HasRunningInstance { get; private set; }
        public bool NotifyUserOnCancel { get; private set; }
        public bool ShowDevOptions { get; private set; }
        
        public BackgroundProcessReporter BackgroundProcessReporter { get; private set; }

        /// <summary>
        /// Parameter order differs from assignment order, so callers must pass hasRunningInstance
        /// first and notifyUserOnCancel second; both are bool, so a swap would still compile.
        /// </summary>
        public LocateAndStartMaxProxyActionParams(bool hasRunningInstance,
            bool notifyUserOnCancel, bool showDevOptions,
            BackgroundProcessReporter backgroundProcessReporter)
        {
            NotifyUserOnCancel = notifyUserOnCancel;
            HasRunningInstance = hasRunningInstance;
            ShowDevOptions = showDevOptions;
            BackgroundProcessReporter = backgroundProcessReporter;
        }
    }
}
