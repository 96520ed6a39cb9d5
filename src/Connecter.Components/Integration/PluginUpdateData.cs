/*
 * Pairs an existing plugin installation with the plugin data to apply to it during an update.
 */
namespace Connecter.Components.Integration
{
	internal class PluginUpdateData
	{
		public PluginInstallationInfo InstallationInfo { get; private set; }
		public PluginData PluginData { get; private set; }
		public PluginUpdateData(PluginInstallationInfo installationInfo, PluginData pluginData)
		{
			InstallationInfo = installationInfo;
			PluginData = pluginData;
		}
	}
}
