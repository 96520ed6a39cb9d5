namespace Connecter
{
    /// <summary>
    /// Finds and opens the workspaces of one workspace type at startup.
    /// </summary>
    public interface IWorkspaceManager
    {
        WorkspaceType WorkspaceType { get; }

        /// <summary>
        /// The priority to have when it comes to activating this workspace manager on startup.
        /// The higher the number, the higher the priority.
        /// </summary>
        double ActivationOrderingPriority { get; }

        void Initialize();

        /// <summary>
        /// Whether a workspace was used last time.
        /// </summary>
        bool HasLastUsedWorkspace();

        /// <summary>
        /// Whether any workspace connections are known.
        /// </summary>
        bool HasConnectionsToWorkspaces();

        /// <summary>
        /// Finds the workspace to open at startup without activating it; returns false when there
        /// is none.
        /// </summary>
        bool TryGetStartupWorkspace(out IWorkspace workspace);

        /// <summary>
        /// Finds and activates the startup workspace; returns false when none could be activated.
        /// </summary>
        bool TryActivateStartupWorkspace(out IWorkspace workspace);
    }
}
