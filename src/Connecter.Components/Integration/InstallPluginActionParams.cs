/*
 * Bundles the inputs of a plugin install action: plugin data, install mode, extraction options and
 * failure mode. The properties are read-only from outside, and the failure mode defaults to asking
 * the user to install manually.
 */
namespace Connecter.Components.Integration
{
    internal class InstallPluginActionParams
    {
        public PluginData PluginData { get; private set; }

        public PluginInstallMode InstallMode { get; private set; }

        public PluginInstallFailureMode FailureMode { get; private set; }

        public PluginExtractionOptions ExtractionOptions { get; private set; }

        public InstallPluginActionParams(PluginData pluginData, PluginInstallMode installMode, PluginExtractionOptions extractionOptions, PluginInstallFailureMode failureMode = PluginInstallFailureMode.AskUserToIstallManually)
        {
            PluginData = pluginData;
            InstallMode = installMode;
            FailureMode = failureMode;
            ExtractionOptions = extractionOptions;
        }
    }
}
