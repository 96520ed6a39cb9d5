// Stand-in for EQATEC.Analytics.Monitor (usage analytics service client), as called by
// Connecter.Analytics: a plain monitor that keeps nothing and sends nothing anywhere.
using System;

namespace EQATEC.Analytics.Monitor
{
    public interface IAnalyticsMonitor
    {
        void Start();
        void Stop();
        void TrackFeature(string featureName);
        void TrackFeatureValue(string featureName, long value);
        void TrackException(Exception exception);
        void TrackException(Exception exception, string message);
    }

    public static class AnalyticsMonitorFactory
    {
        public static IAnalyticsMonitor CreateMonitor(string productId)
        {
            return new AnalyticsMonitor();
        }

        /// <summary>No analytics service in this build: every call is accepted and dropped.</summary>
        private sealed class AnalyticsMonitor : IAnalyticsMonitor
        {
            public void Start() { }
            public void Stop() { }
            public void TrackFeature(string featureName) { }
            public void TrackFeatureValue(string featureName, long value) { }
            public void TrackException(Exception exception) { }
            public void TrackException(Exception exception, string message) { }
        }
    }
}
