namespace Connecter.Model
{
    /// <summary>Indicates that the startup workspace has changed.</summary>
    public sealed class StartupWorkspaceChanged : IDomainEvent
    {
        /// <summary>Gets the workspace that is now set as startup one.</summary>
        public IWorkspace Workspace { get; private set; }

        /// <summary>Initializes instance of <see cref="StartupWorkspaceChanged"/> class.</summary>
        /// <param name="workspace">Workspace.</param>
        public StartupWorkspaceChanged(IWorkspace workspace)
        {
            // This holds a reference to the workspace object itself, not a copy of its state.
            Workspace = workspace;
        }
    }
}
