/*
 * Message reporting that a source repository was merged into a target, carrying the transaction
 * that made the change so handlers can take part in it.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    public class RepositoriesMergedMessage : IMessage
    {
        public RepositoriesMergedMessage(ITransaction transaction, IRepository sourceRepository, IRepository targetRepository)
        {
            this.Transaction = transaction;
            this.SourceRepository = sourceRepository;
            this.TargetRepository = targetRepository;
        }

        public ITransaction Transaction { get; private set; }

        public IRepository SourceRepository { get; private set; }

        public IRepository TargetRepository { get; private set; }
    }
}
