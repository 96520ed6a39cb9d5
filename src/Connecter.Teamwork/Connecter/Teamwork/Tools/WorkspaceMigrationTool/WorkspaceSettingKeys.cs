namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    /// <summary>
    /// Keys the migration tool keeps in the shared settings of the workspace it migrates.
    /// Written from its callers (ToHostedTeamworkWorkspaceTransferActionBase).
    /// </summary>
    internal enum WorkspaceSettingKeys : ushort
    {
        /// <summary>
        /// Guid of the hosted workspace the source workspace was migrated to.
        /// </summary>
        TeamworkExportedTargetGuid = 1
    }
}
