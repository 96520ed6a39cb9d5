/*
 * Draws one ActorMesh without skinning. Initialize uploads the mesh's positions, normals and, when
 * present, texture coordinates into a single static vertex buffer. Render draws that buffer with
 * the mesh's local-to-world matrix. Initialize must run before Render, because Render uses the
 * buffer and shader manager that Initialize stores. Update does nothing, since the uploaded
 * geometry never changes.
 */
using System;
using System.Linq;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Connecter.Components.ModelsVisualizer
{
    internal class GeometryOnlyMeshRenderer : IMeshRenderer, IDisposable
    {
        private Assimp.Mesh Mesh { get { return mActorMesh.Mesh; } }

        private GLVertexBuffer mVertexBuffer;
        private ShaderProgramsManager mShaderProgramsManager;
        private readonly ActorMesh mActorMesh;

        public GeometryOnlyMeshRenderer(ActorMesh actorMesh)
        {
            mActorMesh = actorMesh;
        }

        public void Initialize(ShaderProgramsManager shaderProgramsManager)
        {
            mShaderProgramsManager = shaderProgramsManager;
            // StaticDraw fits because the buffer is filled once and never rewritten; the indices
            // and primitive mode come from the ActorMesh.
            mVertexBuffer = new GLVertexBuffer(mActorMesh.Mode, BufferUsageHint.StaticDraw, mActorMesh.Indices, CreateSlots());
        }

        public void Update(int timeValue)
        {

        }

        public void Render(IModelRenderingSettings renderingSettings, SceneContext sceneContext, int timeValue)
        {
            // Wireframe draws in a flat colour taken from the settings. Every other shading mode
            // goes through the Phong shader, with the last argument true only for Shaded.
            if (renderingSettings.ShadingMode == ShadingMode.Wireframe)
            {
                mShaderProgramsManager.RenderWithSolidColorShader(sceneContext, mVertexBuffer, renderingSettings.WireframeColor.ToOpenTKColor(), mActorMesh.GeometryNode.LocalToWorldMatrix);
            }
            else
            {
                mShaderProgramsManager.RenderWithPhongShader(sceneContext, mVertexBuffer, mActorMesh.Material, mActorMesh.GeometryNode.LocalToWorldMatrix, renderingSettings.ShadingMode == ShadingMode.Shaded);
            }
        }

        private GLVertexBufferSlot[] CreateSlots()
        {
            // Only vertex positions are taken, so any bone weights on the vertices play no part
            // here.
            var verticesArray = mActorMesh.Vertices.Select(v => v.Position).ToArray();
            var normalsArray = mActorMesh.Normals;

            // A third slot for texture coordinates is added only when the mesh has any, so
            // untextured meshes upload just positions and normals.
            if (mActorMesh.TextureCoords.Any())
            {
                return new[]
                {
                    GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, GLVertexBufferSlotIndices.VerticesPositionIndex, verticesArray),
                    GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, GLVertexBufferSlotIndices.NormalVectorsIndex, normalsArray),
                    GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, GLVertexBufferSlotIndices.TextureCoordinatesIndex, mActorMesh.TextureCoords),
                };
            }

            return new[]
            {
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, GLVertexBufferSlotIndices.VerticesPositionIndex, verticesArray),
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, GLVertexBufferSlotIndices.NormalVectorsIndex, normalsArray),
            };
        }

        public void Dispose()
        {
            // Null-conditional, so disposing before Initialize does nothing.
            mVertexBuffer?.Dispose();
        }
    }
}
