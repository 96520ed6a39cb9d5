/*
 * Writes default extension settings on a first run, which it detects by the active-extensions key
 * being absent.
 */
using Connecter.IO;
using Connecter.Model.ItemsTypeSystem;

namespace Connecter.Model.ItemsTypeSystem
{
    //Intent: Initializes settings with some default values if they don't exist
    class ExtensionsInitializer
    {
        readonly IComponentSettingsProvider mSettingsProvider;

        public ExtensionsInitializer(IComponentSettingsProvider ettingsProvider)
        {
            mSettingsProvider = ettingsProvider;
        }

        public void Run()
        {
            if(ShouldInitialize())
            {
                InitializeOtherFileTypes();
                InitializeGLobalFileTypesList();
            }            
        }

        /// <summary>
        /// Only the active-extensions key decides; if it exists, nothing is written, even when
        /// OtherFileTypes is missing.
        /// </summary>
        private bool ShouldInitialize()
        {
            return !mSettingsProvider.Exists(ItemTypeSystemSettingsKeys.ActiveExtensions);
        }

        private void InitializeOtherFileTypes()
        {
            // A stored OtherFileTypes value is kept even when the active list is being
            // initialized.
            if (!mSettingsProvider.Exists(ItemTypeSystemSettingsKeys.OtherFileTypes))
            {
                mSettingsProvider.SetStringValue(ItemTypeSystemSettingsKeys.OtherFileTypes, ItemTypesExtensions.InitialOtherExtensions);
            }
        }

        private void InitializeGLobalFileTypesList()
        {
            if (!mSettingsProvider.Exists(ItemTypeSystemSettingsKeys.ActiveExtensions))
            {
                // The default set is stored as one string built by ToExtensionsString.
                mSettingsProvider.SetStringValue(ItemTypeSystemSettingsKeys.ActiveExtensions, ItemTypesExtensions.DefaultActiveExtensions.ToExtensionsString()); 
            }
        }
    }
}
