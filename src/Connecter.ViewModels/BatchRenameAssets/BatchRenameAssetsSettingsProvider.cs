/*
 * Reads and writes the batch rename window layout and the batch rename options as JSON through a
 * shared component settings provider. Slot 1 holds the layout and slot 2 the options, both under
 * one component name. The constructor initializes the provider with that name before any property
 * can be used.
 */
using Connecter;

namespace Connecter.ViewModels.BatchRenameAssets
{
    internal class BatchRenameAssetsSettingsProvider
    {
        private const string ComponentName = "BatchRenameAssets";
        private readonly IComponentSettingsProvider mSettingsProvider;

        public BatchRenameAssetsWindowSettings BatchRenameAssetsWindowSettings
        {
            // Each get reads from the provider again, so callers receive whatever the provider
            // deserializes at that moment rather than a kept instance.
            get { return mSettingsProvider.TryGetSettingValueJSON<BatchRenameAssetsWindowSettings>(1); }
            set { mSettingsProvider.SetSettingValueJSON(1, value); }
        }

        public BatchRenameAssetsSettings BatchRenameAssetsSettings
        {
            get { return mSettingsProvider.TryGetSettingValueJSON<BatchRenameAssetsSettings>(2); }
            set { mSettingsProvider.SetSettingValueJSON(2, value); }
        }

        public BatchRenameAssetsSettingsProvider(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
            // Scopes the shared provider to this component before the keyed reads and writes above
            // use it.
            mSettingsProvider.Initialize(ComponentName);
        }
    }
}
