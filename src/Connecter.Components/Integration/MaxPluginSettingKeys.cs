/*
 * Setting key names for the Max plugin, held as compile-time string constants.
 */
namespace Connecter.Components.Integration
{
	internal static class MaxPluginSettingKeys
	{
		public const string XmlMessagingTcpPort = "XmlMessagingTcpPort";
		public const string WorkspaceType = "WorkspaceType";
	}
}
