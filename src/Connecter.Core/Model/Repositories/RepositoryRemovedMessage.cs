/*
 * Message reporting a removed repository within a transaction, with whether it was a user root
 * given by the caller when the message is built.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    public class RepositoryRemovedMessage : IMessage
    {
        public RepositoryRemovedMessage(ITransaction transaction, IRepository repo, bool wasUserRoot)
        {
            this.Transaction = transaction;
            this.Repository = repo;
            this.WasUserRoot = wasUserRoot;
        }

        public ITransaction Transaction { get; private set; }

        public IRepository Repository { get; private set; }

        public bool WasUserRoot { get; private set; }
    }
}
