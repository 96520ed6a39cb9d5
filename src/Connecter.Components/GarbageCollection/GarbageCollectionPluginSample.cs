using System;

using Connecter;
using Connecter.Extensibility;
using System.ComponentModel.Composition;
using Connecter.Components;
using Connecter.Model.BusinessObjects;

namespace Connecter.Components.GarbageCollection {
    /// <summary>
    /// A tool plugin that calls the garbage collector.
    /// </summary>
    class GarbageCollectionCaller : ToolPluginBase
    {
        /// <summary>
        /// Gets the availability of the plugin interface.
        /// </summary>
        public override PluginAvailability Availability {
            get {
                // The tool is hidden unless internal features are on, whatever availability was
                // passed to the constructor.
                if (!InternalFeaturesState.AreInternalFeaturesEnabled)
                    return PluginAvailability.NotAvailable;

                return PluginAvailability.Enabled;
            }
            // The empty setter discards assignments, so availability always comes from the getter.
            protected set {
            }
        }



        /// <summary>
        /// Constructor.
        /// </summary>
        public GarbageCollectionCaller () : base ("(DEV) GC.Collect", PluginAvailability.Enabled, Double.MaxValue) {
        }



        /// <summary>
        /// The function is executed when a user clicks on the assigned button.
        /// </summary>
        public override void Run () {
            // A full blocking collection of all generations, which is the most expensive form.
            GC.Collect ();
        }
    }

    /// <summary>
    /// A tool plugin that calls the garbage collector in gen1 mode (so less expensive).
    /// </summary>
    class GarbageCollectionCaller_Gen1 : ToolPluginBase
    {
        /// <summary>
        /// Gets the availability of the plugin interface.
        /// </summary>
        public override PluginAvailability Availability {
            get {
                if (!InternalFeaturesState.AreInternalFeaturesEnabled)
                    return PluginAvailability.NotAvailable;

                return PluginAvailability.Enabled;
            }
        // The empty setter discards assignments, so availability always comes from the getter.
        protected set {
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public GarbageCollectionCaller_Gen1 () : base ("(DEV) GC.Collect_gen1", PluginAvailability.Enabled, Double.MaxValue) {
        }



        /// <summary>
        /// The function is executed when a user clicks on the assigned button.
        /// </summary>
        public override void Run () {
            // Collects only generations 0 and 1, and Forced makes it run immediately.
            GC.Collect (1, GCCollectionMode.Forced);
        }
    }

}
