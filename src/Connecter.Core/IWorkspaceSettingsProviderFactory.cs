namespace Connecter
{
    /// <summary>
    /// A factory that creates a settings provider for a workspace
    /// </summary>
    public interface IWorkspaceSettingsProviderFactory
    {
        /// <summary>
        /// Creates a settings provider.
        /// </summary>
        IWorkspaceSettingsProvider CreateProvider();
    }
}
