/*
 * Builds a cube centred on the origin from 36 vertices, one per triangle corner, with parallel
 * normal and texture-coordinate lists and an index list that is simply 0 to 35. GenerateCube runs
 * in the constructor in a fixed order: vertices first, because normals and indices are derived
 * from them, then the texture table. The lists are exposed read-only for
 * GLVertexBufferFactory.ForCube. Only WithVertexBuffer assigns VertexBuffer, so a cube made with a
 * constructor needs one before Render.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL.Shapes
{
    public class GLCube : GLShapeBase
    {
        #region Fields

        private readonly List<int> mIndices = new List<int>();

        private readonly List<Vector3> mNormals = new List<Vector3>();

        private readonly List<Vector3> mVertices = new List<Vector3>();
        private readonly List<Vector2> mTextureCoords = new List<Vector2>();

        #endregion

        #region Ctors

        /// <summary>
        /// Delegates with an identity transform, so LocalToWorldMatrix leaves the cube at the
        /// origin.
        /// </summary>
        public GLCube(float sideSize = 2.0f) : this(Matrix4.Identity, sideSize)
        {
        }

        public GLCube(Matrix4 transform, float sideSize = 2.0f)
        {
            // SideSize must be set before GenerateCube, because BuildVertices reads it.
            SideSize = sideSize;
            Transform = transform;
            GenerateCube();
            // Vertices are not transformed; transform is only stored here and in
            // LocalToWorldMatrix.
            LocalToWorldMatrix = transform;
        }

        /// <summary>
        /// The attribute indices must match the shader's attribute locations.
        /// </summary>
        public static GLCube WithVertexBuffer(float sideSize, int verticesIndex, int normalsIndex, int texCoordsIndex)
        {
            // Uses the identity-transform constructor, and the attribute indices go straight to
            // the factory.
            var cube = new GLCube(sideSize);
            cube.VertexBuffer = GLVertexBufferFactory.ForCube(cube, verticesIndex, normalsIndex, texCoordsIndex);
            return cube;
        }

        public override IReadOnlyList<int> Indices { get { return mIndices; } }
        public override IReadOnlyList<Vector3> Vertices { get { return mVertices; } }
        public override IReadOnlyList<Vector3> Normals { get { return mNormals; } }
        public override IReadOnlyList<Vector2> TextureCoords { get { return mTextureCoords; } }

        #endregion

        #region Public properties

        /// <summary>
        /// Edge length; vertices are placed at ±SideSize / 2.
        /// </summary>
        public float SideSize { get; private set; }

        public Matrix4 Transform { get; private set; }

        #endregion

        public void Render()
        {
            VertexBuffer.Render();
        }

        /// <summary>
        /// The cast keeps the numeric GL primitive value of mode.
        /// </summary>
        public void Render(BeginMode mode)
        {
            VertexBuffer.Render((PrimitiveType)mode);
        }

        #region Private methods

        private void GenerateCube()
        {
            BuildVertices();
            BuildNormalsAndIndices();
            BuildTextureCoords();
        }

        /// <summary>
        /// Entry k pairs with vertex k, so this table must keep the same order and count (36) as
        /// BuildVertices. Each V is written as 1 minus a value, which flips the vertical texture
        /// axis.
        /// </summary>
        private void BuildTextureCoords()
        {
            //Texture coords for each side
            mTextureCoords.Add(new Vector2(0.000059f, 1.0f - 0.000004f));
            mTextureCoords.Add(new Vector2(0.000103f, 1.0f - 0.336048f));
            mTextureCoords.Add(new Vector2(0.335973f, 1.0f - 0.335903f));
            mTextureCoords.Add(new Vector2(1.000023f, 1.0f - 0.000013f));
            mTextureCoords.Add(new Vector2(0.667979f, 1.0f - 0.335851f));
            mTextureCoords.Add(new Vector2(0.999958f, 1.0f - 0.336064f));
            mTextureCoords.Add(new Vector2(0.667979f, 1.0f - 0.335851f));
            mTextureCoords.Add(new Vector2(0.336024f, 1.0f - 0.671877f));
            mTextureCoords.Add(new Vector2(0.667969f, 1.0f - 0.671889f));
            mTextureCoords.Add(new Vector2(1.000023f, 1.0f - 0.000013f));
            mTextureCoords.Add(new Vector2(0.668104f, 1.0f - 0.000013f));
            mTextureCoords.Add(new Vector2(0.667979f, 1.0f - 0.335851f));
            mTextureCoords.Add(new Vector2(0.000059f, 1.0f - 0.000004f));
            mTextureCoords.Add(new Vector2(0.335973f, 1.0f - 0.335903f));
            mTextureCoords.Add(new Vector2(0.336098f, 1.0f - 0.000071f));
            mTextureCoords.Add(new Vector2(0.667979f, 1.0f - 0.335851f));
            mTextureCoords.Add(new Vector2(0.335973f, 1.0f - 0.335903f));
            mTextureCoords.Add(new Vector2(0.336024f, 1.0f - 0.671877f));
            mTextureCoords.Add(new Vector2(1.000004f, 1.0f - 0.671847f));
            mTextureCoords.Add(new Vector2(0.999958f, 1.0f - 0.336064f));
            mTextureCoords.Add(new Vector2(0.667979f, 1.0f - 0.335851f));
            mTextureCoords.Add(new Vector2(0.668104f, 1.0f - 0.000013f));
            mTextureCoords.Add(new Vector2(0.335973f, 1.0f - 0.335903f));
            mTextureCoords.Add(new Vector2(0.667979f, 1.0f - 0.335851f));
            mTextureCoords.Add(new Vector2(0.335973f, 1.0f - 0.335903f));
            mTextureCoords.Add(new Vector2(0.668104f, 1.0f - 0.000013f));
            mTextureCoords.Add(new Vector2(0.336098f, 1.0f - 0.000071f));
            mTextureCoords.Add(new Vector2(0.000103f, 1.0f - 0.336048f));
            mTextureCoords.Add(new Vector2(0.000004f, 1.0f - 0.671870f));
            mTextureCoords.Add(new Vector2(0.336024f, 1.0f - 0.671877f));
            mTextureCoords.Add(new Vector2(0.000103f, 1.0f - 0.336048f));
            mTextureCoords.Add(new Vector2(0.336024f, 1.0f - 0.671877f));
            mTextureCoords.Add(new Vector2(0.335973f, 1.0f - 0.335903f));
            mTextureCoords.Add(new Vector2(0.667969f, 1.0f - 0.671889f));
            mTextureCoords.Add(new Vector2(1.000004f, 1.0f - 0.671847f));
            mTextureCoords.Add(new Vector2(0.667979f, 1.0f - 0.335851f));
        }

        private void BuildVertices()
        {
            // Half the side, so coordinates run from −side to +side. The default SideSize of 2
            // gives corners at ±1.
            var side = SideSize / 2.0f;

            // Consecutive triples form one triangle (entries 0–2, 3–5 and so on, twelve in all),
            // and the blank-line groups do not follow triangle boundaries. The first triangle lies
            // in the x = −side face.
            mVertices.Add(new Vector3(-side, -side, -side));
            mVertices.Add(new Vector3(-side, -side, side));
            mVertices.Add(new Vector3(-side, side, side));
            mVertices.Add(new Vector3(side, side, -side));

            mVertices.Add(new Vector3(-side, -side, -side));
            mVertices.Add(new Vector3(-side, side, -side));
            mVertices.Add(new Vector3(side, -side, side));
            mVertices.Add(new Vector3(-side, -side, -side));

            mVertices.Add(new Vector3(side, -side, -side));
            mVertices.Add(new Vector3(side, side, -side));
            mVertices.Add(new Vector3(side, -side, -side));
            mVertices.Add(new Vector3(-side, -side, -side));

            mVertices.Add(new Vector3(-side, -side, -side));
            mVertices.Add(new Vector3(-side, side, side));
            mVertices.Add(new Vector3(-side, side, -side));
            mVertices.Add(new Vector3(side, -side, side));

            mVertices.Add(new Vector3(-side, -side, side));
            mVertices.Add(new Vector3(-side, -side, -side));
            mVertices.Add(new Vector3(-side, side, side));
            mVertices.Add(new Vector3(-side, -side, side));

            mVertices.Add(new Vector3(side, -side, side));
            mVertices.Add(new Vector3(side, side, side));
            mVertices.Add(new Vector3(side, -side, -side));
            mVertices.Add(new Vector3(side, side, -side));

            mVertices.Add(new Vector3(side, -side, -side));
            mVertices.Add(new Vector3(side, side, side));
            mVertices.Add(new Vector3(side, -side, side));

            mVertices.Add(new Vector3(side, side, side));
            mVertices.Add(new Vector3(side, side, -side));
            mVertices.Add(new Vector3(-side, side, -side));

            mVertices.Add(new Vector3(side, side, side));
            mVertices.Add(new Vector3(-side, side, -side));
            mVertices.Add(new Vector3(-side, side, side));

            mVertices.Add(new Vector3(side, side, side));
            mVertices.Add(new Vector3(-side, side, side));
            mVertices.Add(new Vector3(side, -side, side));
        }

        /// <summary>
        /// Must run after BuildVertices, since it walks mVertices.
        /// </summary>
        private void BuildNormalsAndIndices()
        {
            for (int i = 0; i < mVertices.Count; i++)
            {
                // Normalising the position gives the direction from the centre to the corner, so
                // (1, 1, 1) gets about (0.577, 0.577, 0.577). Every vertex at the same corner
                // shares that normal across all faces.
                mNormals.Add(mVertices[i].Normalized());
                // Identity indices: index i draws vertex i, so the index list shares no vertex
                // between triangles.
                mIndices.Add(i);
            }
        }

        #endregion
    }
}
