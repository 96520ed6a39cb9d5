namespace Connecter.Model
{
    /// <summary>
    /// The workspace service provider of the web products database, kept apart from the active
    /// workspace's own provider.
    /// </summary>
    public interface IWebProductsWorkspaceServiceProvider : IWorkspaceServiceProvider
    {
    }
}
