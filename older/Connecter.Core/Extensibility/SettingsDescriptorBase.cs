namespace Connecter.Extensibility
{
    using System.Collections.Generic;

    /// <summary>
    /// Base class for settings descriptor definition
    /// </summary>
    public abstract class SettingsDescriptorBase : ISettingsDescriptor
    {
        /// <summary>
        /// List of SettingDescriptor
        /// </summary>
        protected readonly List<SettingDescriptor> mSettings;

        /// <summary>
        /// Settings
        /// </summary>
        public IEnumerable<SettingDescriptor> Settings
        {
            // Returns the live list, so later SetSettings calls show up through earlier
            // references.
            get { return mSettings; }
        }
        
        /// <summary>
        /// Creates new instance of <see cref="SettingsDescriptorBase"/>
        /// </summary>
        protected SettingsDescriptorBase()
        {
            mSettings = new List<SettingDescriptor>();
        }

        /// <summary>
        /// Sets list of settings descriptors
        /// </summary>
        /// <param name="settings">descriptors to set as a settings collection</param>
        protected void SetSettings(params SettingDescriptor[] settings)
        {
            // Appends to any earlier entries rather than replacing them. A null array makes
            // AddRange throw.
            mSettings.AddRange(settings);
        }
    }
}
