/*
 * Holds one string constant whose value is the same as its name.
 */
namespace Connecter.Model.MaxIntegration
{
    internal static class MaxPluginSettingKeys
    {
        public const string WorkspaceType = "WorkspaceType";
    }
}
