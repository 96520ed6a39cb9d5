using Connecter.IO;
using Sybelio.Graphics;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    /// <summary>
    /// Provides the parameters to execute the action <see cref="LoadSceneFromExternalGeometryAction"/>
    /// </summary>
    internal class LoadSceneFromExternalGeometryActionParms
    {
        #region Constructors public
        /// <summary>
        /// material may be null, and then Execute keeps the loaded materials.
        /// </summary>
        public LoadSceneFromExternalGeometryActionParms(
            FilePath geometryFilePath,
            IGLPbrMaterial material,
            Viewport viewport,
            VertexBufferSlotsConfiguration slotsConfiguration)
        {
            this.GeometryFilePath = geometryFilePath;
            this.Material = material;
            this.Viewport = viewport;
            this.SlotsConfiguration = slotsConfiguration;
        }

        #endregion //Constructors public

        #region Instance Properties
        /// <summary>
        /// Gets the mesh file path
        /// </summary>
        public FilePath GeometryFilePath { get; private set; }
       
        /// <summary>
        /// Gets the material to be assigned to the loaded scene
        /// </summary>
        public IGLPbrMaterial Material { get; private set; }

        /// <summary>
        /// Gets the <see cref="Viewport"/> of the current scene
        /// </summary>
        public Viewport Viewport { get; private set; }      

        /// <summary>
        /// Gets the slot configurations to be applied by the scene
        /// </summary>
        public VertexBufferSlotsConfiguration SlotsConfiguration { get; private set; }
        #endregion //Instance Properties
    }
}
