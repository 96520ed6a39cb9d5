/*
 * Keeps the shared set of background processes, starting with every exported IBackgroundProcess
 * that MEF imports at construction, and lets callers add or remove processes at run time. Each
 * change swaps in a new immutable set under a lock and then raises the matching event, so a set
 * read from Processes never changes afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using sybelio;


namespace Connecter.Extensibility
{
    [Export(typeof(IBackgroundProcessesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class BackgroundProcessesManager : IBackgroundProcessesManager
    {
        /// <summary>
        /// Replaced, never mutated, so a reference handed out by Processes keeps its contents while
        /// registration goes on.
        /// </summary>
        private ImmutableHashSet<IBackgroundProcess> mProcesses;
        private event SingleValueArgsEventHandler<IBackgroundProcess> ProcessRegisteredEvent;
        private event SingleValueArgsEventHandler<IBackgroundProcess> ProcessUnregisteredEvent;


        public event SingleValueArgsEventHandler<IBackgroundProcess> ProcessRegistered
        {
            add { ProcessRegisteredEvent += value; }
            remove { ProcessRegisteredEvent -= value; }
        }

        public event SingleValueArgsEventHandler<IBackgroundProcess> ProcessUnregistered
        {
            add { ProcessUnregisteredEvent += value; }
            remove { ProcessUnregisteredEvent -= value; }
        }

        public IEnumerable<IBackgroundProcess> Processes
        {
            get { return mProcesses; }
        }


        private readonly Object mLock = new Object();


        [ImportingConstructor]
        public BackgroundProcessesManager([ImportMany] IEnumerable<IBackgroundProcess> processes)
        {
            // Imported processes that compare equal collapse into a single entry.
            mProcesses = processes.ToImmutableHashSet();
        }


        public void RegisterProcess(IBackgroundProcess process)
        {
            // An already present process returns early, so each process is reported as registered
            // only once.
            lock (mLock) { if (mProcesses.Contains(process)) { return; }
                mProcesses = mProcesses.Add(process);

                RaiseProcessRegistered(process);
            }
        }

        public void UnregisterProcess(IBackgroundProcess process)
        {
            var oldProcessCount = 0;
            lock (mLock)
            {
                oldProcessCount = mProcesses.Count;
                mProcesses = mProcesses.Remove(process);

                // Remove gives back a set of the same size when the process is absent, so the
                // count comparison decides whether the event fires; for example, 3 before and 3
                // after means nothing was removed and nobody is told.
                if(mProcesses.Count != oldProcessCount)
                {
                    RaiseProcessUnregistered(process);
                }
            }
        }

        #region Raising Events

        private void RaiseProcessRegistered(IBackgroundProcess process)
        {
            // Copied to a local so the null check and the call use the same delegate even if a
            // handler unsubscribes in between.
            var processRegistered = ProcessRegisteredEvent;
            if (processRegistered != null)
            {
                processRegistered(this, new SingleValueEventArgs<IBackgroundProcess>(process));
            }
        }

        private void RaiseProcessUnregistered(IBackgroundProcess process)
        {
            var processUnregistered = ProcessUnregisteredEvent;
            if (processUnregistered != null)
            {
                processUnregistered(this, new SingleValueEventArgs<IBackgroundProcess>(process));
            }
        } 

        #endregion
    }
}
