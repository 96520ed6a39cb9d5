using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    /// <summary>
    /// Reads and changes the repository attributes kept in the workspace's shared store.
    /// </summary>
    public interface ISharedRepositoryAttributesDataProvider : IRepositoryAttributesDataProvider, IReadOnlySharedRepositoryAttributesDataProvider
    {
    }
}
