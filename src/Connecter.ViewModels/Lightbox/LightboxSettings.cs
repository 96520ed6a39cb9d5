/*
 * Holds the lightbox's transparency choice as one shared MEF instance exported under three
 * contracts, so every importer sees the same options. The constructor sets a transparent default
 * and then lets LoadSettings overwrite it from the JSON stored under LightboxSettingID. Writing
 * UseTransparency swaps the options and saves the bool straight away.
 */
using Connecter.Composition;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Components.Lightbox;
using System.ComponentModel.Composition;

namespace Connecter.ViewModels.Lightbox
{
    [Export(typeof(ILightboxSettings))]
    [Export(typeof(IObjectWithSettings))]
    [Export(typeof(LightboxSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LightboxSettings : IObjectWithSettings, ILightboxSettings
    {
        /// <summary>
        /// Key used by both LoadSettings and SaveSettings; a saved choice is only read back if both
        /// use the same key.
        /// </summary>
        private const ushort LightboxSettingID = 65;

        private readonly ISettingsManager mSettingsManager;

        public ImageGenerationOptions ImageGenerationOptions { get; private set; }
        public bool UseTransparency
        {
            // Derived rather than stored: any transparency option other than the solid-colour one
            // counts as transparent.
            get => ImageGenerationOptions.TransparencyOptions != ImageTransparencyOptions.UseSolidColorBackground;
            private set
            {
                // Replaces the whole options object with one of the two presets and then saves, so
                // the stored bool and the in-memory options change together.
                ImageGenerationOptions = value == true ? ImageGenerationOptions.UseTransparentBackgound : ImageGenerationOptions.UseSolidColorBackground;
                SaveSettings(value);
            }
        }

        [ImportingConstructor]
        public LightboxSettings(ISettingsManager settingsManager)
        {
            mSettingsManager = settingsManager;
            // Default that stays in effect when nothing has been stored yet.
            ImageGenerationOptions = ImageGenerationOptions.UseTransparentBackgound;
            LoadSettings();
        }

        private void LoadSettings()
        {
            // A null result (no stored value) leaves the transparent default from the constructor
            // in place.
            var settings = mSettingsManager.TryGetSettingValueJSON<LightboxSettingsDTO>(LightboxSettingID, null);
            if (settings != null)
            {
                ImageGenerationOptions = settings.UseTransparency == true ? ImageGenerationOptions.UseTransparentBackgound : ImageGenerationOptions.UseSolidColorBackground;
            }
        }

        private void SaveSettings(bool useTransparency)
        {
            var dto = new LightboxSettingsDTO()
            {
                UseTransparency = useTransparency,
            };
            mSettingsManager.SetSettingValueJSON(LightboxSettingID, dto);
        }
    }

    internal class LightboxSettingsDTO
    {
        public bool UseTransparency { get; set; }
    }
}
