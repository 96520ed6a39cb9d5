/*
 * Immutable record of whether a model renderer supports rendering presets, and which presets it
 * offers. The constructor is private, so instances come only from WithPresets, which sets support
 * to true, or from the shared NotSupported value, which holds an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Components.ModelsVisualizer
{
    public class PresetsSetting
    {
        /// <summary>
        /// Stores the given sequence reference as is, so a lazy query passed here is evaluated
        /// whenever Presets is read.
        /// </summary>
        public static PresetsSetting WithPresets(IEnumerable<ModelRenderingPreset> presets)
        {
            return new PresetsSetting(true, presets);
        }

        public static readonly PresetsSetting NotSupported = new PresetsSetting(false, Enumerable.Empty<ModelRenderingPreset>());

        public bool SupportsPresets { get; private set; }

        public IEnumerable<ModelRenderingPreset> Presets { get; private set; }

        private PresetsSetting(bool supportsPresets, IEnumerable<ModelRenderingPreset> presets)
        {
            SupportsPresets = supportsPresets;
            Presets = presets;
        }
    }
}
