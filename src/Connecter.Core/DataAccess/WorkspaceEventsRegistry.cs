/*
 * Collects workspace events separately for each managed thread, keyed by ManagedThreadId in a
 * static immutable dictionary. Add appends to the calling thread's list and creates that list on
 * first use. GetEvents returns whatever that thread has gathered so far, and ClearEvents drops the
 * thread's entry. Reads look at the current dictionary without locking. Writes build a new
 * dictionary under mLock and swap it in.
 */
using Connecter.Model.Items;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;

namespace Connecter.DataAccess
{
    public static class WorkspaceEventsRegistry
    {
        private static object mLock = new object();
        private static ImmutableDictionary<int, List<IWorkspaceEvent>> mRegisteredEvents = ImmutableDictionary<int, List<IWorkspaceEvent>>.Empty;

        public static IEnumerable<IWorkspaceEvent> GetEvents()
        {
            List<IWorkspaceEvent> events = null;
            // The thread's live list is returned, not a copy, so later Add calls on the same
            // thread show up through this reference.
            if (mRegisteredEvents.TryGetValue(Thread.CurrentThread.ManagedThreadId, out events))
            {
                return events;
            }
            
            // A thread that never added events, or that has been cleared, gets an empty sequence
            // rather than null.
            return Enumerable.Empty<IWorkspaceEvent>();
        }

        public static void Add(IWorkspaceEvent evnt)
        {
            var events = GetEventsForThread(Thread.CurrentThread.ManagedThreadId);
            events.Add(evnt);
        }

        public static void ClearEvents()
        {
            lock (mLock)
            {
                // ImmutableDictionary.Remove returns the same dictionary when the key is absent,
                // so clearing a thread with no events changes nothing.
                mRegisteredEvents = mRegisteredEvents.Remove(Thread.CurrentThread.ManagedThreadId);
            }
        }

        private static List<IWorkspaceEvent> GetEventsForThread(int managedThreadId)
        {
            List<IWorkspaceEvent> events = null;
            // A new list is published by replacing the whole dictionary, because immutable
            // dictionaries cannot be changed in place.
            if (!mRegisteredEvents.TryGetValue(managedThreadId, out events))
            {
                events = new List<IWorkspaceEvent>();

                lock(mLock)
                {
                    mRegisteredEvents = mRegisteredEvents.Add(managedThreadId, events);
                }
            }
            return events;
        }
    }
}
