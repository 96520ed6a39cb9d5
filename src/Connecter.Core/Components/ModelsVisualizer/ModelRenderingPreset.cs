using System.Collections.Immutable;

namespace Connecter.Components.ModelsVisualizer {
    /// <summary>
    /// Object implementing a rendering preset for a model
    /// </summary>
    public class ModelRenderingPreset {
        /// <summary>
        /// Gets the name of that preset
        /// </summary>
        public string Name { get; private set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the preset</param>
        public ModelRenderingPreset(string name) {
            // The name is stored exactly as passed, with no check for null or empty, and the
            // private setter keeps it fixed once the preset is constructed.
            Name = name;
        }

        /// <summary>
        /// Gets the default preset
        /// </summary>
        public static readonly ModelRenderingPreset Default = new ModelRenderingPreset("Default");
    }
}
