/*
 * Records the UTC start time of each proxy session and decides from those stamps whether sessions
 * are restarting too quickly. Reset clears the history so that a new window of stamps begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration.MaxIntegration
{
    class MaxProxySessionsState
    {
        private readonly List<DateTime> mStartSesionsTimestamps; 

        public int StartNewSessionsCount { get { return this.mStartSesionsTimestamps.Count; } }
        public IEnumerable<DateTime> StartSessionsTimestamps { get { return this.mStartSesionsTimestamps; } }

        public MaxProxySessionsState()
        {
            this.mStartSesionsTimestamps = new List<DateTime>();
        }

        public void Reset()
        {
            this.mStartSesionsTimestamps.Clear();
        }

        public void RegisterNewSessionStarted()
        {
            this.mStartSesionsTimestamps.Add(DateTime.UtcNow);
        }

        public bool HasFailedSessionsInInerval(TimeSpan timeSpan, int sessionsCount)
        {
            // With fewer than two stamps, or fewer than sessionsCount, there is nothing to judge.
            // For example, with sessionsCount 3 and two stamps this returns false.
            if (this.mStartSesionsTimestamps.Count < 2 || this.mStartSesionsTimestamps.Count < sessionsCount)
                return false;
           
            // Only the first and last stamps are compared. Stamps at 10:00:00 and 10:00:20 with a
            // 30-second span give 20 s ≤ 30 s, so the result is true.
            var first = this.mStartSesionsTimestamps.FirstOrDefault();
            var last = this.mStartSesionsTimestamps.LastOrDefault();
            
            var timeSpanBetweenFirstAndLast = last - first;
            return timeSpanBetweenFirstAndLast <= timeSpan;
        }
    }
}
