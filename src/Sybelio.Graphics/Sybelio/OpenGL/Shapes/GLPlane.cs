using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.Shapes
{
    /// <summary>
    /// A square in the XY plane centred on the origin, facing +Z, drawn as two triangles; texture
    /// coordinates run from (0,0) at the bottom left to (1,1) at the top right.
    /// </summary>
    public class GLPlane : GLShapeBase
    {
        private readonly List<Vector3> mVertices = new List<Vector3>();
        private readonly List<Vector3> mNormals = new List<Vector3>();
        private readonly List<Vector2> mTextureCoords = new List<Vector2>();
        private readonly List<int> mIndices = new List<int> { 0, 1, 2, 2, 3, 0 };

        public float SideSize { get; private set; }

        public override IReadOnlyList<int> Indices { get { return mIndices; } }
        public override IReadOnlyList<Vector3> Vertices { get { return mVertices; } }
        public override IReadOnlyList<Vector3> Normals { get { return mNormals; } }
        public override IReadOnlyList<Vector2> TextureCoords { get { return mTextureCoords; } }

        /// <summary>
        /// A side size of 2 covers -1..1, the whole clip space.
        /// </summary>
        public GLPlane(float sideSize = 2.0f)
        {
            SideSize = sideSize;
            var h = sideSize / 2;

            mVertices.Add(new Vector3(-h, -h, 0));
            mVertices.Add(new Vector3(h, -h, 0));
            mVertices.Add(new Vector3(h, h, 0));
            mVertices.Add(new Vector3(-h, h, 0));

            mTextureCoords.Add(new Vector2(0, 0));
            mTextureCoords.Add(new Vector2(1, 0));
            mTextureCoords.Add(new Vector2(1, 1));
            mTextureCoords.Add(new Vector2(0, 1));

            for (var i = 0; i < 4; i++)
            {
                mNormals.Add(Vector3.UnitZ);
            }
        }

        public static GLPlane WithVertexBuffer(float sideSize, int verticesIndex, int normalsIndex, int texCoordsIndex)
        {
            var plane = new GLPlane(sideSize);
            plane.VertexBuffer = GLVertexBufferFactory.ForPlane(plane, verticesIndex, normalsIndex, texCoordsIndex);
            return plane;
        }
    }
}
