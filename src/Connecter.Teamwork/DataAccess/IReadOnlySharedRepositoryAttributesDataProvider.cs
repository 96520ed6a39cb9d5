using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    /// <summary>
    /// Reads the repository attributes kept in the workspace's shared store.
    /// </summary>
    public interface IReadOnlySharedRepositoryAttributesDataProvider : IReadOnlyRepositoryAttributesDataProvider
    {
    }
}
