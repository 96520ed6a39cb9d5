using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    /// <summary>
    /// Reads the repository attributes kept in the workspace's local store.
    /// </summary>
    public interface IReadOnlyLocalRepositoryAttributesDataProvider : IReadOnlyRepositoryAttributesDataProvider
    {
    }
}
