/*
 * Declares the roles a vertex buffer slot can play, and a disposable buffer contract that draws
 * with its own primitive type or one passed to Render.
 */
using System;

using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public enum GLVertexBufferSlotType
    {
        Other,
        Vertices, 
        Normals, 
        Tangents, 
        Bitangents, 
        TextureCoords, 
        Colors, 
        Weights,
    }

    public interface IGLVertexBuffer : IDisposable
    {
        PrimitiveType PrimitiveType { get; }

        BufferUsageHint Usage { get; }

        void Render();

        void Render(PrimitiveType primitiveType);
    }
}
