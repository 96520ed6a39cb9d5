/*
 * Keeps one shared set of background processes. MEF supplies the exported IBackgroundProcess parts
 * at construction, and RegisterProcess adds more later. Each write swaps in a new immutable set
 * under mLock, so a caller reading Processes keeps a snapshot that later registrations never
 * change.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Connecter.Messaging;

namespace Connecter.Extensibility
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBackgroundProcessesManager))]
    internal class BackgroundProcessesManager : IBackgroundProcessesManager
    {
        private ImmutableHashSet<IBackgroundProcess> mProcesses;
        private readonly object mLock = new object();

        public IEnumerable<IBackgroundProcess> Processes
        {
            // Returns the set as it is now. A set added after this call does not appear in the
            // returned sequence.
            get { return mProcesses; }
        }

        [ImportingConstructor]
        public BackgroundProcessesManager([ImportMany]IEnumerable<IBackgroundProcess> processes)
        {
            mProcesses = processes.ToImmutableHashSet();
        }

        public void RegisterProcess(IBackgroundProcess process)
        {
            lock (mLock)
            {
                // A process that is already registered leaves the set unchanged.
                if (mProcesses.Contains(process))
                    return;

                mProcesses = mProcesses.Add(process);
            }
        }
    }
}
