using System;

namespace Connecter.Extensibility
{
    /// <summary>
    /// Base class for all toolbar plugins.
    /// </summary>
    public abstract class ToolPluginBase : RunnablePluginBase, IToolPlugin
    {
        /// <summary>
        /// Construct a new instance of <see cref="ToolPluginBase"/> using the default group.
        /// </summary>
        /// <param name="displayname">The plugin display name.</param>
        /// <param name="availability">A flag specifying the plugin availability.</param>
        /// <param name="orderingpriority">The plugin ordering priority.</param>
        public ToolPluginBase(string displayname, PluginAvailability availability, double orderingpriority = Double.MaxValue)
            :this(displayname, availability, GroupDescription.Other, orderingpriority)
        {

        }

        /// <summary>
        /// Construct a new instance of <see cref="ToolPluginBase"/> using the supplied group.
        /// </summary>
        /// <param name="displayname">The plugin display name.</param>
        /// <param name="availability">A flag specifying the plugin availability.</param>
        /// <param name="group">The plugin group.</param>
        /// <param name="orderingpriority">The plugin ordering priority number.</param>
        public ToolPluginBase(string displayname, PluginAvailability availability, GroupDescription group, double orderingpriority = Double.MaxValue)
        : base (displayname, availability, group, orderingpriority)
        {
        }
    }
}
