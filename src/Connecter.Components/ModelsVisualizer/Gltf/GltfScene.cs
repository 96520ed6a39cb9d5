/*
 * Holds a glTF scene as a list of root nodes with animations, a camera and a single main light,
 * and exposes it through IScene. Its bounding box is computed on each read by walking every root
 * node's subtree and transforming each mesh vertex into world space. Disposing the scene disposes
 * its root nodes.
 */
using System.Collections.Generic;
using Connecter.Components;
using OpenTK;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfScene : IScene, System.IDisposable
    {
        /// <summary>
        /// Filled only through AddRootNode and exposed read-only, both as GltfNode and through the
        /// IScene view.
        /// </summary>
        private readonly List<GltfNode> mRootNodes;

        public string Name { get; set; }
        public IReadOnlyList<GltfNode> RootNodes => mRootNodes;
        public List<GltfAnimation> Animations { get; set; }

        /// <summary>
        /// Recomputed on every get, with no caching. The box starts inverted at ±1e10, so a scene
        /// with no mesh vertices yields min (1e10, 1e10, 1e10) and max (-1e10, -1e10, -1e10).
        /// </summary>
        public AxisAlignedBoundingBox BoundingBox 
        {
            get
            {
                var min = new Vector3(1e+10f, 1e+10f, 1e+10f);
                var max = new Vector3(-1e+10f, -1e+10f, -1e+10f);

                foreach (var node in RootNodes)
                {
                    ComputeBoundingBox(node, ref min, ref max);
                }

                return new AxisAlignedBoundingBox(min, max);
            }
        }

        public ICamera Camera { get; set; }
        /// <summary>
        /// MainLight and Lights stay null until ChangeMainLight is first called.
        /// </summary>
        public ILight MainLight { get; private set; }
        public IReadOnlyList<ILight> Lights { get; private set; }

        IEnumerable<ISceneNode> IScene.RootNodes => this.RootNodes;

        public GltfScene()
        {
            mRootNodes = new List<GltfNode>();
            Animations = new List<GltfAnimation>();
        }

        /// <summary>
        /// Lights always holds exactly the main light, replacing any earlier list.
        /// </summary>
        public void ChangeMainLight(ILight light)
        {
            MainLight = light;
            Lights = new ILight[] { MainLight };
        }

        public void AddRootNode(GltfNode node)
        {
            mRootNodes.Add(node);
        }

        public void DisableAdditionaLights()
        {
        }

        /// <summary>
        /// Expands min and max in place with each vertex of each mesh chunk, then recurses into the
        /// children with the same running bounds.
        /// </summary>
        private void ComputeBoundingBox(GltfNode node, ref Vector3 min, ref Vector3 max)
        {
            if (node.HasMesh)
            {
                foreach (var chunk in node.Mesh.Chunks)
                {
                    for (int i = 0; i < chunk.Vertices.Count; i++)
                    {
                        var vertex = chunk.Vertices[i];
                        // Vertices are stored in node-local space; the node's local-to-world
                        // matrix puts them in the scene's shared frame before comparison.
                        vertex = node.LocalToWorldMatrix.Transform(vertex);

                        min.X = System.Math.Min(min.X, vertex.X);
                        min.Y = System.Math.Min(min.Y, vertex.Y);
                        min.Z = System.Math.Min(min.Z, vertex.Z);
                        max.X = System.Math.Max(max.X, vertex.X);
                        max.Y = System.Math.Max(max.Y, vertex.Y);
                        max.Z = System.Math.Max(max.Z, vertex.Z);
                    }
                }
            }

            for (int i = 0; i < node.Children.Count; i++)
            {
                var childNode = node.Children[i];
                ComputeBoundingBox(childNode, ref min, ref max);
            }
        }

        /// <summary>
        /// Only root nodes are disposed here.
        /// </summary>
        public void Dispose()
        {
            foreach (var node in mRootNodes)
            {
                node.Dispose();
            }
        }
    }
}
