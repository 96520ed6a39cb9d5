namespace Connecter.DataAccess
{
    /// <summary>
    /// Marker of every data provider; only these can be requested from an
    /// <see cref="IWorkspaceCommandContext"/>.
    /// </summary>
    public interface IDataProvider
    {
    }
}
