/*
 * Holds the fixed timings for the table-based locks. LOCK_PERIOD is how far past the current UTC
 * time each newly taken lock expires.
 */
using System;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher {
    static class LockerSettings {
        public static readonly TimeSpan LOCK_PERIOD = TimeSpan.FromSeconds(20);
        public static readonly TimeSpan LOCK_RETRY_INTERVAL = TimeSpan.FromSeconds(30);
        public static readonly TimeSpan START_PRELONGING_PERIOD = TimeSpan.FromSeconds(5);
    }
}
