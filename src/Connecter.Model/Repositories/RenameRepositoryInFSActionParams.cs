/*
 * Carries the repository to rename and its requested new name into RenameRepositoryInFSAction; the
 * constructor sets both once.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    internal class RenameRepositoryInFSActionParams
    {
        public DirectoryName NewName { get; private set; }
        public Repository Repository { get; private set; }

        public RenameRepositoryInFSActionParams(Repository repository, DirectoryName newName)
        {
            NewName = newName;
            Repository = repository;
        }
    }
}
