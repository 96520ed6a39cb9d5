/*
 * Plugin package entry that adds the engine version it targets to the base version and archive
 * bytes.
 */
using Connecter.IO;
using Newtonsoft.Json;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal class UnrealEnginePluginData : PluginData
	{
		public UnrealEngineVersion TargetEngineVersion { get; private set; }

		public UnrealEnginePluginData(VersionInfo version, UnrealEngineVersion targetEngineVersion, byte[] pluginArchiveData) : base(version, pluginArchiveData)
		{
			TargetEngineVersion = targetEngineVersion;
		}
	}
}
