/*
 * Carries the repository to move and the folder that will become its new parent; the action
 * appends the repository's name to that folder.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    internal class MoveRepositoryInFSActionParams
    {
        public Repository Repository { get; private set; }

        public DirectoryPath NewParentRepositoryPath { get; private set; }

        public MoveRepositoryInFSActionParams(Repository repository, DirectoryPath newParentRepositoryPath)
        {
            Repository = repository;
            NewParentRepositoryPath = newParentRepositoryPath;
        }
    }
}
