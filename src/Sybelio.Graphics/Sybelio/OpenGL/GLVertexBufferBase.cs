using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    /// <summary>
    /// Owns a vertex array object, its vertex buffer and an optional element (index) buffer.
    /// Derived buffers fill them inside BindFor and choose how a draw is issued.
    /// </summary>
    public abstract class GLVertexBufferBase : IGLVertexBuffer
    {
        protected int mVertexArrayID;
        protected int mVertexBufferID;
        protected int mIndexBufferID;
        protected int mVerticesCount;
        protected int mIndicesCount;
        /// <summary>
        /// Bytes per vertex in the interleaved data.
        /// </summary>
        protected int mStride;

        public PrimitiveType PrimitiveType { get; protected set; }

        public BufferUsageHint Usage { get; private set; }

        protected bool HasIndices { get { return mIndexBufferID != 0 && mIndicesCount > 0; } }

        protected GLVertexBufferBase(PrimitiveType primitiveType, BufferUsageHint usage)
        {
            PrimitiveType = primitiveType;
            Usage = usage;
        }

        protected GLVertexBufferBase(PrimitiveType primitiveType, BufferUsageHint usage, int stride)
            : this(primitiveType, usage)
        {
            mStride = stride;
        }

        public void Render()
        {
            Render(PrimitiveType);
        }

        public void Render(PrimitiveType primitiveType)
        {
            BindFor(() => RenderCore(primitiveType));
        }

        public void Dispose()
        {
            DeleteBuffers();
        }

        /// <summary>
        /// Draws with the attribute layout stored in the vertex array.
        /// </summary>
        protected virtual void RenderCore(PrimitiveType primitiveType)
        {
            if (HasIndices)
            {
                GL.DrawElements(primitiveType, mIndicesCount, DrawElementsType.UnsignedInt, 0);
            }
            else
            {
                GL.DrawArrays(primitiveType, 0, mVerticesCount);
            }
        }

        protected void GenerateBuffers(bool withIndices)
        {
            mVertexArrayID = GL.GenVertexArray();
            mVertexBufferID = GL.GenBuffer();
            if (withIndices)
            {
                mIndexBufferID = GL.GenBuffer();
            }
        }

        /// <summary>
        /// Binds the vertex array and its buffers for the action, then unbinds the vertex array.
        /// </summary>
        protected void BindFor(Action action)
        {
            GL.BindVertexArray(mVertexArrayID);
            GL.BindBuffer(BufferTarget.ArrayBuffer, mVertexBufferID);
            if (mIndexBufferID != 0)
            {
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, mIndexBufferID);
            }

            try
            {
                action();
            }
            finally
            {
                GL.BindVertexArray(0);
                GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            }
        }

        /// <summary>
        /// Uploads interleaved floats to the bound vertex buffer; the vertex count follows from
        /// the stride.
        /// </summary>
        protected void BufferData(IReadOnlyList<float> data)
        {
            var array = data as float[] ?? data.ToArray();
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(array.Length * sizeof(float)), array, Usage);

            if (mStride > 0)
            {
                mVerticesCount = array.Length * sizeof(float) / mStride;
            }
        }

        protected void BufferIndices(IReadOnlyList<int> indices)
        {
            var array = indices as int[] ?? indices.ToArray();
            GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(array.Length * sizeof(int)), array, Usage);
            mIndicesCount = array.Length;
        }

        /// <summary>
        /// Each id is zeroed once deleted, so a second call does nothing.
        /// </summary>
        protected void DeleteBuffers()
        {
            if (mVertexBufferID != 0)
            {
                GL.DeleteBuffer(mVertexBufferID);
                mVertexBufferID = 0;
            }

            if (mIndexBufferID != 0)
            {
                GL.DeleteBuffer(mIndexBufferID);
                mIndexBufferID = 0;
            }

            if (mVertexArrayID != 0)
            {
                GL.DeleteVertexArray(mVertexArrayID);
                mVertexArrayID = 0;
            }
        }
    }
}
