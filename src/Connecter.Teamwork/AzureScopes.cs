namespace Connecter.Teamwork
{
    /// <summary>
    /// Known azure scopes which need to be requested for the azure token which is validated at app server
    /// </summary>
    internal static class AzureScopes
    {
        /// <summary>
        /// User.Read scope
        /// </summary>
        public const string UserRead = "user.read";

        /// <summary>
        /// Files.Readwrite.Appfolder scope
        /// </summary>
        public const string FilesReadWrite = "files.readwrite.appfolder";
    }
}
