/*
 * Flags about one repository path. The path is fixed at construction, while the four flags are
 * public, settable and false until a caller fills them.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public sealed class PathInfo
    {
        public PathInfo(DirectoryPath repositoryPath)
        {
            this.RepositoryPath = repositoryPath;
        }

        public DirectoryPath RepositoryPath { get; private set; }

        public bool IsContained { get; set; }

        public bool ContainsCataloguedItems { get; set; }

        public bool ExistsInFS { get; set; }

        public bool IsRootRepository { get; set; }
    }
}
