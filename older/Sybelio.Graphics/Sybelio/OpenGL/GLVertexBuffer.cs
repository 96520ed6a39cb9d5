/*
 * Packs per-vertex attributes from parallel lists into one interleaved float array, uploads it to
 * a single OpenGL vertex buffer inside a vertex array object, and describes the layout on
 * attribute slots 0 to 4. Each constructor picks one layout: position and texture coordinate
 * without indices, or position with normals, texture coordinates, tangents and bitangents plus an
 * element buffer of int indices. Render rebinds the vertex array and chooses an indexed or
 * non-indexed draw by whether an element buffer exists. Dispose deletes the GL objects, and a GL
 * context must be current for construction, drawing and disposal.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sybelio.OpenGL
{
    public class GLVertexBuffer : IDisposable
    {
        /// <summary>
        /// Number of indices handed to DrawElements; it stays 0 for the constructor that takes no
        /// indices.
        /// </summary>
        private int mIndicesCount;
        /// <summary>
        /// Set only by the position-and-texture-coordinate constructor, where it is the count
        /// DrawArrays uses; the indexed constructors leave it 0 because they draw by index count.
        /// </summary>
        private int mVertexCount;
        private int mVertexArrayID;
        private int mVertexBufferID;
        /// <summary>
        /// Stays 0 when no indices were given, which makes Render fall back to DrawArrays; Dispose
        /// also resets it to 0.
        /// </summary>
        private int mElementBufferID;
        /// <summary>
        /// Primitive type used by the parameterless Render.
        /// </summary>
        private readonly BeginMode mMode;

        /// <summary>
        /// Builds a 5-float vertex: position xyz, then texture uv. textureCoords is read at every
        /// vertex index, so it needs at least vertices.Count entries.
        /// </summary>
        public GLVertexBuffer(IReadOnlyList<Vector3> vertices, IReadOnlyList<Vector2> textureCoords, BeginMode mode)
        {
            mMode = mode;
            mIndicesCount = 0;
            mVertexCount = vertices.Count;

            var vertexData = new List<float>();

            for (var i = 0; i < vertices.Count; i++)
            {
                vertexData.Add(vertices[i].X);
                vertexData.Add(vertices[i].Y);
                vertexData.Add(vertices[i].Z);
                vertexData.Add(textureCoords[i].X);
                vertexData.Add(textureCoords[i].Y);
            }

            mVertexArrayID = GL.GenVertexArray();
            mVertexBufferID = GL.GenBuffer();

            // Binding the vertex array before the buffer and attribute setup makes that state
            // belong to this vertex array, so Render only has to rebind it; the attribute pointers
            // take the buffer then bound to ArrayBuffer as their source.
            GL.BindVertexArray(mVertexArrayID);
            GL.BindBuffer(BufferTarget.ArrayBuffer, mVertexBufferID);
            // The size is in bytes at 4 per float: for 3 vertices the array holds 15 floats, so 60
            // bytes are uploaded.
            GL.BufferData(BufferTarget.ArrayBuffer, vertexData.Count * 4, vertexData.ToArray(), BufferUsageHint.StaticDraw);

            // There are 20 bytes between the starts of consecutive vertices, and texture
            // coordinates start 12 bytes in, after the three position floats.
            var strideInBytes = 5 * 4;

            GL.EnableVertexAttribArray(0);
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, strideInBytes, 0);

            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, strideInBytes, 3 * 4);
        }

        /// <summary>
        /// Interleaves 6 floats per vertex, position then normal, and uploads the indices to an
        /// element buffer. normals needs one entry per vertex, and each index must name a vertex
        /// below vertices.Count to read valid data.
        /// </summary>
        public GLVertexBuffer(IReadOnlyList<Vector3> vertices, IReadOnlyList<Vector3> normals, IReadOnlyList<int> indices, BeginMode mode)
        {
            mMode = mode;
            mIndicesCount = indices.Count;

            var vertexData = new List<float>();

            for (var i = 0; i < vertices.Count; i++)
            {
                vertexData.Add(vertices[i].X);
                vertexData.Add(vertices[i].Y);
                vertexData.Add(vertices[i].Z);

                vertexData.Add(normals[i].X);
                vertexData.Add(normals[i].Y);
                vertexData.Add(normals[i].Z);
            }

            mVertexArrayID = GL.GenVertexArray();
            mVertexBufferID = GL.GenBuffer();
            mElementBufferID = GL.GenBuffer();
            
            GL.BindVertexArray(mVertexArrayID);
            GL.BindBuffer(BufferTarget.ArrayBuffer, mVertexBufferID);
            GL.BufferData(BufferTarget.ArrayBuffer, vertexData.Count * 4, vertexData.ToArray(), BufferUsageHint.StaticDraw);

            // The element buffer is bound while the vertex array is still bound, so its binding is
            // stored in the vertex array and DrawElements in Render finds it.
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, mElementBufferID);
            // Each int index takes 4 bytes, which matches the UnsignedInt type Render passes to
            // DrawElements.
            GL.BufferData(BufferTarget.ElementArrayBuffer, indices.Count * 4, indices.ToArray(), BufferUsageHint.StaticDraw);

            // The stride is 24 bytes, and normals on slot 1 start 12 bytes into each vertex.
            var strideInBytes = 6 * 4;

            GL.EnableVertexAttribArray(0);
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, strideInBytes, 0);

            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, strideInBytes, 3 * 4);
        }

        /// <summary>
        /// Interleaves 8 floats per vertex in the order position, texture coordinate, normal, which
        /// differs from the argument order. Slot 0 is position, slot 1 texture coordinates and slot
        /// 2 normals.
        /// </summary>
        public GLVertexBuffer(IReadOnlyList<Vector3> vertices, IReadOnlyList<Vector3> normals, IReadOnlyList<int> indices, IReadOnlyList<Vector2> textureCoords, BeginMode mode)
        {
            mMode = mode;
            mIndicesCount = indices.Count;

            var vertexData = new List<float>();

            for (var i = 0; i < vertices.Count; i++)
            {
                vertexData.Add(vertices[i].X);
                vertexData.Add(vertices[i].Y);
                vertexData.Add(vertices[i].Z);

                vertexData.Add(textureCoords[i].X);
                vertexData.Add(textureCoords[i].Y);

                vertexData.Add(normals[i].X);
                vertexData.Add(normals[i].Y);
                vertexData.Add(normals[i].Z);
            }

            mVertexArrayID = GL.GenVertexArray();
            mVertexBufferID = GL.GenBuffer();
            mElementBufferID = GL.GenBuffer();

            GL.BindVertexArray(mVertexArrayID);
            GL.BindBuffer(BufferTarget.ArrayBuffer, mVertexBufferID);
            GL.BufferData(BufferTarget.ArrayBuffer, vertexData.Count * 4, vertexData.ToArray(), BufferUsageHint.StaticDraw);

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, mElementBufferID);
            GL.BufferData(BufferTarget.ElementArrayBuffer, indices.Count * 4, indices.ToArray(), BufferUsageHint.StaticDraw);

            // The stride is 32 bytes, with position at byte 0, texture coordinates at 12 and
            // normals at 20.
            var strideInBytes = 8 * 4;

            GL.EnableVertexAttribArray(0);
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, strideInBytes, 0);

            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, strideInBytes, 3 * 4);

            GL.EnableVertexAttribArray(2);
            GL.VertexAttribPointer(2, 3, VertexAttribPointerType.Float, false, strideInBytes, 5 * 4);
        }

        /// <summary>
        /// Interleaves 14 floats per vertex, in the order position, texture coordinate, normal,
        /// tangent, bitangent, on slots 0 to 4. Every attribute list needs at least vertices.Count
        /// entries.
        /// </summary>
        public GLVertexBuffer(IReadOnlyList<Vector3> vertices, IReadOnlyList<Vector3> normals, IReadOnlyList<Vector3> tangents, IReadOnlyList<Vector3> bitangents, IReadOnlyList<int> indices, IReadOnlyList<Vector2> textureCoords, BeginMode mode)
        {
            mMode = mode;
            mIndicesCount = indices.Count;

            var vertexData = new List<float>();

            for (var i = 0; i < vertices.Count; i++)
            {
                vertexData.Add(vertices[i].X);
                vertexData.Add(vertices[i].Y);
                vertexData.Add(vertices[i].Z);

                vertexData.Add(textureCoords[i].X);
                vertexData.Add(textureCoords[i].Y);

                vertexData.Add(normals[i].X);
                vertexData.Add(normals[i].Y);
                vertexData.Add(normals[i].Z);

                vertexData.Add(tangents[i].X);
                vertexData.Add(tangents[i].Y);
                vertexData.Add(tangents[i].Z);

                vertexData.Add(bitangents[i].X);
                vertexData.Add(bitangents[i].Y);
                vertexData.Add(bitangents[i].Z);
            }

            mVertexArrayID = GL.GenVertexArray();
            mVertexBufferID = GL.GenBuffer();
            mElementBufferID = GL.GenBuffer();

            GL.BindVertexArray(mVertexArrayID);
            GL.BindBuffer(BufferTarget.ArrayBuffer, mVertexBufferID);
            GL.BufferData(BufferTarget.ArrayBuffer, vertexData.Count * 4, vertexData.ToArray(), BufferUsageHint.StaticDraw);

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, mElementBufferID);
            GL.BufferData(BufferTarget.ElementArrayBuffer, indices.Count * 4, indices.ToArray(), BufferUsageHint.StaticDraw);

            // The stride is 56 bytes. Each offset is the running float count times 4: 0, 12, 20,
            // 32 and 44 bytes.
            var strideInBytes = 14 * 4;

            GL.EnableVertexAttribArray(0);
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, strideInBytes, 0);

            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, strideInBytes, 3 * 4);

            GL.EnableVertexAttribArray(2);
            GL.VertexAttribPointer(2, 3, VertexAttribPointerType.Float, false, strideInBytes, 5 * 4);

            GL.EnableVertexAttribArray(3);
            GL.VertexAttribPointer(3, 3, VertexAttribPointerType.Float, false, strideInBytes, 8 * 4);

            GL.EnableVertexAttribArray(4);
            GL.VertexAttribPointer(4, 3, VertexAttribPointerType.Float, false, strideInBytes, 11 * 4);
        }

        /// <summary>
        /// Draws with the primitive mode given at construction.
        /// </summary>
        public void Render()
        {
            Render(mMode);
        }

        /// <summary>
        /// Draws mIndicesCount unsigned int indices from the start of the element buffer. A
        /// buffer built without indices draws its vertices in order instead.
        /// </summary>
        public void Render(BeginMode mode)
        {
            // Rebinding restores the attribute layout and, for indexed buffers, the element buffer
            // recorded in the constructor.
            GL.BindVertexArray(mVertexArrayID);

            if (mElementBufferID == 0)
            {
                // BeginMode is cast to PrimitiveType for DrawArrays, and vertices 0 through
                // mVertexCount - 1 are drawn in order.
                GL.DrawArrays((PrimitiveType)mode, 0, mVertexCount);
                return;
            }

            // The last argument 0 is a byte offset into the bound element buffer, so drawing
            // starts at the first index.
            GL.DrawElements(mode, mIndicesCount, DrawElementsType.UnsignedInt, 0);
        }

        /// <summary>
        /// Deletes the buffers and the vertex array and zeroes each id, so a second call deletes
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (mVertexBufferID != 0)
            {
                GL.DeleteBuffers(1, ref mVertexBufferID);
                mVertexBufferID = 0;
            }

            if (mElementBufferID != 0)
            {
                GL.DeleteBuffers(1, ref mElementBufferID);
                mElementBufferID = 0;
            }

            if (mVertexArrayID != 0)
            {
                GL.DeleteVertexArray(mVertexArrayID);
                mVertexArrayID = 0;
            }
        }
    }
}
