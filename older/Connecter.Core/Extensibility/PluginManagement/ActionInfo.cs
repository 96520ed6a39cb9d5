namespace Connecter.Extensibility.PluginManagement
{
    /// <summary>
    /// A named action with data and an identifier, describing a task a plugin performs on a
    /// settings change.
    /// </summary>
    internal class ActionInfo
    {
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets action name which is an abstract way of 
        /// identifying the task the plugin should perform on the settings change.
        /// </summary> 
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets data associated with an action
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Creates new instance of <see cref="ActionInfo"/>
        /// </summary>
        public ActionInfo()
        {
            
        }

        /// <summary>
        /// Creates new instance of <see cref="ActionInfo"/>
        /// </summary>
        /// <param name="name">name of an action</param>
        /// <param name="data">data associated with an action</param>
        public ActionInfo(string name, string data)
        {
            // Only this constructor assigns an identifier. The parameterless one leaves Guid, Name
            // and Data null.
            Guid = GuidGenerator.NewStringGuid(upper: false);
            Name = name;
            Data = data;
        }
    }
}
