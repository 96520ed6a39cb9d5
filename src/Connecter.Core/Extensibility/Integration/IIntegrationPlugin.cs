namespace Connecter.Extensibility.Integration
{
    /// <summary>
    /// A runnable plugin listed under the integrations menu (one per 3D application).
    /// </summary>
    public interface IIntegrationPlugin : IRunnablePlugin
    {
    }
}
