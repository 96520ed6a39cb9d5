// Written for the build: the texts shown while the workspace actions of 038 run.
namespace Connecter.Workspace.Core
{
    public static class ActionMessages
    {
        public static readonly string ValidatingWorkspaces = "Validating workspaces...";
        public static readonly string SynchronizingWorkspace = "Synchronizing workspace...";
        public static readonly string ClosingConnecter = "Closing Connecter...";
        public static readonly string CopyingWorkspace = "Copying workspace...";
        public static readonly string ExtractingDatabase = "Creating workspace database...";
        public static readonly string UpdatingConnecterConfiguration = "Updating Connecter configuration...";
        public static readonly string DeletingOldWorkspace = "Deleting old workspace...";
        public static readonly string RestartingConnecter = "Restarting Connecter...";
    }
}
