/*
 * Reports the outcome of adding a root repository: a status plus the repository paths that were
 * deleted along the way.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Model
{
        public class AddRootRepositoryToWorkspaceResult
        {
                /// <summary>
                /// The private constructor means instances come only from these factories.
                /// AlreadyExists always supplies an empty DeletedRepositories, and Successful
                /// passes the caller's sequence through as given.
                /// </summary>
                public static AddRootRepositoryToWorkspaceResult AlreadyExists() { return new AddRootRepositoryToWorkspaceResult(AddRootRepositoryToWorkspaceStatus.RepositoryAlreadyExists) { DeletedRepositories = Enumerable.Empty<DirectoryPath>() }; }
                public static AddRootRepositoryToWorkspaceResult Successful(IEnumerable<DirectoryPath> deletedRepositories) { return new AddRootRepositoryToWorkspaceResult(AddRootRepositoryToWorkspaceStatus.Successful) { DeletedRepositories = deletedRepositories }; }

                public bool IsSuccessful { get { return Status == AddRootRepositoryToWorkspaceStatus.Successful; } }
                /// <summary>
                /// Any status other than Successful counts as failed.
                /// </summary>
                public bool HasFailed { get { return IsSuccessful == false; } }
                public AddRootRepositoryToWorkspaceStatus      Status               { get; private set; }
                public IEnumerable<DirectoryPath> DeletedRepositories { get; private set; }

                private AddRootRepositoryToWorkspaceResult(AddRootRepositoryToWorkspaceStatus status)
                {
                        Status = status;
                }
        }
}
