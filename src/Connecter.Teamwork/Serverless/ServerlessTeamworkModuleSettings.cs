namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Constant values used inside the teamwork module.
    /// Settings are saved in the project folder root so that they can be edited/read by the admin user.
    /// </summary>
    internal static class ServerlessTeamworkModuleSettings
    {
        /// <summary>
        /// The maximum number of network users which can connect to a backup file.
        /// </summary>
        /// <remarks>
        /// Changing this value will not work because other apps are using the same aliasworkspace files.
        /// </remarks>
        public const int MaxUsersCount = 5;

        /// <summary>
        /// An active client connect to a aliasworkspace is logged as long as the file is used.
        /// To check if a session is still active we need to compare the last time a user changed the working state
        /// of the lock file to check if all registered connect to a workspace are still active.
        /// This value specifies the time period we assume a connection to be active if no activity happened on the clients lock files.
        /// </summary>
        public const int ActiveConnectionExpirationPeriodInMinutes = 10;

        /// <summary>
        /// The filename for the metadata database containing information about the workspace such as guid, version etc.
        /// </summary>
        public const string WorkspaceMetadataDatabaseName = "WorkspaceManagement.dcdb";
    }
}
