/*
 * Helpers over an Assimp scene. The bounding box is computed by walking the node tree, moving each
 * mesh vertex by the transform accumulated down to its node, and widening running min and max
 * values. A face's index count maps to an OpenGL primitive type. Materials and their texture slots
 * are enumerated lazily.
 */
namespace Connecter.Components
{
    using Assimp;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using OpenTK.Graphics.OpenGL;
    using PrimitiveType = OpenTK.Graphics.OpenGL.PrimitiveType;

    using Sybelio.Graphics;

    internal static class SceneExtensions
    {
        public static AxisAlignedBoundingBox GetSceneBoundingBox(this Scene scene)
        {
            // The ±1e10 seeds are replaced by the first vertex; a scene with no vertices returns
            // the seeds themselves, with min above max.
            var min = new Vector3D(1e+10f, 1e+10f, 1e+10f);
            var max = new Vector3D(-1e+10f, -1e+10f, -1e+10f);
            scene.GetSceneBoundingBox(ref min, ref max);
            return new AxisAlignedBoundingBox(min.ToOpenTKVector(), max.ToOpenTKVector());
        }

        private static void GetSceneBoundingBox(this Scene scene, ref Vector3D sceneMin, ref Vector3D sceneMax)
        {
            // The root's own transform is the starting accumulated transform for the walk.
            scene.ComputeBoundingBox(scene.RootNode, scene.RootNode.Transform, ref sceneMin, ref sceneMax);
        }

        private static void ComputeBoundingBox(this Scene scene, Node node, Matrix4x4 thisNodeTransform, ref Vector3D min, ref Vector3D max)
        {
            if (node.HasMeshes)
            {
                foreach (int meshIndex in node.MeshIndices)
                {
                    Mesh mesh = scene.Meshes[meshIndex];
                    for (int v = 0; v < mesh.VertexCount; v++)
                    {
                        Vector3D vec = mesh.Vertices[v];
                        // Applying the accumulated node transform puts the bounds in scene space
                        // instead of each mesh's local space.
                        vec = thisNodeTransform * vec;

                        min.X = Math.Min(min.X, vec.X);
                        min.Y = Math.Min(min.Y, vec.Y);
                        min.Z = Math.Min(min.Z, vec.Z);

                        max.X = Math.Max(max.X, vec.X);
                        max.Y = Math.Max(max.Y, vec.Y);
                        max.Z = Math.Max(max.Z, vec.Z);
                    }
                }
            }

            for (int i = 0; i < node.ChildCount; i++)
            {
                Node child = node.Children[i];
                // Combines the parent's accumulated transform with the child's own, so each level
                // of the tree compounds the transforms above it.
                Matrix4x4 nextTransform = thisNodeTransform.MultiplyEx(child.Transform);
                scene.ComputeBoundingBox(child, nextTransform, ref min, ref max);
            }
        }

        public static PrimitiveType GetFaceType(this Face face)
        {
            switch (face.IndexCount)
            {
                case 1:
                    return PrimitiveType.Points;
                case 2:
                    return PrimitiveType.Lines;
                case 3:
                    return PrimitiveType.Triangles;
                default:
                    // Four or more indices, and also zero, give Polygon.
                    return PrimitiveType.Polygon;
            }
        }

        public static IEnumerable<Material> EnumerateMaterials(this Scene scene)
        {
            for (int i = 0; i < scene.Materials.Count; i++)
            {
                // Lazy: the materials are read on each enumeration, not copied.
                yield return scene.Materials[i];
            }
        }

        public static IEnumerable<TextureSlot> EnumerateTextureSlots(this Scene scene)
        {
            for (int i = 0; i < scene.Materials.Count; i++)
            {
                Material mat = scene.Materials[i];
                // Texture slots of every material are flattened in material order; a texture used
                // by several materials appears once per material.
                TextureSlot[] slots = mat.GetAllMaterialTextures();
                for (int index = 0; index < slots.Length; index++)
                {
                    TextureSlot slot = slots[index];
                    yield return slot;
                }
            }
        }
    }
}
