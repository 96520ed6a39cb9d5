/*
 * Holds the "search in image files keywords" flag as a shared exported component. Initialize sets
 * up the settings provider under the component name, reads the flag (false when absent) and
 * publishes it. The setter writes every real change to the settings provider. After loading and
 * after every change, the current state's ItemsSearchOptions is replaced with a new object built
 * from the flag.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Extensibility;

namespace Connecter.Model
{
    [Export(typeof(IApplicationComponent))]
    [Export(typeof(IObjectWithSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ItemsSupplySettings : ApplicationComponentBase, IObjectWithSettings
    {
        private const string ComponentName = "ItemsSupplySettings";

        private readonly ICurrentStateService mCurrentState;
        private readonly IComponentSettingsProvider mSettingsProvider;
        private bool mSearchInImageFilesKeywords;

        public bool SearchInImageFilesKeywords {
            get { return mSearchInImageFilesKeywords; }
            set 
            {
                // Assigning the current value returns early, so nothing is written and the search
                // options are not rebuilt.
                if (mSearchInImageFilesKeywords == value) return;

                mSettingsProvider.SetBoolValue(SettingsKeys.SearchInImageFilesKeywords, value);
                mSearchInImageFilesKeywords = value;

                RefreshCurrentStateSearchSettings();
            }
        }

        [ImportingConstructor]
        public ItemsSupplySettings(ICurrentStateService currentState, ICurrentStateService stateService, IComponentSettingsProvider settingsProvider)
        {
            mCurrentState = currentState;
            mSettingsProvider = settingsProvider;
        }

        public override AppComponentInitResult Initialize()
        {
            base.Initialize();            

			mSettingsProvider.Initialize(ComponentName);

            // The field is set directly, not through the property, so loading neither writes the
            // value back to the provider nor triggers a second refresh.
            mSearchInImageFilesKeywords = mSettingsProvider.TryGetBoolValue(SettingsKeys.SearchInImageFilesKeywords, false);
            RefreshCurrentStateSearchSettings();

            return AppComponentInitResult.Keep;
        }

        private void RefreshCurrentStateSearchSettings()
        {
            mCurrentState.ItemsSearchOptions = new ItemsSearchOptions(SearchInImageFilesKeywords);
        }

        /// <summary>
        /// Byte keys that identify each stored value in the settings provider.
        /// </summary>
        private static class SettingsKeys
        {
            public const byte Version = 1;
            public const byte SearchInImageFilesKeywords = 2;
        }
    }
}
