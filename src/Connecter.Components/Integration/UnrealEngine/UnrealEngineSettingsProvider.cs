/*
 * Shared settings provider for the Unreal integration. Constructing it initializes the component
 * settings and the static UnrealEngineIntegrationSettings, and it passes InSyncWithMessages to the
 * base as an int.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;

namespace Connecter.Components.Integration.UnrealEngine
{
	[Export(typeof(UnrealEngineSettingsProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class UnrealEngineSettingsProvider : PluginInstallationsProvider
	{
		[ImportingConstructor]
		public UnrealEngineSettingsProvider(ISettingsManager settingsManager, IComponentSettingsProvider settingsProvider) : base(settingsProvider, (int)DedicatedInstnaceKeepAliveMode.InSyncWithMessages)
		{
			settingsProvider.Initialize(UnrealEngineIntegrationSettings.ComponentName);

			UnrealEngineIntegrationSettings.Initialize(settingsManager);
		}
	}
}
