/*
 * Workspace events for repository changes: added, removed, merged, path changed and color changed.
 * They identify repositories by full path strings, not by IRepository objects as the domain events
 * do. Each has a parameterless constructor and public setters beside a constructor that fills
 * every property. Built through the parameterless constructor, the properties stay null or false
 * until set.
 */
namespace Connecter
{
    public sealed class RepositoriesMergedWorkspaceEvent : IWorkspaceEvent
    {
        public RepositoriesMergedWorkspaceEvent()
        {
        }

        /// <summary>
        /// Carries the merged repository's path and the target's path as plain strings.
        /// </summary>
        public RepositoriesMergedWorkspaceEvent(string repositoryFullPath, string targetRepositoryFullPath)
        {
            this.RepositoryFullPath = repositoryFullPath;
            this.TargetRepositoryFullPath = targetRepositoryFullPath;
        }

        public string RepositoryFullPath { get; set; }

        public string TargetRepositoryFullPath { get; set; }
    }

    public sealed class RepositoryAddedWorkspaceEvent : IWorkspaceEvent
    {
        public RepositoryAddedWorkspaceEvent()
        {
        }

        public RepositoryAddedWorkspaceEvent(string repositoryFullPath)
        {
            this.RepositoryFullPath = repositoryFullPath;
        }

        public string RepositoryFullPath { get; set; }
    }

    public sealed class RepositoryColorChangedWorkspaceEvent : IWorkspaceEvent
    {
        public RepositoryColorChangedWorkspaceEvent()
        {
        }

        /// <summary>
        /// The color is carried as text; nothing here checks its format.
        /// </summary>
        public RepositoryColorChangedWorkspaceEvent(string repositoryFullPath, string color)
        {
            this.RepositoryFullPath = repositoryFullPath;
            this.Color = color;
        }

        public string RepositoryFullPath { get; set; }

        public string Color { get; set; }
    }

    public sealed class RepositoryFullPathChangedWorkspaceEvent : IWorkspaceEvent
    {
        public RepositoryFullPathChangedWorkspaceEvent()
        {
        }

        /// <summary>
        /// Carries two path strings, the second stored in NewFullPath; neither is checked for null
        /// or for format.
        /// </summary>
        public RepositoryFullPathChangedWorkspaceEvent(string repositoryFullPath, string newFullPath)
        {
            this.RepositoryFullPath = repositoryFullPath;
            this.NewFullPath = newFullPath;
        }

        public string RepositoryFullPath { get; set; }

        public string NewFullPath { get; set; }
    }

    public sealed class RepositoryRemovedWorkspaceEvent : IWorkspaceEvent
    {
        public RepositoryRemovedWorkspaceEvent()
        {
        }

        /// <summary>
        /// The user-root flag comes first here, ahead of the path, unlike the order of the
        /// properties below.
        /// </summary>
        public RepositoryRemovedWorkspaceEvent(bool isUserRoot, string repositoryFullPath)
        {
            this.IsUserRoot = isUserRoot;
            this.RepositoryFullPath = repositoryFullPath;
        }

        public bool IsUserRoot { get; set; }

        public string RepositoryFullPath { get; set; }
    }
}
