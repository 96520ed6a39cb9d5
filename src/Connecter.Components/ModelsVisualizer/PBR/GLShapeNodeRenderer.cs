/*
 * Draws one PBR shape node with a shared shader program. Each Render call sets the node's material
 * and its model-to-world matrix on the program, then draws the shape's vertex buffer.
 */
using Sybelio.OpenGL.Shapes;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal class GLShapeNodeRenderer : ISceneNodeRenderer
    {
        private readonly PBRSceneGLShapeNode mNode;
        private readonly ICommonShaderProgram mCommonShaderProgram;

        public string ID { get; private set; }

        public GLShapeNodeRenderer(string id, PBRSceneGLShapeNode node, ICommonShaderProgram commonShaderProgram)
        {
            ID = id;
            mNode = node;
            mCommonShaderProgram = commonShaderProgram;
        }

        public void Render(SceneContext sceneContext, int timeValue, SceneRenderOptions sceneRenderOptions)
        {
            // The material and matrix must be set before the draw call, or the shape is drawn with
            // another node's state.
            mCommonShaderProgram.SetMaterial(mNode.Material);
            mCommonShaderProgram.SetModelToWorldMatrix(mNode.LocalToWorldMatrix);
            mNode.Shape.VertexBuffer.Render();            
        }

        /// <summary>
        /// Frees nothing; the shape is disposed through its node.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
