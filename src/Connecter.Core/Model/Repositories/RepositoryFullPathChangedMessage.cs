/*
 * Message reporting a repository path change within a transaction. The new path is read from the
 * repository, while the message holds the old path.
 */
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Model.Repositories
{
    public class RepositoryFullPathChangedMessage : IMessage
    {
        public RepositoryFullPathChangedMessage(ITransaction transaction, IRepository repository, DirectoryPath oldRepositoryPath)
        {
            this.Transaction = transaction;
            this.Repository = repository;
            this.OldRepositoryPath = oldRepositoryPath;
        }

        public ITransaction Transaction { get; private set; }

        public IRepository Repository { get; private set; }

        public DirectoryPath OldRepositoryPath { get; private set; }
    }
}
