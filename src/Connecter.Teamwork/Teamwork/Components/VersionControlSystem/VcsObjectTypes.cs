namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Holds all the object types used to identify RemoteObjects stored in cloud.
    /// </summary>
    internal static class VcsObjectTypes
    {
        /// <summary>
        /// The type string is stored with remote objects in the cloud, so it must stay the same to
        /// identify existing files.
        /// </summary>
        public const string File = "File";
    }
}
