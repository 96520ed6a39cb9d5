/*
 * Values of IToolPlugin.Availability; Enabled is zero and therefore the default.
 */
namespace Connecter.Extensibility
{
    public enum ToolPluginAvailability
    {
        Enabled,
        Disabled,
        NotAvailable
    }
}
