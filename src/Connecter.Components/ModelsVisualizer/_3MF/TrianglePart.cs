using System;
using System.Collections.Generic;
using Sybelio.OpenGL;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    /// <summary>
    /// Holds a part of triangles defining a 3mfMesh
    /// Triangles with same property (texture, color, type of color) are grouped together to reduce the number of draw calls 
    /// </summary>
    internal class TrianglePart
    {
        
        /// <summary>
        /// Initializes a new TrianglePart
        /// </summary>
        public TrianglePart(long textureGroupID)
        {
            // Triangles are grouped into one part per texture group. Per the field comments, a
            // group id of 0 means no texture, and TextCoords must then stay empty. Colors holds
            // one Vector4 per vertex.
            TextureGroupID = textureGroupID;
        }

        /// <summary>
        /// Number that identify the texture group
        /// </summary>
        public readonly long TextureGroupID;

        /// <summary>
        /// Indices of the points that form the triangles
        /// </summary>
        public readonly List<Int32> Indices = new List<Int32>();

        /// <summary>
        /// 2D Texture coordinates. If TextureGroupID is 0, this array must be empty.
        /// </summary>
        public Vector2[] TextCoords = new Vector2[0];

        /// <summary>
        /// The colors array. Contains 4 number per vertex
        /// </summary>
        public Vector4[] Colors = new Vector4[0];

        /// <summary>
        /// The material to apply to the Triangles. If position of Texture is specified, create a DiffuseMap
        /// </summary>
        public GLMaterial Material;
    }
}
