using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.Shapes
{
    public static class GLGridFactory
    {
        /// <summary>
        /// A grid of size x size units with square cells, in the plane whose normal is the axis
        /// (Y gives the XZ floor). The lines go to one vertex buffer as Lines at the given
        /// attribute index.
        /// </summary>
        public static GLGrid CreateUniformGridWithVertexBuffer(Axis axis, float size, float cellSize, int verticesIndex)
        {
            var grid = CreateUniformGrid(axis, size, cellSize);
            grid.VertexBuffer = new GLVertexBuffer(PrimitiveType.Lines, BufferUsageHint.StaticDraw,
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, verticesIndex, grid.Vertices));
            return grid;
        }

        public static GLGrid CreateUniformGrid(Axis axis, float size, float cellSize)
        {
            var half = size / 2;
            var cellsCount = Math.Max(1, (int)Math.Round(size / cellSize));
            var step = size / cellsCount;

            var vertices = new List<Vector3>();
            for (var i = 0; i <= cellsCount; i++)
            {
                var offset = -half + i * step;
                // A line along the first in-plane direction, then one along the second.
                vertices.Add(ToAxisPlane(axis, offset, -half));
                vertices.Add(ToAxisPlane(axis, offset, half));
                vertices.Add(ToAxisPlane(axis, -half, offset));
                vertices.Add(ToAxisPlane(axis, half, offset));
            }

            return new GLGrid(axis, size, cellSize, vertices);
        }

        private static Vector3 ToAxisPlane(Axis axis, float u, float v)
        {
            switch (axis)
            {
                case Axis.X:
                    return new Vector3(0, u, v);
                case Axis.Z:
                    return new Vector3(u, v, 0);
                default:
                    return new Vector3(u, 0, v);
            }
        }
    }
}
