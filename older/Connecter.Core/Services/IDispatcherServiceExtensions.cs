/*
 * Shortcuts that queue an action on the dispatcher service without waiting for it. The action is
 * queued at SystemIdle or ApplicationIdle priority, so it runs only after work of higher priority
 * is done.
 */
#region Directives

using System;
using System.Windows.Threading;

#endregion

namespace Connecter.Services {
    public static class IDispatcherServiceExtensions {
        public static void WhenSystemIdle(this IDispatcherService dispatcher, Action action) {
            dispatcher.BeginInvoke(action, DispatcherPriority.SystemIdle);
        }

        public static void WhenApplicationIdle(this IDispatcherService dispatcher, Action action) {
            dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
        }
    }
}
