namespace Connecter.Components.Integration
{
    /// <summary>
    /// What a start request hands on to the starter of a dedicated instance (3ds Max's developer
    /// options, Cinema 4D's settings dialog). It has no members: each starter checks for its own
    /// kind, and null means a start with the default arguments.
    /// </summary>
    public interface IDedicatedInstanceStarterAdditionalData
    {
    }
}
