namespace Connecter.Extensibility
{
    using System;

    /// <summary>
    /// Base class for tool plugins
    /// </summary>
    public abstract class ToolPluginBase : IToolPlugin, IOrderable
    {
        #region Fields

        private ToolPluginAvailability mAvailability;

        #endregion

        #region Events

        /// <summary>
        /// Raised when Availability property changed value
        /// </summary>
        public event EventHandler AvailabilityChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Display name
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Ordering priority
        /// </summary>
        public double OrderingPriority { get; private set; }

        /// <summary>
        /// Availability
        /// </summary>
        public ToolPluginAvailability Availability
        {
            get { return mAvailability; }
            protected set
            {
                // The event is raised only on an actual change. Assigning the same value is
                // silent.
                if (mAvailability == value) return;
                mAvailability = value;
                RaiseAvailabilityChangedEvent();
            }
        }

        #endregion

        /// <summary>
        /// Creates new instance of <see cref="ToolPluginBase"/>
        /// </summary>
        /// <param name="displayname">display name</param>
        /// <param name="availability">availability</param>
        /// <param name="orderingpriority">ordering priority</param>
        public ToolPluginBase(string displayname, ToolPluginAvailability availability, double orderingpriority = double.MaxValue)
        {
            // Assigns the field directly, so no AvailabilityChanged is raised during construction.
            mAvailability = availability;
            DisplayName = displayname;
            // Defaults to double.MaxValue, while setting descriptors default to 0.
            OrderingPriority = orderingpriority;
        }
        
        /// <summary>
        /// Initializes plugin
        /// </summary>
        /// <returns></returns>
        public virtual ToolPluginInitResult Initialize()
        {
            // Unless overridden, the plugin is kept after initialization.
            return ToolPluginInitResult.Keep;
        }

        /// <summary>
        /// Runs plugin
        /// </summary>
        public abstract void Run();

        private void RaiseAvailabilityChangedEvent()
        {
            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot cause a null invocation.
            var @event = AvailabilityChanged;
            if (@event != null)
                @event(this, EventArgs.Empty);
        }
    }
}
