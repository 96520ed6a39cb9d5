using System;
using System.Collections.Generic;
using Sybelio.OpenGL;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    /// <summary>
    /// Holds triangles created with the same type of material (color, texture, etc...)
    /// </summary>
    internal class _3mfMeshPart :IDisposable
    {

        /// <summary>
        /// Gets or sets the material.
        /// </summary>
        public GLMaterial Material { get; set; }

        /// <summary>
        /// Gets the vertices.
        /// </summary>
        public IReadOnlyList<Vector3> Vertices { get; private set; }

        /// <summary>
        /// Gets the normals.
        /// </summary>
        public IReadOnlyList<Vector3> Normals { get; private set; }

        /// <summary>
        /// Gets the texture coordinates list.
        /// </summary>
        public IReadOnlyList<Vector2> TextureCoords { get; private set; }

        /// <summary>
        /// Gets the colors list.
        /// </summary>
        public IReadOnlyList<Vector4> Colors { get; private set; }

        /// <summary>
        /// Gets or sets the vertex buffer.
        /// </summary>
        public IGLVertexBuffer VertexBuffer { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="_3mfMeshPart" /> class.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="normals">The normals.</param>
        /// <param name="textureCoords">The texture coords.</param>
        /// <param name="colors">The colors.</param>
        /// <param name="material">The material.</param>
        public _3mfMeshPart(IReadOnlyList<Vector3> vertices, IReadOnlyList<Vector3> normals, 
            IReadOnlyList<Vector2> textureCoords, IReadOnlyList<Vector4> colors, GLMaterial material)
        {
            // VertexBuffer is not set here. It must be assigned before the part is rendered or
            // disposed.
            Normals = normals;
            Vertices = vertices;
            TextureCoords = textureCoords;
            Colors = colors;
            Material = material;
        }

        public void Dispose()
        {
            // This disposes whichever material is assigned at the time of the call, including one
            // set later through the setter or by AssignSingleMaterial.
            Material.Dispose();
            VertexBuffer.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
