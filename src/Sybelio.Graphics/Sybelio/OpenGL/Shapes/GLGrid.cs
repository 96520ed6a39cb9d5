using System;
using System.Collections.Generic;
using OpenTK;

namespace Sybelio.OpenGL.Shapes
{
    /// <summary>
    /// Lines of a square grid lying in the plane across one axis, centred on the origin.
    /// </summary>
    public class GLGrid : IDisposable
    {
        public Axis Axis { get; private set; }

        public float Size { get; private set; }

        public float CellSize { get; private set; }

        /// <summary>
        /// Two points per line.
        /// </summary>
        public IReadOnlyList<Vector3> Vertices { get; private set; }

        public IGLVertexBuffer VertexBuffer { get; internal set; }

        public Matrix4 LocalToWorldMatrix { get; set; } = Matrix4.Identity;

        public GLGrid(Axis axis, float size, float cellSize, IReadOnlyList<Vector3> vertices)
        {
            Axis = axis;
            Size = size;
            CellSize = cellSize;
            Vertices = vertices;
        }

        public void Dispose()
        {
            if (VertexBuffer != null)
            {
                VertexBuffer.Dispose();
                VertexBuffer = null;
            }
        }
    }
}
