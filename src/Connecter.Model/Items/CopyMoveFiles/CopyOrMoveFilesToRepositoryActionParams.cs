/*
 * Groups the target repository directory, the items to transfer and their copy/move options into
 * one argument object, set only through its constructor.
 */
using System.Collections.Generic;

using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CopyMoveFiles {
    internal class CopyOrMoveFilesToRepositoryActionParams {
        public DirectoryPath RepositoryPath { get; private set; }
        public IEnumerable<IBaseItem> Items { get; private set; }
        public CopyMoveOptions Options { get; private set; }

        public CopyOrMoveFilesToRepositoryActionParams(DirectoryPath repositoryPath, IEnumerable<IBaseItem> items, CopyMoveOptions options) {
            this.RepositoryPath = repositoryPath;
            // The item sequence is stored as passed, without copying.
            this.Items = items;
            this.Options = options;
        }
    }
}
