/*
 * Bundles a destination parent path, a sequence of source folder paths and copy or move options
 * into one object, whose values are set by the constructor and cannot be reassigned from outside.
 */
using Connecter.IO;
using Connecter.Model;
using System.Collections.Generic;

namespace Connecter.Model.Items.CopyMoveFiles {
    internal class CopyOrMoveFoldersToNewParentActionParams {
        public DirectoryPath NewParentRepositoryPath { get; private set; }
        public System.Collections.Generic.IEnumerable<DirectoryPath> RepositoryPaths { get; private set; }
        public CopyMoveRepositoryOptions Options { get; private set; }

        public CopyOrMoveFoldersToNewParentActionParams(DirectoryPath newParentRepositoryPath, System.Collections.Generic.IEnumerable<DirectoryPath> repositoryPaths, CopyMoveRepositoryOptions options) {
            NewParentRepositoryPath = newParentRepositoryPath;
            // The sequence is stored as passed, not enumerated or copied here, and null arguments
            // are kept as they are.
            RepositoryPaths = repositoryPaths;
            Options = options;
        }
    }
}
