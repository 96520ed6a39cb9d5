/*
 * Numeric keys naming each stored version-control setting, used by the settings provider to read
 * and write values through the component settings store.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class VersionControlSystemSettingLocalKeys
    {
        /// <summary>
        /// Each key must stay distinct; changing a value makes existing stored settings unreachable
        /// under the new key.
        /// </summary>
        public const ushort VersionDownloadsDirectory           = 2;
        public const ushort ShowUpdateToLatestVersionWarning    = 3;
        public const ushort VersionHistoryWindowSettings        = 4;
        public const ushort SyncQueueWindowSettings             = 5;
        public const ushort VersionVariantsWindowSettings       = 6;
    }
}
