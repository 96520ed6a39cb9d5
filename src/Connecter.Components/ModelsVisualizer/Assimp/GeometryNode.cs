using System.Collections.Generic;
using sybelio;
using Sybelio.Graphics;
using global::Assimp;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    /// <summary>
    /// Represent a single scene node in the model.
    /// </summary>
    class GeometryNode : SceneNodeBase<GeometryNode>
    {
        readonly List<ActorMesh> mMeshes;

        /// <summary>
        /// Reference to the parent scene
        /// </summary>
        public Scene Scene
        {
            get;
            private set;
        }

        /// <summary>
        /// Reference to the original assimp node.
        /// </summary>
        public Node SceneNode
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns all meshes of this node.
        /// </summary>
        public IReadOnlyList<ActorMesh> Meshes
        {
            get { return mMeshes; }
        }

        /// <summary>
        /// Initialize node
        /// </summary>
        public GeometryNode(Scene scene, Node node, GeometryNode parent)
        {
            Scene = scene;
            SceneNode = node;
            Parent = parent;

            mMeshes = new List<ActorMesh>();

            // The assimp transform is converted to OpenTK. It is relative to the parent node, not
            // the world.
            LocalToParentMatrix = node.Transform.ToOpenTKMatrix();
        }

        public void AddMesh(ActorMesh mesh)
        {
            // Does not set the mesh's GeometryNode. The mesh has to be constructed with this node
            // already.
            mMeshes.Add(mesh);
        }

        public override void AssignSingleMaterial(IMaterial material)
        {
            // The same material instance goes to every mesh of this node only. Child nodes are not
            // touched.
            foreach(var mesh in Meshes)
                mesh.AssignMaterial(material);
        }
    }
}
