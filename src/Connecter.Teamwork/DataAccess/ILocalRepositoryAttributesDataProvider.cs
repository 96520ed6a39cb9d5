using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    /// <summary>
    /// Reads and changes the repository attributes kept in the workspace's local store.
    /// </summary>
    public interface ILocalRepositoryAttributesDataProvider : IRepositoryAttributesDataProvider, IReadOnlyLocalRepositoryAttributesDataProvider
    {
    }
}
