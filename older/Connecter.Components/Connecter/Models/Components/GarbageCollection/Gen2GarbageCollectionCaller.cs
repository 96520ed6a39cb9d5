/*
 * Application component that, once started, forces a full collection of all generations every five
 * minutes for the life of the process.
 */
using System;
using System.ComponentModel.Composition;
using System.Timers;

using Connecter.Extensibility;

namespace Connecter.Models.Components.GarbageCollection
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IApplicationComponent))]
    internal class Gen2GarbageCollectionCaller : ApplicationComponentBase
    {
        public Gen2GarbageCollectionCaller()
        {
            // A System.Timers.Timer repeats by default and raises Elapsed on a thread-pool thread;
            // the constructor only wires it, so nothing runs until Start.
            mTimer = new Timer(Gen2IntervalInMilliseconds);
            mTimer.Elapsed += OnTimerElapsedEventHandler;
        }

        public override void Start()
        {
            mTimer.Start();
        }

        private void OnTimerElapsedEventHandler(object sender, ElapsedEventArgs e)
        {
            GC.Collect(2, GCCollectionMode.Forced);
        }

        private const double Gen2IntervalInMilliseconds = 5 * 60 * 1000;  // 5 minutes
        private readonly Timer mTimer;
    }
}
