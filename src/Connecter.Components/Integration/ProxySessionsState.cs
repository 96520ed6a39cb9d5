/*
 * Counts send failures and keeps the UTC timestamp of each session start, for judging how often
 * sessions are restarted. Reset clears both. HasFailedSessionsInInerval is true only when at least
 * two starts and at least sessionsCount starts are recorded, and the span from the first start to
 * the last fits within the given time span.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.Integration
{
    internal class ProxySessionsState
    {
        private readonly List<DateTime> mStartSesionsTimestamps;

        public int StartNewSessionsCount => this.mStartSesionsTimestamps.Count;

        public int SendMessageFailuresCount { get; set; }

        public IEnumerable<DateTime> StartSessionsTimestamps => mStartSesionsTimestamps;

        public ProxySessionsState()
        {
            this.mStartSesionsTimestamps = new List<DateTime>();
        }


        public void Reset()
        {
            this.SendMessageFailuresCount = 0;
            this.mStartSesionsTimestamps.Clear();
        }

        public void RegisterNewSessionStarted()
        {
            // UtcNow keeps local clock changes out of the intervals measured below.
            this.mStartSesionsTimestamps.Add(DateTime.UtcNow);
        }

        public bool HasFailedSessionsInInerval(TimeSpan timeSpan, int sessionsCount)
        {


            // Example: starts at 0 s, 4 s and 9 s with sessionsCount 3 and a 10 s span give 9 s <=
            // 10 s, so the result is true; the whole list is measured, not just the last
            // sessionsCount entries.
            if (mStartSesionsTimestamps.Count < 2 || (mStartSesionsTimestamps.Count) < sessionsCount)
            {
                return false;
            }

            var startDateTime = mStartSesionsTimestamps.FirstOrDefault();
            var finishDateTime = mStartSesionsTimestamps.LastOrDefault();
            var interval = finishDateTime - startDateTime;
            return interval <= timeSpan;
        }

    }
}
