using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Sybelio.Graphics;

namespace Sybelio.OpenGL.Shapes
{
    /// <summary>
    /// Geometry of a built-in shape plus, once created, the vertex buffer that draws it. The
    /// shape owns the buffer and disposes it.
    /// </summary>
    public abstract class GLShapeBase : IDisposable
    {
        public IGLVertexBuffer VertexBuffer { get; protected set; }

        public Matrix4 LocalToWorldMatrix { get; set; } = Matrix4.Identity;

        public virtual PrimitiveType PrimitiveType { get { return PrimitiveType.Triangles; } }

        public abstract IReadOnlyList<int> Indices { get; }

        public abstract IReadOnlyList<Vector3> Vertices { get; }

        public abstract IReadOnlyList<Vector3> Normals { get; }

        public abstract IReadOnlyList<Vector2> TextureCoords { get; }

        /// <summary>
        /// The box in local space, before LocalToWorldMatrix.
        /// </summary>
        public virtual AxisAlignedBoundingBox ComputeBoundingBox()
        {
            var min = new Vector3(float.MaxValue);
            var max = new Vector3(float.MinValue);
            foreach (var v in Vertices)
            {
                min = Vector3.ComponentMin(min, v);
                max = Vector3.ComponentMax(max, v);
            }
            return new AxisAlignedBoundingBox(min, max);
        }

        public virtual void Dispose()
        {
            if (VertexBuffer != null)
            {
                VertexBuffer.Dispose();
                VertexBuffer = null;
            }
        }
    }
}
