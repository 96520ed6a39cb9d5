/*
 * Builds renderer input from viewer settings and measures Assimp scenes. CreateContext maps
 * shading mode and colors into a PreviewGenerationContext with no invalidate flags.
 * GetSceneBoundingBox walks the node tree from the root, accumulating one transform per node. It
 * grows a shared min/max pair over every transformed vertex of every mesh reached.
 */
using System;
using System.Linq;
using Assimp;
using Sybelio.OpenGL;
using FilePreviewGeneratorLibrary;
using OpenTK;
using OpenTK.Graphics;
using Math = System.Math;

namespace Connecter.Model
{
    internal static class SceneExtensions
    {

        public static PreviewGenerationContext CreateContext(this IModelRenderingSettings modelRenderingSettings)
        {
            return new PreviewGenerationContext
            {
                RenderMode = modelRenderingSettings.ShadingMode.ToRenderMode(),
                BackgroundColor = Color4Extensions.ToOpenTKColor(modelRenderingSettings.BackgroundColor),
                WireframeColor = Color4Extensions.ToOpenTKColor(modelRenderingSettings.WireframeColor),
                RendererInvalidateFlags = RendererFlagsInvalidate.None
            };
        }

        public static AxisAlignedBoundingBox GetSceneBoundingBox(this Assimp.Scene scene)
        {
            // The extremes start at opposite ends, so the first vertex replaces both. A vertex
            // (1,2,3) gives min = max = (1,2,3). A scene with no vertices keeps min above max, an
            // inverted box.
            var min = new Vector3D(1e10f, 1e10f, 1e10f);
            var max = new Vector3D(-1e10f, -1e10f, -1e10f);

            GetSceneBoundingBox(scene, ref min, ref max);

            return new AxisAlignedBoundingBox(min.ToOpenTKVector(), max.ToOpenTKVector());
        }

        private static void GetSceneBoundingBox(Assimp.Scene scene, ref Vector3D sceneMin, ref Vector3D sceneMax)
        {
            // The root's own transform is the starting matrix, so vertices directly on the root
            // are already placed by it.
            ComputeBoundingBox(scene, scene.RootNode, scene.RootNode.Transform, ref sceneMin, ref sceneMax);
        }

        private static void ComputeBoundingBox(Assimp.Scene scene, Assimp.Node node, Assimp.Matrix4x4 thisNodeTransform, ref Vector3D min, ref Vector3D max)
        {
            if (node.HasMeshes)
            {
                // base all bounding box computations on the "model/scene" space, i.e. respect the global
                // transformation matrix specified in the file

                // get all vertices that belong to the meshes of this node
                foreach (var meshIndex in node.MeshIndices)
                {
                    var mesh = scene.Meshes[meshIndex];
                    for (var i = 0; i < mesh.VertexCount; i++)
                    {
                        var vertex = mesh.Vertices[i];
                        // Vertices are placed in scene space with the accumulated transform, so
                        // the box spans where meshes appear rather than their raw local
                        // coordinates.
                        vertex = thisNodeTransform*vertex;

                        min.X = Math.Min(min.X, vertex.X);
                        min.Y = Math.Min(min.Y, vertex.Y);
                        min.Z = Math.Min(min.Z, vertex.Z);
                        max.X = Math.Max(max.X, vertex.X);
                        max.Y = Math.Max(max.Y, vertex.Y);
                        max.Z = Math.Max(max.Z, vertex.Z);
                    }
                }
            }
            // process all children
            for (var i = 0; i < node.ChildCount; i++)
            {
                var child = node.Children[i];
                // The child's matrix is combined with the parent's accumulated one and passed
                // down. Deeper nodes therefore carry the whole chain of transforms from the root.
                Matrix4x4 transMatrix =
                    MathExtensions.MultiplyEx(thisNodeTransform, child.Transform);

                ComputeBoundingBox(scene, child, transMatrix, ref min, ref max);
            }
        }
    }
}
