/*
 * Starts a transaction asynchronously; type defaults to TransationType.Exclusive.
 */
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface ITransactionManager
    {
        Task<ITransaction> StartTransationAsync(TransationType type = TransationType.Exclusive);
    }
}
