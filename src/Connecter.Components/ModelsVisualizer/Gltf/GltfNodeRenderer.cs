/*
 * Draws one glTF scene node by walking its mesh chunks. For each chunk it adjusts OpenGL state
 * from the chunk's material, uploads the material, node transform and texture-coordinate flag to a
 * shared shader program, and then draws the chunk's vertex buffer. Render does nothing for nodes
 * without a mesh and ignores its scene, time and option arguments. The shader program is never
 * activated or disposed here, so activating it and setting the camera are left to the caller.
 */
using Sybelio.Graphics;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfNodeRenderer : ISceneNodeRenderer, IDisposable
    {
        readonly GltfNode mNode;        
        readonly ICommonShaderProgram mShaderProgram;

        public string ID { get; private set; }

        public GltfNodeRenderer(string id, GltfNode node, ICommonShaderProgram shaderProgram)
        {
            ID = id;
            mNode = node;            
            mShaderProgram = shaderProgram;
        }

        public void Render(SceneContext sceneContext, int timeValue, SceneRenderOptions sceneRenderOptions)
        {
            if (mNode.HasMesh)
            {
                RenderMesh();
            }
        }

        private void RenderMesh()
        {
            foreach (var chunk in mNode.Mesh.Chunks)
            {
                var material = chunk.Material;

                // Order matters: state is set before the draw and alpha-to-coverage is switched
                // back off after it, so one chunk's blend mode does not carry into the next chunk
                // or other nodes; culling needs no restore because it is chosen on every call.
                SetOpenGLStateForMaterial(material);
                RenderChunk(chunk);
                RestoreOpenGLState(material);
            }
        }

        private void SetOpenGLStateForMaterial(IMaterial material)
        {
            if(material.HasBlendAlphaMode())
            {
                GL.Enable(EnableCap.SampleAlphaToCoverage);
            }

            if (material.IsDoubleSided())
            {
                GL.Disable(EnableCap.CullFace);
            }
            else
            {
                GL.Enable(EnableCap.CullFace);
                GL.CullFace(CullFaceMode.Back);
            }
        }

        private void RestoreOpenGLState(IMaterial material)
        {
            if (material.HasBlendAlphaMode())
            {
                GL.Disable(EnableCap.SampleAlphaToCoverage);
            }
        }

        private void RenderChunk(GltfMeshChunk meshChunk)
        {
            mShaderProgram.SetMaterial(meshChunk.Material);
            mShaderProgram.SetModelToWorldMatrix(mNode.LocalToWorldMatrix);
            mShaderProgram.SetHasTexCoords(meshChunk.HasTexCoords);

            meshChunk.VertexBuffer.Render();
        }

        public void Dispose()
        {            
        }        
    }
}
