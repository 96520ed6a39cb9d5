/*
 * Numeric key IDs that HostedTeamworkSettings and its updates pass to the settings provider to
 * read and write each stored value.
 */
namespace Connecter.Teamwork.HostedWorkspace
{
    internal class HostedTeamworkSettingKeys
    {
        /// <summary>
        /// This is the key under which the file version is stored, not the version value itself.
        /// </summary>
        public const ushort SettingsFileVersion = 1;
        public const ushort StartupDataKey = 2;
        public const ushort LocalWorkspacesKey = 3;
        public const ushort EntropyKey = 4;
        public const ushort ConnecterAppHostUrl = 5;
        public const ushort WebCatalogsAppHostUrl = 6;
    }
}
