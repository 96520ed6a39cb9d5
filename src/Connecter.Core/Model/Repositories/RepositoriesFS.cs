/*
 * Domain events raised when repository folders change on disk: creation, deletion, a full path
 * change, a last-write-time change and a rename. Each one turns the raw path strings into
 * DirectoryPath values when it is built, so DirectoryPath.Create runs at event construction.
 */
using Connecter.IO;

namespace Connecter.Model.Repositories
{
    public sealed class RepositoryCreatedInFS : IDomainEvent
    {
        public DirectoryPath RepositoryPath { get; private set; }

        public RepositoryCreatedInFS(string repositoryFullPath)
        {
            RepositoryPath = DirectoryPath.Create(repositoryFullPath);
        }
    }

    public sealed class RepositoryDeletedInFS : IDomainEvent
    {
        public DirectoryPath RepositoryPath { get; private set; }

        public RepositoryDeletedInFS(string repositoryFullPath)
        {
            RepositoryPath = DirectoryPath.Create(repositoryFullPath);
        }
    }

    public sealed class RepositoryFullPathChangedInFS : IDomainEvent
    {
        public DirectoryPath RepositoryPath { get; private set; }
        public DirectoryPath NewRepositoryPath { get; private set; }

        /// <summary>
        /// Carries both the old and the new full paths, unlike the rename event below, which keeps
        /// only the new name.
        /// </summary>
        public RepositoryFullPathChangedInFS(string repositoryFullPath, string newRepositoryFullPath)
        {
            RepositoryPath = DirectoryPath.Create(repositoryFullPath);
            NewRepositoryPath = DirectoryPath.Create(newRepositoryFullPath);
        }
    }

    public sealed class RepositoryLastWriteTimeChangedInFS : IDomainEvent
    {
        public DirectoryPath RepositoryPath { get; private set; }

        public RepositoryLastWriteTimeChangedInFS(string repositoryFullPath)
        {
            RepositoryPath = DirectoryPath.Create(repositoryFullPath);
        }
    }

    public sealed class RepositoryRenamedInFS : IDomainEvent
    {
        public DirectoryPath RepositoryPath { get; private set; }
        public string NewName { get; private set; }

        /// <summary>
        /// The new name stays a plain string and no new path is computed, unlike the item rename
        /// event, which derives a full new path.
        /// </summary>
        public RepositoryRenamedInFS(string repositoryFullPath, string newName)
        {
            RepositoryPath = DirectoryPath.Create(repositoryFullPath);
            NewName = newName;
        }
    }
}
