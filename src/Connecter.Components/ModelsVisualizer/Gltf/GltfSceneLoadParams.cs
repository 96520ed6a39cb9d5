/*
 * Bundles the inputs of a glTF scene load into one object whose values are fixed at construction:
 * file path, viewport, load options, vertex buffer slot layout and cancellation token. The shorter
 * constructors chain to the full one and fill in defaults.
 */
using Connecter.IO;
using System.Threading;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfSceneLoadParams
    {
        public FilePath FilePath
        {
            get;
            private set;
        }

        public Viewport Viewport
        {
            get;
            private set;
        }

        public GltfSceneLoadOptions LoadOptions
        {
            get;
            private set;
        }

        public VertexBufferSlotsConfiguration SlotsConfiguration
        {
            get;
            private set;
        }

        public CancellationToken Cancellation
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Defaults the load options to GltfSceneLoadOptions.None, then continues through the next
        /// constructor, which also supplies the slot layout.
        /// </summary>
        public GltfSceneLoadParams(
            FilePath filePath,
            Viewport viewport,           
            CancellationToken cancellation)
            : this (filePath, viewport, GltfSceneLoadOptions.None, cancellation)                                     
        {
        }

        /// <summary>
        /// Uses GltfPbrShaderAttributeLocations.SlotsConfiguration as the slot layout when none is
        /// given.
        /// </summary>
        public GltfSceneLoadParams(
            FilePath filePath,
            Viewport viewport,
            GltfSceneLoadOptions loadOptions,
            CancellationToken cancellation)
            : this(filePath, viewport, loadOptions, GltfPbrShaderAttributeLocations.SlotsConfiguration, cancellation)                
        {
        }

        /// <summary>
        /// All values are stored as given without checks; a default CancellationToken never signals
        /// cancellation.
        /// </summary>
        public GltfSceneLoadParams(
            FilePath filePath, 
            Viewport viewport,
            GltfSceneLoadOptions loadOptions,
            VertexBufferSlotsConfiguration slotsConfiguration,
            CancellationToken cancellation)
        {
            FilePath = filePath;            
            Viewport = viewport;
            LoadOptions = loadOptions;
            SlotsConfiguration = slotsConfiguration;
            Cancellation = cancellation;
        }
    }
}
