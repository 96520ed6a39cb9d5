/*
 * Builds two trees from an imported Assimp scene. The first is an optional skeletal tree that
 * mirrors every scene node and has bone data attached. The second is a geometry tree whose nodes
 * carry the render meshes. Run loads bones before geometry because vertex creation looks bones up
 * by name in RootSkeletalNode. When the mode does not ask for skeleton animations, that root stays
 * null and vertices are built without bone weights. Cancellation is polled in every loop and
 * recursion, so a cancelled token surfaces as OperationCanceledException from Run or from the
 * returned task.
 */
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Assimp;

namespace Connecter.Components.ModelsVisualizer
{
    internal class AssimpNodesLoader
    {
        private readonly Scene Scene;
        private readonly CancellationToken mCancellation;
        /// <summary>
        /// True only for GeometryWithSkeletonAnimations; every other mode makes LoadBones return at
        /// once.
        /// </summary>
        private bool mLoadSkeleton;

        public SkeletalNode RootSkeletalNode { get; private set; }

        public GeometryNode RootGeometryNode { get; private set; }

        public AssimpNodesLoader(Scene scene, ModelVisualizerMode mode, CancellationToken cancellation)
        {
            Scene = scene;
            mCancellation = cancellation;
            mLoadSkeleton = mode == ModelVisualizerMode.GeometryWithSkeletonAnimations;
        }

        public void Run()
        {
            LoadBones();
            LoadGeometry();
        }

        public Task RunAsync()
        {
            // The token stops the work from starting if it is already cancelled, and the loaders
            // also poll it while running.
            return Task.Run(() => Run(), mCancellation);
        }

        private void LoadBones()
        {
            if (!mLoadSkeleton)
            {
                return;
            }

            RootSkeletalNode = new SkeletalNode(Scene.RootNode);
            LoadChildrenForSkeletalNode(RootSkeletalNode);

            // Keyed by bone name so that a bone referenced by several meshes gets a single
            // BoneNode; the first mesh naming it creates it, and later meshes skip it.
            var boneNodes = new Dictionary<string, BoneNode>();
            
            foreach (var mesh in Scene.Meshes)
            {
                mCancellation.ThrowIfCancellationRequested();

                foreach (var meshBone in mesh.Bones)
                {
                    mCancellation.ThrowIfCancellationRequested();

                    if (!boneNodes.ContainsKey(meshBone.Name))
                    {
                        // Depends on the skeletal tree built just above, since the bone is found
                        // by matching its name against scene node names.
                        var skeletalNode = RootSkeletalNode.FindByName(meshBone.Name);
                        var boneNode = new BoneNode(meshBone, skeletalNode);
                        skeletalNode.AssignBone(boneNode);
                        boneNodes.Add(meshBone.Name, boneNode);
                    }
                }
            }

            // This second pass runs only after every BoneNode exists; the mesh index is passed so
            // that node membership in that mesh can be tested.
            for (var i = 0; i < Scene.Meshes.Count; i++)
            {
                mCancellation.ThrowIfCancellationRequested();

                var mesh = Scene.Meshes[i];

                foreach (var bone in mesh.Bones)
                {
                    mCancellation.ThrowIfCancellationRequested();

                    CheckIfNodeIsNecessaryForTransformations(mesh, i, bone);
                }
            }
        }

        private void LoadGeometry()
        {
            RootGeometryNode = CreateGeometryNode(Scene.RootNode, null);
            LoadChildrenForGeometryNode(RootGeometryNode);
        }

        private GeometryNode CreateGeometryNode(Node sceneNode, GeometryNode parent)
        {
            var node = new GeometryNode(Scene, sceneNode, parent);

            // Nodes without meshes are still added to the tree; only their mesh list stays empty.
            if (sceneNode.HasMeshes)
            {
                LoadMeshes(node);
            }

            return node;
        }

        private void LoadMeshes(GeometryNode geometryNode)
        {
            foreach (var meshIndex in geometryNode.SceneNode.MeshIndices)
            {
                var mesh = Scene.Meshes[meshIndex];
                // RootSkeletalNode is null when skeleton loading was skipped, which yields
                // vertices without bone weights.
                var vertices = MeshVerticesInitializer.InitializeVertices(mesh, RootSkeletalNode);
                var actorMesh = new ActorMesh(geometryNode, mesh, vertices);

                geometryNode.AddMesh(actorMesh);
            }
        }

        private void LoadChildrenForGeometryNode(GeometryNode geometryNode)
        {
            mCancellation.ThrowIfCancellationRequested();

            var sceneNode = geometryNode.SceneNode;

            // All direct children are created and attached before any of them is expanded by the
            // second loop.
            for (var i = 0; i < sceneNode.Children.Count; i++)
            {
                mCancellation.ThrowIfCancellationRequested();

                var childSceneNode = sceneNode.Children[i];
                var childGeometryNode = CreateGeometryNode(childSceneNode, geometryNode);
                
                geometryNode.AddChild(childGeometryNode);
            }

            for (var i = 0; i < geometryNode.Children.Count; i++)
            {
                LoadChildrenForGeometryNode(geometryNode.Children[i]);
            }
        }

        private void LoadChildrenForSkeletalNode(SkeletalNode skeletalNode)
        {
            mCancellation.ThrowIfCancellationRequested();

            // Skeletal children are created from the scene node's children first, then the
            // following loop descends into the children the skeletal node now holds.
            for (var i = 0; i < skeletalNode.SceneNode.ChildCount; i++)
            {
                mCancellation.ThrowIfCancellationRequested();

                var sceneNodeChild = skeletalNode.SceneNode.Children[i];
                skeletalNode.AddChildForSceneNode(sceneNodeChild);
            }

            foreach (var child in skeletalNode.Children)
            {
                LoadChildrenForSkeletalNode(child);
            }
        }

        /// <summary>
        /// For each node returned by Ancestors() of the bone's skeletal node, the flag is set when
        /// neither that node nor any of its direct children lists the mesh index. Example: a bone
        /// sits under B, which sits under A, and mesh 2 is attached to A. A holds mesh 2 and stays
        /// unflagged, while B is flagged if no child of B holds mesh 2. The flag is only ever set
        /// to true here.
        /// </summary>
        private void CheckIfNodeIsNecessaryForTransformations(Mesh mesh, int meshIndex, Bone bone)
        {
            var skeletalNode = RootSkeletalNode.FindByName(bone.Name);

            foreach (var ancestorSkeletalNode in skeletalNode.Ancestors())
            {
                if (!ancestorSkeletalNode.SceneNode.MeshIndices.Contains(meshIndex))
                {
                    if (!ancestorSkeletalNode.Children.Any(p => p.SceneNode.MeshIndices.Contains(meshIndex)))
                    {
                        ancestorSkeletalNode.IsNecessaryForTransformations = true;
                    }
                }
            }
        }
    }
}
