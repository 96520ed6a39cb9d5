/*
 * Draws one mesh whose vertex positions and normals are recomputed on the CPU for each animation
 * time and re-uploaded to a GPU vertex buffer. Update must run before Render: the first Update
 * builds the buffer and picks how the vertex data is packed, and later Updates only refill it.
 * Vertices tied to bones are blended from their weighted bone matrices. Other vertices share one
 * parent transform looked up for the animation and time. Render then draws that buffer either as a
 * solid-color wireframe or with Phong shading.
 */
using Assimp;
using Sybelio.OpenGL;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal class AnimationMeshRenderer : IMeshRenderer
    {
        public AnimationMeshRenderer(
            ShaderProgramsManager shaderProgramsManager, IModelRenderingSettings modelRenderingSettings, ActorMesh mesh, Animation animation)
        {
            mActorMesh = mesh;
            mAnimation = animation;
            mShaderProgramsManager = shaderProgramsManager;
            mModelRenderingSettings = modelRenderingSettings;
        }

        #region IMeshRenderer

        public MeshRendererType Type => MeshRendererType.Animation;

        /// <summary>
        /// Nothing is set up here; the vertex buffer is created lazily on the first Update, once
        /// there is transformed geometry to fill it.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Each call rebuilds both lists from the mesh's vertices, so the buffer always holds this
        /// frame's geometry and never mixes in data from an earlier frame.
        /// </summary>
        public void Update(int timeValue)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            TransformForCurrentFrame(mAnimation, timeValue, ref vertices, ref normals);
            if (null == _VertexBuffer)
            {
                CreateVertexBuffer(vertices, normals);
            }
            else
            {
                // Reuses the packer chosen in CreateVertexBuffer, so the re-uploaded data keeps
                // the same slot layout the buffer was created with.
                _VertexBuffer.BufferRawData(_GenerateRawData(vertices, normals));
            }
        }

        /// <summary>
        /// The model matrix is Identity because TransformForCurrentFrame has already moved vertices
        /// and normals into world space.
        /// </summary>
        public void Render(SceneContext sceneContext, int timeValue)
        {
            if (mModelRenderingSettings.ShadingMode() == ShadingMode.Wireframe)
            {
                mShaderProgramsManager.RenderWithSolidColorShader(
                    sceneContext, _VertexBuffer, mModelRenderingSettings.WireframeColor().ToOpenTKColor(), Matrix4.Identity);
            }
            else
            {
                mShaderProgramsManager.RenderWithPhongShader(
                    sceneContext, _VertexBuffer, mActorMesh.Material, Matrix4.Identity, mModelRenderingSettings.ShadingMode() == ShadingMode.Flat, mActorMesh.HasTexCoords);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Slot locations are fixed as 0 for positions, 1 for normals and 2 for texture
        /// coordinates. The buffer is DynamicDraw because Update re-uploads it on every later
        /// frame.
        /// </summary>
        private void CreateVertexBuffer(List<Vector3> vertices, List<Vector3> normals)
        {
            GLVertexBufferSlot[] bufferSlots = null;
            if (mActorMesh.TextureCoords.Any())
            {
                bufferSlots =
                    new GLVertexBufferSlot[]{GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, 0, vertices),
                          GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, 1, normals),
                          GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, 2, mActorMesh.TextureCoords)};
                // The packer must match the slots declared here; with texture coordinates each
                // vertex takes 8 floats instead of 6.
                _GenerateRawData = GenerateRawDataWithTexCoords;
            }
            else
            {
                bufferSlots = new[]{GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, 0, vertices),
                                    GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, 1, normals)};
                _GenerateRawData = GenerateRawDataWithoutTexCoords;
            }
            _VertexBuffer = new GLVertexBuffer(mActorMesh.PrimitiveType, BufferUsageHint.DynamicDraw, mActorMesh.Indices, bufferSlots);
        }

        private void GetGeometryWithoutAnimation(out List<Vector3> vertices, out List<Vector3> normals)
        {
            vertices = mActorMesh.Vertices.Select(v => GeometryNode.LocalToWorldMatrix.Transform(v.Position)).ToList();
            normals = mActorMesh.Vertices.Select(v => GeometryNode.LocalToWorldMatrix.TransformDirectionOnly(mActorMesh.Normals[v.Index])).ToList();
        }

        /// <summary>
        /// Results are appended in the order of mActorMesh.Vertices, so entry i lines up with mesh
        /// index data and with TextureCoords[i] when the data is packed.
        /// </summary>
        private void TransformForCurrentFrame(Animation animation, int timeValue, ref List<Vector3> vertices, ref List<Vector3> normals)
        {
            // Identity marks the parent transform as not yet looked up; it is resolved at the
            // first vertex without bones and then shared by later ones.
            var parentTransform = Matrix4.Identity;
            foreach (var vertex in mActorMesh.Vertices)
            {
                Vector3 vertexPosition = vertex.Position;
                Vector3 vertexNormal = mActorMesh.Normals[vertex.Index];
                // calculate transforms if vertex has bones associated
                if (vertex.HasBones)
                {
                    // new Matrix4() is all zeros, so the result is just the weighted sum: two
                    // bones weighted 0.5 each give the average of their offset-times-world
                    // matrices.
                    var transformMatrix = new Matrix4();
                    foreach (var weight in vertex.Bones)
                    {
                        var boneNode = weight.BoneNode;
                        transformMatrix += weight.OffsetMatrix * boneNode.LocalToWorldMatrix * weight.Weight;
                    }
                    vertexPosition = transformMatrix.Transform(vertexPosition);
                    // Normals take only the direction part of the blended matrix, so the bone
                    // translation does not move them.
                    vertexNormal = transformMatrix.TransformDirectionOnly(vertexNormal);
                }
                else
                {
                    if (Matrix4.Identity == parentTransform)
                    {
                        // Looks up the scene node's parent transform for this animation and time;
                        // when none is found, the node's own LocalToWorldMatrix is used.
                        var foundParentTransform = TickTransformationManager.GetParentTransformationMatrix(animation, timeValue, GeometryNode.SceneNode, out parentTransform);
                        if (!foundParentTransform)
                        {
                            parentTransform = GeometryNode.LocalToWorldMatrix;
                        }
                    }
                    vertexPosition = parentTransform.Transform(vertex.Position);
                    vertexNormal = parentTransform.TransformDirectionOnly(vertexNormal);
                }
                vertices.Add(vertexPosition);
                normals.Add(vertexNormal);
            }
        }

        private float[] GenerateRawDataWithTexCoords(List<Vector3> vertices, List<Vector3> normals)
        {
            // The layout is interleaved per vertex as position XYZ, normal XYZ, texture UV, so
            // vertex i starts at float 8*i, for example vertex 2 starts at index 16.
            var rawData = new float[3 * 4 * vertices.Count + 3 * 4 * vertices.Count + 2 * 4 * vertices.Count];
            var rawDataIndex = 0;
            for (var i = 0; i < vertices.Count; i++)
            {
                var vertex = vertices[i];
                var normal = normals[i];
                var texCoord = mActorMesh.TextureCoords[i];
                rawData[rawDataIndex++] = vertex.X;
                rawData[rawDataIndex++] = vertex.Y;
                rawData[rawDataIndex++] = vertex.Z;
                rawData[rawDataIndex++] = normal.X;
                rawData[rawDataIndex++] = normal.Y;
                rawData[rawDataIndex++] = normal.Z;
                rawData[rawDataIndex++] = texCoord.X;
                rawData[rawDataIndex++] = texCoord.Y;
            }
            return rawData;
        }

        /// <summary>
        /// Same interleaving as the textured packer without UV: vertex i starts at float 6*i.
        /// </summary>
        private float[] GenerateRawDataWithoutTexCoords(List<Vector3> vertices, List<Vector3> normals)
        {
            var rawData = new float[3 * 4 * vertices.Count + 3 * 4 * vertices.Count];
            var rawDataIndex = 0;
            for (var i = 0; i < vertices.Count; i++)
            {
                var vertex = vertices[i];
                var normal = normals[i];
                rawData[rawDataIndex++] = vertex.X;
                rawData[rawDataIndex++] = vertex.Y;
                rawData[rawDataIndex++] = vertex.Z;
                rawData[rawDataIndex++] = normal.X;
                rawData[rawDataIndex++] = normal.Y;
                rawData[rawDataIndex++] = normal.Z;
            }
            return rawData;
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// _VertexBuffer is still null when Update never ran, so there may be nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (null != _VertexBuffer)
            {
                _VertexBuffer.Dispose();
            }
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private properties

        private GeometryNode GeometryNode => mActorMesh.GeometryNode;

        #endregion

        #region Fields

        private GLVertexBuffer _VertexBuffer;
        private ShaderProgramsManager mShaderProgramsManager;
        private readonly IModelRenderingSettings mModelRenderingSettings;
        private readonly Animation mAnimation;
        private readonly ActorMesh mActorMesh;
        /// <summary>
        /// Null until the first Update runs CreateVertexBuffer, which assigns one of the two
        /// packers.
        /// </summary>
        private Func<List<Vector3>, List<Vector3>, float[]> _GenerateRawData;

        #endregion
    }
}
