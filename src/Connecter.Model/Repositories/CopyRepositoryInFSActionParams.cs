/*
 * Holds the source repository path, the new parent path and the copy options. All three are set
 * once by the constructor and can only be read from outside.
 */
using Connecter.IO;

namespace Connecter.Model.Repositories
{
    /// <summary>
    /// Params for copying repository in file system
    /// </summary>
    class CopyRepositoryInFSActionParams
    {
        public DirectoryPath SourceRepositoryPath { get; private set; }
        public DirectoryPath NewParentRepositoryPath { get; private set; }
        public CopyRepositoryOptions Options { get; private set; }

        public CopyRepositoryInFSActionParams(DirectoryPath sourceRepositoryPath, DirectoryPath newParentRepositoryPath, CopyRepositoryOptions options)
        {
            // The constructor stores the values as given and does not check for null.
            SourceRepositoryPath = sourceRepositoryPath;
            NewParentRepositoryPath = newParentRepositoryPath;
            Options = options;
        }
    }
}
