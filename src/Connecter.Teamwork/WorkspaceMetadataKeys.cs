using System;

namespace Connecter.Teamwork
{
    /// <summary>
    /// Known keys for storing metadata information about teamwork workspaces.
    /// </summary>
    internal static class WorkspaceMetadataKeys
    {
        /// <summary>
        /// The guid of the teamwork workspace.
        /// </summary>
        public const string GUID = "GUID";
        /// <summary>
        /// Key under which the workspace version number is stored.
        /// </summary>
        public const string Version = "Version";
        /// <summary>
        /// Separate key, so internal builds keep their own version number apart from the main one.
        /// </summary>
        public const string Version_InternalBuild = "InternalBuild.Version";
    }
}
