using System;
using System.Collections.Generic;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer._3MF
{ 
    /// <summary>
    /// Holds a mesh as defined in 3mf format specification.
    /// A 3mf mesh is defined by a list of vertices shared by triangles.
    /// </summary>
    internal class _3mfMesh : IDisposable
    {
       

        /// <summary>
        /// Gets the vertices.
        /// </summary>
        public IReadOnlyList<Vector3> Vertices { get; private set; }
        
        /// <summary>
        /// Gets the parts.
        /// </summary>
        public IReadOnlyList<_3mfMeshPart> Parts { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="_3mfMesh" /> class.
        /// </summary>
        /// <param name="vertices">The vertices.</param>
        /// <param name="parts">The parts.</param>
        public _3mfMesh(IReadOnlyList<Vector3> vertices, IReadOnlyList<_3mfMeshPart> parts)
        {
            // The lists are stored by reference, not copied. Vertices are only used for bounds;
            // each part draws from its own buffer.
            Vertices = vertices;
            Parts = parts;
        }

        /// <summary>
        /// Releases all resources used by the current instance of the <see cref="_3mfMesh" /> class.
        /// </summary>
        public void Dispose()
        {
            // Each part releases its material and vertex buffer, so the mesh cannot be drawn after
            // this call.
            foreach (var p in Parts)
            {
                p.Dispose();
            }
            GC.SuppressFinalize(this);
        }
    }
}
