/*
 * Abstract base for integration plugins that adds no members of its own and only passes
 * construction on to RunnablePluginBase, filling in a default group when the caller gives none.
 */
using System;

namespace Connecter.Extensibility.Integration
{
    public abstract class IntegrationPluginBase : RunnablePluginBase, IIntegrationPlugin
    {
        /// <summary>
        /// When no group is given, the group defaults to GroupDescription.Other and the ordering
        /// priority to Double.MaxValue.
        /// </summary>
        public IntegrationPluginBase(string displayname, PluginAvailability availability, double orderingpriority = Double.MaxValue)
            : this(displayname, availability, GroupDescription.Other, orderingpriority)
        {
        }

        public IntegrationPluginBase(string displayname, PluginAvailability availability, GroupDescription group, double orderingpriority = Double.MaxValue)
            : base(displayname, availability, group, orderingpriority)
        {
        }
    }
}
