/*
 * Produces world-space geometry for one mesh at a given animation time and draws it through a
 * shader programs manager. Update rebuilds positions and normals for every vertex. It either
 * blends the matrices of the vertex's bones or applies one parent transformation. It then uploads
 * the result to a vertex buffer that it creates on its first call. The buffer's slot layout and
 * the matching raw-data packer are fixed when the buffer is created, depending on whether the mesh
 * has texture coordinates. Initialize must run before Render, and Render draws whatever the last
 * Update uploaded.
 */
using Assimp;

using Sybelio.OpenGL;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer
{
    internal class AnimationMeshRenderer : IMeshRenderer, IDisposable
    {
        #region fields

        /// <summary>
        /// Null until the first Update; later updates refill this same buffer instead of creating a
        /// new one.
        /// </summary>
        private GLVertexBuffer mVertexBuffer;
        private ShaderProgramsManager mShaderProgramsManager;
        private readonly ActorMesh mActorMesh;
        private readonly Animation mAnimation;
        /// <summary>
        /// Packer picked in CreateVertexBuffer so that every later upload uses the same interleaved
        /// layout as the buffer's slots.
        /// </summary>
        private Func<List<Vector3>, List<Vector3>, Single[]> mGenerateRawData;

        #endregion fields

        #region properties

        private Mesh Mesh
        {
            get
            {
                return this.mActorMesh.Mesh;
            }
        }

        private GeometryNode GeometryNode
        {
            get
            {
                return this.mActorMesh.GeometryNode;
            }
        }

        #endregion properties

        #region constructor

        public AnimationMeshRenderer(ActorMesh mesh, Animation animation)
        {
            this.mActorMesh = mesh;
            this.mAnimation = animation;
        }

        #endregion constructor

        #region public methods

        /// <summary>
        /// Only stores the manager; Render calls into it, so this has to run before the first
        /// Render.
        /// </summary>
        public void Initialize(ShaderProgramsManager shaderProgramsManager)
        {
            mShaderProgramsManager = shaderProgramsManager;
        }

        public void Update(Int32 timeValue)
        {
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();

            // Both lists are filled in mesh vertex order, so entry i belongs to vertex i and lines
            // up with the mesh's indices.
            TransformForCurrentFrame(this.mAnimation, timeValue, ref vertices, ref normals);
            if (this.mVertexBuffer == null)
            {
                CreateVertexBuffer(vertices, normals);
            }
            else
            {
                this.mVertexBuffer.BufferRawData(this.mGenerateRawData(vertices, normals));
            }
        }

        /// <summary>
        /// With texture coordinates the slots are positions at 0, normals at 1 and texture
        /// coordinates at 2; without them only the first two exist. The packer stored here must
        /// produce data in that same slot order.
        /// </summary>
        private void CreateVertexBuffer(List<Vector3> vertices, List<Vector3> normals)
        {
            GLVertexBufferSlot[] bufferSlots = null;

            if (mActorMesh.TextureCoords.Any())
            {
                bufferSlots = new GLVertexBufferSlot[]{
                    GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, 0, vertices),
                    GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, 1, normals),
                    GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, 2, this.mActorMesh.TextureCoords)
                    };

                mGenerateRawData = this.GenerateRawDataWithTexCoords;
            }
            else
            {
                bufferSlots = new GLVertexBufferSlot[]{
                    GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, 0, vertices),
                    GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, 1, normals)};

                mGenerateRawData = this.GenerateRawDataWithoutTexCoords;
            }

            this.mVertexBuffer = new GLVertexBuffer(this.mActorMesh.Mode, this.mActorMesh.Indices, bufferSlots);
        }

        /// <summary>
        /// Vertices were already moved to world space in Update, so both shaders get an identity
        /// model matrix. Wireframe mode draws in the settings' solid wireframe color. Any other
        /// mode uses the Phong shader with the mesh material, and the last argument switches on
        /// Blinn-Phong when that mode is selected.
        /// </summary>
        public void Render(IModelRenderingSettings renderingSettings, SceneContext sceneContext, Int32 timeValue)
        {
            if(renderingSettings.ShadingMode == ShadingMode.Wireframe)
            {
                mShaderProgramsManager.RenderWithSolidColorShader(sceneContext, this.mVertexBuffer, renderingSettings.WireframeColor.ToOpenTKColor(), Matrix4.Identity);
            }
            else
            {
                mShaderProgramsManager.RenderWithPhongShader(sceneContext, this.mVertexBuffer, this.mActorMesh.Material, Matrix4.Identity, renderingSettings.ShadingMode == ShadingMode.BlinnPhong);
            }
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Transforms rest-pose positions and normals by the geometry node's local-to-world matrix
        /// alone. Normals are looked up by each vertex's Index and transformed as directions, so
        /// translation does not move them.
        /// </summary>
        private void GetGeometryWithoutAnimation(out List<Vector3> vertices, out List<Vector3> normals)
        {
            vertices = this.mActorMesh.Vertices.Select(v => this.GeometryNode.LocalToWorldMatrix.Transform(v.Position)).ToList();
            normals = this.mActorMesh.Vertices.Select(v => this.GeometryNode.LocalToWorldMatrix.TransformDirectionOnly(this.mActorMesh.Normals[v.Index])).ToList();
        }

        private void TransformForCurrentFrame(Animation animation, Int32 timeValue, ref List<Vector3> vertices, ref List<Vector3> normals)
        {
            // Identity here means "not looked up yet". The parent transformation is fetched on the
            // first vertex without bones and reused for the rest. If the fetched matrix itself
            // equals identity, the lookup runs again for the next such vertex.
            Matrix4 parentSceneNodeMatrix = Matrix4.Identity;

            foreach (var vertex in this.mActorMesh.Vertices)
            {
                Vector3 position = vertex.Position;
                Vector3 normal = this.mActorMesh.Normals[vertex.Index];

                if (vertex.HasBones)
                {
                    // A default Matrix4 is all zeros, so the sum below holds only the weighted
                    // bones. Example: two bones with weights 0.25 and 0.75 give 0.25 × (offset1 ×
                    // world1) + 0.75 × (offset2 × world2).
                    Matrix4 boneTransformationMatrix = new Matrix4();

                    foreach (var bone in vertex.Bones)
                    {
                        var boneNode = bone.BoneNode;

                        // The offset matrix takes the vertex into the bone's space, and the bone
                        // node's local-to-world matrix takes it back out to world space.
                        boneTransformationMatrix += (bone.OffsetMatrix * boneNode.LocalToWorldMatrix) * bone.Weight;
                    }

                    position = boneTransformationMatrix.Transform(position);
                    // Direction-only transform, so the blended translation is not applied to the
                    // normal.
                    normal = boneTransformationMatrix.TransformDirectionOnly(normal);
                }
                else
                {
                    if (parentSceneNodeMatrix == Matrix4.Identity)
                    {
                        // Asks for the animated parent transformation at timeValue; if none is
                        // found, the geometry node's own local-to-world matrix is used instead.
                        Boolean transformationFound = TickTransformationManager.GetParentTransformationMatrix(animation, timeValue, this.GeometryNode.SceneNode, out parentSceneNodeMatrix);
                        
                        if(!transformationFound)
                        {
                            parentSceneNodeMatrix = this.GeometryNode.LocalToWorldMatrix;
                        }
                    }

                    position = parentSceneNodeMatrix.Transform(vertex.Position);
                    normal = parentSceneNodeMatrix.TransformDirectionOnly(normal);
                }

                vertices.Add(position);
                normals.Add(normal);
            }
        }

        /// <summary>
        /// Interleaves eight floats per vertex in slot order: x, y, z, then normal x, y, z, then
        /// texture u, v. Vertex 2, for example, starts at float 16. Texture coordinates are read
        /// with the same index i, so the mesh needs at least one per vertex.
        /// </summary>
        private Single[] GenerateRawDataWithTexCoords(List<Vector3> vertices, List<Vector3> normals)
        {
            Single[] buffer = new Single[vertices.Count * 8 * 4];
            Int32 arrayIndex = 0;

            for (var i = 0; i < vertices.Count; i++)
            {
                Vector3 vertex = vertices[i];
                Vector3 normal = normals[i];
                Vector2 textureCoord = this.mActorMesh.TextureCoords[i];

                buffer[arrayIndex++] = vertex.X;
                buffer[arrayIndex++] = vertex.Y;
                buffer[arrayIndex++] = vertex.Z;

                buffer[arrayIndex++] = normal.X;
                buffer[arrayIndex++] = normal.Y;
                buffer[arrayIndex++] = normal.Z;

                buffer[arrayIndex++] = textureCoord.X;
                buffer[arrayIndex++] = textureCoord.Y;
            }

            return buffer;
        }

        /// <summary>
        /// Same interleaving with six floats per vertex, position then normal, so vertex 2 starts
        /// at float 12.
        /// </summary>
        private Single[] GenerateRawDataWithoutTexCoords(List<Vector3> vertices, List<Vector3> normals)
        {
            Single[] buffer = new Single[vertices.Count * 6 * 4];
            Int32 arrayIndex = 0;

            for (var i = 0; i < vertices.Count; i++)
            {
                Vector3 vertex = vertices[i];
                Vector3 normal = normals[i];

                buffer[arrayIndex++] = vertex.X;
                buffer[arrayIndex++] = vertex.Y;
                buffer[arrayIndex++] = vertex.Z;

                buffer[arrayIndex++] = normal.X;
                buffer[arrayIndex++] = normal.Y;
                buffer[arrayIndex++] = normal.Z;
            }

            return buffer;
        }

        #endregion private methods

        #region IDisposable

        /// <summary>
        /// The buffer exists only after the first Update, hence the null check.
        /// </summary>
        public void Dispose()
        {
            if(this.mVertexBuffer != null)
            {
                this.mVertexBuffer.Dispose();
            }
        }

        #endregion IDisposable
    }
}
