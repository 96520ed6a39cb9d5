/*
 * Carries the target parent path, the repositories and the options for a multi-repository copy or
 * move. The private setters mean the values are set only by the constructor.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CopyMoveFiles
{
    internal class CopyOrMoveMultipleRepositoriesActionParams
    {
        public DirectoryPath NewParentRepositoryPath { get; private set; }
        public IEnumerable<IRepository> Repositories { get; private set; }
        public CopyMoveRepositoryOptions Options { get; private set; }

        /// <summary>
        /// The parameter order (path, options, repositories) differs from the property order, so
        /// callers must match this signature.
        /// </summary>
        public CopyOrMoveMultipleRepositoriesActionParams(DirectoryPath newParentRepositoryPath, CopyMoveRepositoryOptions options, IEnumerable<IRepository> repositories)
        {
            NewParentRepositoryPath = newParentRepositoryPath;
            Repositories = repositories;
            Options = options;
        }
    }
}
