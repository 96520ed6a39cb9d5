/*
 * Offers a tool command that turns internal features off: it disables itself, clears the global
 * flag and broadcasts a message that other plugins react to.
 */
using Connecter.Extensibility;

namespace Connecter.Components.InternalComponentsManager
{
    internal class InternalFeaturesManager
        : ToolPluginBase
    {
        public InternalFeaturesManager()
            : base("(INT) Hide internal features", PluginAvailability.Enabled) { }

        public override void Run()
        {
            Availability = PluginAvailability.NotAvailable;
            InternalFeaturesState.AreInternalFeaturesEnabled = false;
            MessageBus.SendMessage(new HideInternalFeaturesMessage());
        }
    }
}
