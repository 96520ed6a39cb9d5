using System;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    /// <summary>
    /// A renderer class for rendering a <see cref="GeometryNode"/>
    /// </summary>
    /// <seealso cref="Connecter.Components.ModelsVisualizer.ISceneNodeRenderer" />
    /// <seealso cref="System.IDisposable" />
    internal class GeometryNodeSceneRenderer : ISceneNodeRenderer, IDisposable
    {
        /// <summary>Gets or sets the ID.</summary>
        /// <value>The ID.</value>
        public string ID { get; private set; }

        private readonly GeometryNode mGeometryNode;

        public GeometryNodeSceneRenderer(GeometryNode geometryNode)
        {
            mGeometryNode = geometryNode;
        }

        /// <summary>
        /// Only this node's own meshes are drawn. Child nodes are not visited here.
        /// </summary>
        public void Render(SceneContext sceneContext, int timeValue, SceneRenderOptions sceneRenderOptions)
        {
            foreach (var mesh in mGeometryNode.Meshes) {
                if (ShouldRenderMesh(mesh, sceneRenderOptions)) {
                    mesh.ActiveRenderer.Render(sceneContext, timeValue);
                }
            }
        }

        /// <summary>
        /// Checks whether the given mesh should be rendered, based on the given render settings.
        /// </summary>
        private bool ShouldRenderMesh(ActorMesh mesh, SceneRenderOptions sceneRenderOptions)
        {
            switch (sceneRenderOptions) {
                case SceneRenderOptions.None:
                    return true;
                case SceneRenderOptions.OpaqueOnly:
                    // Opacity of exactly 1 or more counts as opaque and anything below as
                    // transparent, so every mesh lands in exactly one of the two passes.
                    return AdditionalGLMaterialParamters.GetOpacity(mesh.Material) >= 1f;
                case SceneRenderOptions.TransparentOnly:
                    return AdditionalGLMaterialParamters.GetOpacity(mesh.Material) < 1f;
                default:
                    // An unrecognised option value draws nothing.
                    return false;
            }
        }

        public void Dispose()
        {
        }
    }
}
