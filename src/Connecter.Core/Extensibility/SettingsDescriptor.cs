/*
 * Base class that collects setting descriptors in a list. Derived classes fill the list through
 * SetSettings, and callers read it through Settings.
 */
using System.Collections.Generic;

namespace Connecter.Extensibility
{
    public abstract class SettingsDescriptorBase : ISettingsDescriptor
    {
        protected readonly List<SettingDescriptor> mSettings;

        public IEnumerable<SettingDescriptor> Settings { get { return mSettings; } }

        protected SettingsDescriptorBase()
        {
            mSettings = new List<SettingDescriptor>();
        }

        /// <summary>
        /// Appends rather than replaces, so calling it twice keeps the earlier entries, including
        /// any duplicates.
        /// </summary>
        protected void SetSettings(params SettingDescriptor[] settings)
        {
            mSettings.AddRange(settings);
        }
    }

    public interface ISettingsDescriptor
    {
        IEnumerable<SettingDescriptor> Settings { get; }
    }
}
