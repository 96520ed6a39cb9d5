/*
 * Contract for a repository items enumerator, begun asynchronously through StartAsync.
 */
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
    public interface IRepositoryItemsEnumerator
    {
        Task StartAsync();
    }
}
