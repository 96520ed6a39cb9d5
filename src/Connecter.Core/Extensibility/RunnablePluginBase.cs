namespace Connecter.Extensibility
{
    /// <summary>
    /// Base class for all Runnable plugins.
    /// </summary>
    public abstract class RunnablePluginBase : IRunnablePlugin, IOrderable
    {
        /// <summary>
        /// Construct a new instance of <see cref="RunnablePluginBase"/> using the supplied group.
        /// </summary>
        /// <param name="displayname">The plugin display name.</param>
        /// <param name="availability">A flag specifying the plugin availability.</param>
        /// <param name="group">The plugin group.</param>
        /// <param name="orderingpriority">The plugin ordering priority number.</param>
        public RunnablePluginBase(string displayname, PluginAvailability availability, GroupDescription group, double orderingpriority)
        {
            // Values are stored as given, with no null or range checks.
            Availability = availability;
            DisplayName = displayname;
            Group = group;
            OrderingPriority = orderingpriority;
        }

        /// <summary>
        /// Gets the plugin display name.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the plugin group.
        /// </summary>
        public GroupDescription Group { get; private set; }

        /// <summary>
        /// Gets the ordering priority number.
        /// </summary>
        public double OrderingPriority { get; private set; }

        /// <summary>
        /// Gets or sets the availability flag.
        /// </summary>
        public virtual PluginAvailability Availability { get; protected set; }

        /// <summary>
        /// Implementation of <see cref="IRunnablePlugin.Initialize"/> function.
        /// <para>Does nothing by default and returns <see cref="PluginInitResult.Keep"/>.</para>
        /// <para>Override to provide custom implementation.</para>
        /// </summary>
        /// <returns>Returns <see cref="PluginInitResult.Keep"/> by default.</returns>
        public virtual PluginInitResult Initialize()
        {
            // Keep is returned unless a subclass overrides this; the host decides what Keep means.
            return PluginInitResult.Keep;
        }

        /// <summary>
        /// [ABSTRACT]
        /// The Run function to execute the plugin actions.
        /// </summary>
        public abstract void Run();
    }
}
