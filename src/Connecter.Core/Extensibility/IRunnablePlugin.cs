using System;

namespace Connecter.Extensibility
{
    /// <summary>
    /// A plugin wich allows to run a special function.
    /// It should be a public component and will appear on the application main menu
    /// </summary>
    public interface IRunnablePlugin : IOrderable
    {
        /// <summary>
        /// Text shown in the main menu entry.
        /// </summary>
        String DisplayName { get; }

        /// <summary>
        /// Menu group that the entry is placed under.
        /// </summary>
        GroupDescription Group { get; }

        /// <summary>
        /// NotAvailable is separate from Disabled, so an entry can be shown as disabled instead of
        /// being missing.
        /// </summary>
        PluginAvailability Availability { get; }

        /// <summary>
        /// Additional initialization which could keep the plugin acessible or to
        /// discard it so it wont appear on the menu
        /// </summary>
        PluginInitResult Initialize();

        /// <summary>
        /// Invoked when the user picks the menu entry.
        /// </summary>
        void Run();
    }

    /// <summary>
    /// Use values "Keep" or "Discard" to specify the 
    /// intented object longevity state (having been
    /// 'kept' or 'discarded')
    /// </summary>
    public enum PluginInitResult
    {
        Keep,
        Discard
    }

    public enum PluginAvailability
    {
        Enabled,
        Disabled,
        NotAvailable,
        /// <summary>Offered only in the full (paid) version.</summary>
        FullVersion
    }
}
