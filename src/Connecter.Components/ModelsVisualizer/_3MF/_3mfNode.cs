using System.Collections.Generic;
using System.Linq;
using Sybelio.Graphics;
using Sybelio.OpenGL;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer._3MF
{
   
    /// <summary>
    /// Represents a node in the scene graph.
    /// A node can contain children nodes, or renderable objects.
    /// </summary>
    internal class _3mfNode : SceneNodeBase<_3mfNode>
    {
       

        /// <summary>
        /// Gets the 3mfObject represented by this node, or null if the node does not contain any object
        /// </summary>
        public _3mfObject Object { get; private set; }


        /// <summary>
        /// The node owns obj, and disposing the node disposes it. obj may be null for a pure
        /// grouping node; Meshes is then empty and AssignSingleMaterial does nothing.
        /// </summary>
        public _3mfNode(_3mfObject obj, Matrix4 localToParentMatrix)
        {
            Object = obj;
            LocalToParentMatrix = localToParentMatrix;
        }

        /// <summary>
        /// Gets the meshes contained in the node object, or nothing if no mesh is available
        /// </summary>
        public IEnumerable<_3mfMesh> Meshes
        {
            get
            {
                // A node without an object yields an empty sequence rather than null, so callers
                // can enumerate without checking.
                if (Object == null)
                    return Enumerable.Empty<_3mfMesh>();
                return Object.Meshes;
            }
        }

        /// <summary>
        /// Assigns the given material to every mesh part of this node object.
        /// </summary>
        /// <param name="material">The material.</param>
        public override void AssignSingleMaterial(IMaterial material)
        {
            
            if (Object != null)
            {
                // Every part of every mesh receives the same instance. The cast throws
                // InvalidCastException if material is not a GLMaterial.
                foreach (_3mfMeshPart part in Object.Meshes.SelectMany(m => m.Parts))
                    part.Material = (GLMaterial)material;
            }
        }

        /// <summary>
        /// Releases all resources used by the current instance of the <see cref="_3mfNode" /> class.
        /// </summary>
        public override void Dispose()
        {
            // Base disposal runs first, so renderers and child nodes are released before this
            // node's own object.
            base.Dispose();
            if (Object != null)
                Object.Dispose();
        }
    }
}
