/*
 * Carries the repository and the recycle-bin choice, which DeleteRepositoryFromFSAction reads once
 * in its constructor.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    class DeleteRepostioryFromFSActionParams
    {
        public Repository Repository { get; private set; }

        /// <summary>
        /// Passed unchanged to IFileSystem.DeleteDirectory as its second argument.
        /// </summary>
        public bool MoveToRecycleBin { get; private set; }

        public DeleteRepostioryFromFSActionParams(Repository repository, bool moveToRecycleBin)
        {
            Repository = repository;
            MoveToRecycleBin = moveToRecycleBin;
        }
    }
}
