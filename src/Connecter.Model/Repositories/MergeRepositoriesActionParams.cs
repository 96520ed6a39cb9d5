/*
 * Carries the inputs for merging repositories: the source repository object and the target
 * repository's directory path, both set once in the constructor.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;


namespace Connecter.Model.Repositories
{
    internal class MergeRepositoriesActionParams
    {
        public MergeRepositoriesActionParams(Repository sourceRepository, DirectoryPath targetRepositoryPath)
        {
            this.SourceRepository = sourceRepository;
            this.TargetRepositoryPath = targetRepositoryPath;
        }

        public Repository SourceRepository { get; private set; }

        public DirectoryPath TargetRepositoryPath { get; private set; }
    }
}
