/*
 * Vertex buffer for the fixed-function pipeline, holding interleaved positions, normals and
 * optional texture coordinates. BufferData validates the lists, and on its first call generates
 * the buffers and fixes the index count and stride. It then interleaves the data and uploads it,
 * with any indices, inside BindFor. RenderCore enables the client arrays, points them at byte
 * offsets 0, 12 and 24 within each vertex, draws indexed or as arrays, and disables the arrays
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public class GLVertexBufferForFixedPipeline : GLVertexBufferBase
    {
        /// <summary>
        /// Set on each BufferData call; decides whether RenderCore enables and points the
        /// texture-coordinate array.
        /// </summary>
        private bool mHasTextureCoords;

        /// <summary>
        /// Creates no buffers; the first BufferData call generates them.
        /// </summary>
        public GLVertexBufferForFixedPipeline(PrimitiveType primitiveType, BufferUsageHint usage) 
            : base(primitiveType, usage)
        {
            PrimitiveType = primitiveType;
        }

        public GLVertexBufferForFixedPipeline(
            PrimitiveType primitiveType,
            BufferUsageHint usage,
            IReadOnlyList<Vector3> vertices,
            IReadOnlyList<Vector3> normals,
            IReadOnlyList<int> indices)
            : this(primitiveType, usage, vertices, normals, null, indices)
        {
            
        }

        public GLVertexBufferForFixedPipeline(
            PrimitiveType primitiveType,
            BufferUsageHint usage,
            IReadOnlyList<Vector3> vertices,
            IReadOnlyList<Vector3> normals, 
            IReadOnlyList<Vector2> textureCoords,
            IReadOnlyList<int> indices)
            : this(primitiveType, usage)
        {
            // If the upload fails, the buffers generated during BufferData are deleted before the
            // exception is rethrown, so a failed constructor does not keep them.
            try
            {
                BufferData(vertices, normals, textureCoords, indices);
            }
            catch (Exception)
            {
                DeleteBuffers();
                throw;
            }
        }

        /// <summary>
        /// An empty index array means no index buffer, and drawing then uses DrawArrays.
        /// </summary>
        public void BufferData(IReadOnlyList<Vector3> vertices, IReadOnlyList<Vector3> normals)
        {
            BufferData(vertices, normals, null, new int[0]);
        }

        public void BufferData(IReadOnlyList<Vector3> vertices, IReadOnlyList<Vector3> normals,
            IReadOnlyList<int> indices)
        {
            BufferData(vertices, normals, null, indices);
        }

        public void BufferData(IReadOnlyList<Vector3> vertices, IReadOnlyList<Vector3> normals, IReadOnlyList<Vector2> texCoords)
        {
            BufferData(vertices, normals, texCoords, new int[0]);
        }

        public void BufferData(
            IReadOnlyList<Vector3> vertices,
            IReadOnlyList<Vector3> normals, 
            IReadOnlyList<Vector2> textureCoords,
            IReadOnlyList<int> indices)
        {
            PerformValidation(vertices, normals);

            // A zero buffer ID marks the first call. Only then are the buffers generated and the
            // index count and stride set, so later calls keep the first call's stride and index
            // count.
            if (mVertexBufferID == 0) // vertex buffer not created yet
            {
                GenerateBuffers((indices != null) && indices.Any());

                mIndicesCount = indices != null ? indices.Count : 0;
                mStride = CalculateStride(textureCoords);
            }

            // Recomputed on every call, unlike mStride.
            mHasTextureCoords = textureCoords != null && textureCoords.Any();

            var data = ExtractRawData(vertices, normals, textureCoords);

            BindFor(() =>
                        {
                            BufferData(data);
                            if (HasIndices)
                            {
                                BufferIndices(indices);
                            }
                        });
        }

        /// <summary>
        /// Without texture coordinates each vertex is 6 floats, 24 bytes; with them it is 8 floats,
        /// 32 bytes.
        /// </summary>
        private int CalculateStride(IReadOnlyList<Vector2> textureCoords)
        {
            if ((textureCoords == null) || !textureCoords.Any())
            {
                return (sizeof(float) * 3) * 2; // 3 coordinates for position and normal: each sizeof(float) bytes in size 
            }

            return (sizeof(float) * 3 * 2) + (sizeof(float) * 2);
        }

        /// <summary>
        /// Interleaves per vertex as x, y, z, nx, ny, nz, then u, v when texture coordinates are
        /// given; the loops run to vertices.Count, so normals and texture coordinates need at least
        /// that many entries.
        /// </summary>
        private List<float> ExtractRawData(
            IReadOnlyList<Vector3> vertices,
            IReadOnlyList<Vector3> normals, 
            IReadOnlyList<Vector2> textureCoords)
        {
            var data = new List<float>();

            if (textureCoords != null && textureCoords.Any())
            {
                for (var i = 0; i < vertices.Count; i++)
                {
                    data.Add(vertices[i].X);
                    data.Add(vertices[i].Y);
                    data.Add(vertices[i].Z);
                    data.Add(normals[i].X);
                    data.Add(normals[i].Y);
                    data.Add(normals[i].Z);
                    data.Add(textureCoords[i].X);
                    data.Add(textureCoords[i].Y);
                }
            }
            else
            {
                for (var i = 0; i < vertices.Count; i++)
                {
                    data.Add(vertices[i].X);
                    data.Add(vertices[i].Y);
                    data.Add(vertices[i].Z);
                    data.Add(normals[i].X);
                    data.Add(normals[i].Y);
                    data.Add(normals[i].Z);
                }
            }


            return data;
        }
        /// <summary>
        /// Null lists throw ArgumentNullException from Any, and empty lists or unequal vertex and
        /// normal counts throw ArgumentException; texture coordinates are not checked.
        /// </summary>
        private void PerformValidation(IReadOnlyList<Vector3> vertices, IReadOnlyList<Vector3> normals)
        {
            if (!vertices.Any())
            {
                throw new ArgumentException("Vertices cannot be empty");
            }
            if (!normals.Any())
            {
                throw new ArgumentException("Normals cannot be empty");
            }

            if (normals.Count != vertices.Count)
            {
                throw new ArgumentException("normal should match vertices");
            }
        }

        protected override void RenderCore(PrimitiveType primitiveType)
        {
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.EnableClientState(ArrayCap.NormalArray);

            // The texture array is turned off when absent so that one left enabled elsewhere is
            // not read for this draw.
            if (mHasTextureCoords)
            {
                GL.EnableClientState(ArrayCap.TextureCoordArray);
            }
            else
            {
                GL.DisableClientState(ArrayCap.TextureCoordArray);
            }

            try
            {
                // Offsets match the interleaved layout: position at byte 0, normal at 12, texture
                // coordinate at 24.
                GL.VertexPointer(3, VertexPointerType.Float, this.mStride, 0);

                GL.NormalPointer(NormalPointerType.Float, this.mStride, sizeof(float) * 3);

                if (mHasTextureCoords)
                {
                    GL.TexCoordPointer(2, TexCoordPointerType.Float, this.mStride, sizeof(float) * 6);
                }


                // Indexed drawing reads mIndicesCount 32-bit unsigned indices from the start of
                // the index buffer; otherwise mVerticesCount vertices are drawn in order.
                if (mIndicesCount > 0)
                {
                    GL.DrawElements(primitiveType, mIndicesCount, DrawElementsType.UnsignedInt, 0);
                }
                else
                {
                    GL.DrawArrays(primitiveType, 0, mVerticesCount);
                }                
            }
            finally
            {
                // Disabling in finally turns the client arrays off even when a draw call throws,
                // so later fixed-pipeline drawing starts with them off.
                GL.DisableClientState(ArrayCap.VertexArray);
                GL.DisableClientState(ArrayCap.NormalArray);

                if (mHasTextureCoords)
                {
                    GL.DisableClientState(ArrayCap.TextureCoordArray);
                }
            }

            
        }
    }
}
