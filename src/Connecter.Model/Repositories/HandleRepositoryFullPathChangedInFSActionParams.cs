/*
 * Holds the repository whose folder was found at a new path, plus that path, for
 * HandleRepositoryFullPathChangedInFSAction.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    internal class HandleRepositoryFullPathChangedInFSActionParams
    {
        /// <summary>
        /// Both values are set once here and cannot be reassigned from outside.
        /// </summary>
        public Repository Repository { get; private set; }
        public DirectoryPath NewPath { get; private set; }

        public HandleRepositoryFullPathChangedInFSActionParams(Repository repository, DirectoryPath newPath)
        {
            this.Repository = repository;
            this.NewPath = newPath;
        }
    }
}
