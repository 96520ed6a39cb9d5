/*
 * Builds static-draw GLVertexBuffer instances for plane, cube and sphere shapes. Each shape's
 * per-vertex lists are wrapped in slots and passed with its primitive type and indices. The
 * optional index parameters are the slots' attribute locations and also their interleave order, so
 * the defaults put positions first at location 0.
 */
using Sybelio.OpenGL.Shapes;

namespace Sybelio.OpenGL
{
    public static class GLVertexBufferFactory
    {
        /// <summary>
        /// The Create overload is chosen by each list's element type, which sets that slot's
        /// component count; all lists must have the same count or the constructor throws
        /// ArgumentException.
        /// </summary>
        public static GLVertexBuffer ForPlane(GLPlane plane, int verticesIndex = 0, int normalsIndex = 1, int texCoordsIndex = 2)
        {
            return new GLVertexBuffer(plane.PrimitiveType, OpenTK.Graphics.OpenGL.BufferUsageHint.StaticDraw, plane.Indices,
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, verticesIndex, plane.Vertices),
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, normalsIndex, plane.Normals),
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, texCoordsIndex, plane.TextureCoords));
        }

        public static GLVertexBuffer ForCube(GLCube cube, int verticesIndex = 0, int normalsIndex = 1, int texCoordsIndex = 2)
        {
            return new GLVertexBuffer(cube.PrimitiveType, OpenTK.Graphics.OpenGL.BufferUsageHint.StaticDraw, cube.Indices,
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, verticesIndex, cube.Vertices),
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, normalsIndex, cube.Normals),
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, texCoordsIndex, cube.TextureCoords));
        }

        /// <summary>
        /// The sphere adds tangent and bitangent slots, at locations 2 and 3 by default, which
        /// moves texture coordinates to location 4.
        /// </summary>
        public static GLVertexBuffer ForSphere(GLSphere sphere, int verticesIndex = 0, int normalsIndex = 1, 
            int tangentsIndex = 2, int bitangentsIndex = 3, int texCoordsIndex = 4)
        {
            return new GLVertexBuffer(sphere.PrimitiveType, OpenTK.Graphics.OpenGL.BufferUsageHint.StaticDraw, sphere.Indices,
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Vertices, verticesIndex, sphere.Vertices),
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Normals, normalsIndex, sphere.Normals),
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Tangents, tangentsIndex, sphere.Tangents),
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.Bitangents, bitangentsIndex, sphere.Bitangents),
                GLVertexBufferSlot.Create(GLVertexBufferSlotType.TextureCoords, texCoordsIndex, sphere.TextureCoords));
        }
    }
}
