/*
 * Domain event type marking an installed Revit plugin; it carries no data.
 */
namespace Connecter.Components.Integration.Revit
{
    internal class RevitPluginInstalled : IDomainEvent
    {
    }
}
