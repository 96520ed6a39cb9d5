using System;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer._3MF
{
  

    /// <summary>
    /// ISceneNodeRenderer implementation that renders the meshes contained inside a 3mf node.
    /// </summary>
    internal class _3mfNodeRenderer : ISceneNodeRenderer
    {
        #region Fields

        /// <summary>
        /// The node and the shader program are only borrowed: Dispose releases neither of them.
        /// </summary>
        private readonly _3mfNode mNode;
        private readonly PhongShaderProgram mShaderProgram;

        /// <summary>
        /// Gets the renderer id
        /// </summary>
        public string ID { get; private set; }

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="_3mfNodeRenderer" /> class.
        /// </summary>
        /// <param name="id">The renderer id</param>
        /// <param name="node">The rendered node.</param>
        /// <param name="shaderProgram">The shader program.</param>
        public _3mfNodeRenderer(string id, _3mfNode node, PhongShaderProgram shaderProgram)
        {
            ID = id;
            mNode = node;
            mShaderProgram = shaderProgram;
        }

        #endregion Constructors

        #region Methods

        #region ISceneNodeRenderer Implementation

        /// <summary>
        /// Renders the associated node with the current shader program.
        /// </summary>
        /// <param name="sceneContext">The current scene context.</param>
        /// <param name="timeValue">The animation time value</param>
        /// <param name="sceneRenderOptions">The scene render options</param>
        public void Render(SceneContext sceneContext, int timeValue, SceneRenderOptions sceneRenderOptions)
        {
            foreach (_3mfMesh mesh in mNode.Meshes)
                RenderMesh(sceneContext, mesh);
        }

        #endregion ISceneNodeRenderer Implementation

        #region Utility Methods

        /// <summary>
        /// All shader state is set again for each part, because parts can differ in material and in
        /// whether they carry vertex colours.
        /// </summary>
        private void RenderMesh(SceneContext sceneContext, _3mfMesh mesh)
        {
            foreach (_3mfMeshPart part in mesh.Parts)
            {
                // This renderer always draws with flat shading, whatever the global shade model
                // is.
                mShaderProgram.SetUseFlatShading(true);
                // The third argument is true only when the part has at least one colour; an empty
                // Colors list passes false.
                mShaderProgram.SetMaterial(part.Material,false,part.Colors.Any());
                mShaderProgram.SetLight(sceneContext.ActiveLight);
                mShaderProgram.SetCamera(sceneContext.ActiveCamera);
                // The model matrix is the node's full ancestor chain, so moving any parent also
                // moves these meshes.
                mShaderProgram.SetModelToWorldMatrix(mNode.LocalToWorldMatrix);
                part.VertexBuffer.Render();
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
        #endregion Utility Methods

        #endregion Methods
    }
}
