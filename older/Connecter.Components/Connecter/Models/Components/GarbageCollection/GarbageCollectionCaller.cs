/*
 * Three tool plugins that each force a garbage collection when run, differing only in which
 * generations they collect; each passes its own name string to the shared plugin base.
 */
using System;
using Connecter.Extensibility;

namespace Connecter.Models.Components.GarbageCollection
{
    internal class GarbageCollectionCaller : ToolPluginBase
    {
        public GarbageCollectionCaller()
            : base("GC.Collect", ToolPluginAvailability.Always, double.MaxValue)
        {
        }

        public override void Run()
        {
            // Without arguments this collects all generations and blocks until done.
            GC.Collect();
        }
    }

    internal class GarbageCollectionCaller_Gen1 : ToolPluginBase
    {
        public GarbageCollectionCaller_Gen1()
            : base("GC.Collect_gen1", ToolPluginAvailability.Always, double.MaxValue)
        {
        }

        public override void Run()
        {
            // Collects generations 0 and 1; Forced mode makes it happen immediately.
            GC.Collect(1, GCCollectionMode.Forced);
        }
    }

    internal class GarbageCollectionCaller_Gen2 : ToolPluginBase
    {
        public GarbageCollectionCaller_Gen2()
            : base("GC.Collect_gen2", ToolPluginAvailability.Always, double.MaxValue)
        {
        }

        public override void Run()
        {
            GC.Collect(2, GCCollectionMode.Forced);
        }
    }
}
