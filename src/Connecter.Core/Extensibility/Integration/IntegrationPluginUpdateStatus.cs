namespace Connecter.Extensibility.Integration
{
    /// <summary>
    /// NotUpdated is separate from UpdateFailed, so an update that was not needed is not counted as
    /// an error.
    /// </summary>
    public enum IntegrationPluginUpdateStatus
    {
        Updated,
        NotUpdated,
        UpdateFailed
    }
}
