/*
 * OneDrive sharing link type values: view, edit or embed.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.OneDrive
{
    static class OneDriveLinkTypes
    {
        public const string View = "view";
        public const string Edit = "edit";
        public const string Embed = "embed";
    }
}
