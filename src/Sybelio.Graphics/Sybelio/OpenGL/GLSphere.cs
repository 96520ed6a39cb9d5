/*
 * Builds a UV sphere mesh centred on the origin with Y as the pole axis. It fills parallel
 * position, normal, texture-coordinate, tangent and bitangent lists, where entry k in each list
 * describes the same vertex, plus a triangle index list. The geometry is generated once in the
 * constructor and exposed read-only for GLVertexBufferFactory.ForSphere to build the GPU buffer.
 * Only WithVertexBuffer assigns VertexBuffer, so a sphere made with the plain constructor needs
 * one before Render.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Sybelio.Graphics;

namespace Sybelio.OpenGL.Shapes
{
    public class GLSphere : GLShapeBase
    {
        #region Fields

        private readonly List<int> mIndices = new List<int>();

        private readonly List<Vector3> mNormals = new List<Vector3>();

        private readonly List<Vector3> mVertices = new List<Vector3>();

        private readonly List<Vector2> mTextureCoords = new List<Vector2>();

        private readonly List<Vector3> mTangents = new List<Vector3>();

        private readonly List<Vector3> mBitangents = new List<Vector3>();

        #endregion

        #region Ctors

        /// <summary>
        /// Radius is stored before generation, which reads it. The transform is only stored;
        /// vertices stay in local space.
        /// </summary>
        public GLSphere(Matrix4 transform, float radius = 1f, int segmentsCount = 64)
        {
            Radius = radius;
            Transform = transform;
            GenerateSphereWithTangents(Radius, segmentsCount);
            LocalToWorldMatrix = transform;
        }

        /// <summary>
        /// The attribute indices must match the shader's attribute locations.
        /// </summary>
        public static GLSphere WithVertexBuffer(float radius, int segmentsCount, int verticesIndex, int normalsIndex,
            int tangentsIndex, int bitangentsIndex, int texCoordsIndex)
        {
            var sphere = new GLSphere(Matrix4.Identity, radius, segmentsCount);
            sphere.VertexBuffer = GLVertexBufferFactory.ForSphere(sphere, verticesIndex, normalsIndex, tangentsIndex, bitangentsIndex, texCoordsIndex);
            return sphere;
        }

        public override IReadOnlyList<int> Indices { get { return mIndices; } }
        public override IReadOnlyList<Vector3> Vertices { get { return mVertices; } }
        public override IReadOnlyList<Vector3> Normals { get { return mNormals; } }
        public override IReadOnlyList<Vector2> TextureCoords { get { return mTextureCoords; } }
        public IReadOnlyList<Vector3> Tangents { get { return mTangents; } }
        public IReadOnlyList<Vector3> Bitangents { get { return mBitangents; } }

        #endregion

        public float Radius { get; private set; }

        public Matrix4 Transform { get; private set; }

        /// <summary>
        /// Local-space box from −Radius to +Radius on every axis; Transform is not applied.
        /// </summary>
        public override AxisAlignedBoundingBox ComputeBoundingBox()
        {
            return new AxisAlignedBoundingBox(new Vector3(-Radius), new Vector3(Radius));
        }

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

        private void GenerateSphereWithTangents(float radius, int segmentsCount)
        {
            var pi = (float)Math.PI;

            // Both loops run from 0 to the count inclusive, so the default 64 segments give 65 ×
            // 65 = 4225 vertices.
            var stackCount = segmentsCount;
            var sectorCount = segmentsCount;
            float sectorStep = 2.0f * pi / sectorCount;
            float stackStep = pi / stackCount;

            // Normals are positions scaled by 1/radius, so radius must be non-zero.
            var invRadius = 1.0f / radius;

            for (int i = 0; i <= stackCount; ++i)
            {
                // Latitude runs from π/2 at i = 0 (top pole: xySize 0, height radius) to −π/2 at i
                // = stackCount (bottom pole).
                var a = pi / 2.0f - i * stackStep;

                var xySize = radius * (float)Math.Cos(a);
                var zSize = radius * (float)Math.Sin(a);

                for (var j = 0; j <= sectorCount; ++j)
                {
                    var b = j * sectorStep;

                    var x = xySize * (float)Math.Cos(b);
                    var y = xySize * (float)Math.Sin(b);

                    // Components are reordered so the pole axis becomes Y. The last column (j =
                    // sectorCount) repeats the first column's position with u = 1 instead of 0, so
                    // the texture wraps without jumping back across the seam.
                    var vertex = new Vector3(y, zSize, x);
                    mVertices.Add(vertex);

                    var nx = y * invRadius;
                    var nz = zSize * invRadius;
                    var ny = x * invRadius;

                    var normal = new Vector3(nx, nz, ny);
                    mNormals.Add(new Vector3(nx, nz, ny));

                    // v is 0 at the top pole and 1 at the bottom.
                    var uv = new Vector2(j / (float)sectorCount, i / (float)stackCount);
                    mTextureCoords.Add(uv);

                    CalculateTangentAndBitangent(normal, uv);
                }
            }

            // Row r starts at r × (sectorCount + 1) in the vertex list. a walks the current row
            // and b the row below it.
            for (var r = 0; r < stackCount; r++)
            {
                var a = r * (sectorCount + 1);
                var b = a + sectorCount + 1;

                for (var s = 0; s < sectorCount; s++)
                {
                    // In the top row, a and a + 1 both sit at the pole, so this triangle would be
                    // degenerate and is skipped.
                    if (r != 0)
                    {
                        mIndices.Add(a);
                        mIndices.Add(b);
                        mIndices.Add(a + 1);
                    }

                    // Likewise, in the last row b and b + 1 coincide at the lower pole. With 64
                    // segments this gives 2 × 64 × 63 = 8064 triangles.
                    if (r != stackCount - 1)
                    {
                        mIndices.Add(a + 1);
                        mIndices.Add(b);
                        mIndices.Add(b + 1);
                    }

                    a++;
                    b++;
                }
            }
        }

        private void CalculateTangentAndBitangent(Vector3 normal, Vector2 uv)
        {
            Vector3 tangent;
            // At the poles the normal is parallel to UnitY and the cross product below would be
            // zero, so exact ±1 Y components get a fixed X tangent.
            if (normal.Y == 1)    //Top
                tangent = Vector3.UnitX;
            else if (normal.Y == -1) //Bottom
                tangent = -Vector3.UnitX;
            else
                tangent = Vector3.Cross(Vector3.UnitY, normal);

            // Elsewhere, UnitY × normal = (n.Z, 0, −n.X), a horizontal tangent along the latitude.
            // For normal (0, 0, 1) this gives (1, 0, 0).
            tangent.Normalize();
            mTangents.Add(tangent);

            // In that example the bitangent is (0, 0, 1) × (1, 0, 0) = (0, 1, 0), pointing toward
            // the top pole.
            var bitangent = Vector3.Cross(normal, tangent);
            bitangent.Normalize();
            mBitangents.Add(bitangent);
        }

        private void GenerateUnitSphere(int segmentsCount)
        {
            var horizontalPoints = segmentsCount;
            var verticalPoints = segmentsCount;

            var rHoriz = 1.0 / (horizontalPoints - 1);
            var rVert = 1.0 / (verticalPoints - 1);

            var r = 1.0;
            var pi = System.Math.PI;

            for (var thIndex = 0; thIndex < horizontalPoints; thIndex++)
            {
                for (var phIndex = 0; phIndex < verticalPoints; phIndex++)
                {
                    var y = Math.Sin(-pi / 2 + pi * thIndex * rHoriz);
                    var x = Math.Cos(2 * pi * phIndex * rVert) * Math.Sin(pi * thIndex * rHoriz);
                    var z = Math.Sin(2 * pi * phIndex * rVert) * Math.Sin(pi * thIndex * rHoriz);

                    mTextureCoords.Add(new Vector2((float)(phIndex * rVert), (float)(thIndex * rHoriz)));
                    mVertices.Add(new Vector3((float)(x * r), (float)(y * r), (float)(z * r)));
                    mNormals.Add(new Vector3((float)x, (float)y, (float)z));

                    if (thIndex < horizontalPoints - 1)
                    {
                        AddIndices(verticalPoints, thIndex, phIndex);
                    }
                }
            }
        }

        private void AddIndices(int sectors, int r, int s)
        {
            var curRow = r * sectors;
            var nextRow = (r + 1) * sectors;
            var nextS = (s + 1) % sectors;

            mIndices.Add(curRow + s);
            mIndices.Add(nextRow + s);
            mIndices.Add(nextRow + nextS);

            mIndices.Add(curRow + s);
            mIndices.Add(nextRow + nextS);
            mIndices.Add(curRow + nextS);
        }
    }
}
