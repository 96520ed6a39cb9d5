/*
 * Process-wide flags for the build kind and for whether internal features are on, with a static
 * event raised each time AreInternalFeaturesEnabled is set.
 */
using System;
using System.Threading;

namespace Connecter
{
    public static class InternalFeaturesState
    {
        private static bool mAreInternalFeaturesEnabled;

        public static bool IsDebugBuild { get; private set; }

        public static bool IsInternalBuild { get; private set; }

        public static event EventHandler AreInternalFeaturesEnabledChanged;

        public static bool AreInternalFeaturesEnabled
        {
            get
            {
                return mAreInternalFeaturesEnabled;
            }
            set
            {
                mAreInternalFeaturesEnabled = value;

                // Reading the delegate once keeps the null check and the call on the same value.
                // The event fires with a null sender even when the new value equals the old one.
                var handler = Volatile.Read(ref AreInternalFeaturesEnabledChanged);
                if (handler != null)
                {
                    handler(null, EventArgs.Empty);
                }
            }
        }
    }
}
