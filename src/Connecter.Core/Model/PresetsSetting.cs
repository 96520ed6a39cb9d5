using Connecter.Components.ModelsVisualizer;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
    /// <summary>Contains information about component's support for configuration presets settings.</summary>
    public class PresetsSetting
    {
        /// <summary>Gets the information for a component that doesn't support presets.</summary>
        public static readonly PresetsSetting NotSupported = new PresetsSetting(false, Enumerable.Empty<ModelRenderingPreset>());

        /// <summary>Create value for a component that supports presets.</summary>
        /// <param name="presets">Presets.</param>
        public static PresetsSetting WithPresets(IEnumerable<ModelRenderingPreset> presets)
        {
            // The presets are stored as passed and are not copied.
            return new PresetsSetting(true, presets);
        }

        /// <summary>Gets a value indicating whether the component supports presets.</summary>
        public bool SupportsPresets { get; private set; }

        /// <summary>Gets the presets.</summary>
        /// <remarks>Only available when <see cref="SupportsPresets"/> is <c>true</c>.</remarks>
        public IEnumerable<ModelRenderingPreset> Presets { get; private set; }

        /// <summary>Creates instance of <see cref="PresetsSetting"/> class.</summary>
        private PresetsSetting(bool supportsPresets, IEnumerable<ModelRenderingPreset> presets)
        {
            // This constructor is private, so NotSupported and WithPresets are the only ways to
            // create an instance.
            SupportsPresets = supportsPresets;
            Presets = presets;
        }
    }
}
