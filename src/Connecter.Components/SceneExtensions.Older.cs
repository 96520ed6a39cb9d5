/*
 * Extension helpers for an Assimp scene. A recursive walk from the root node builds a scene-space
 * axis-aligned bounding box from the vertices of the meshes the nodes reference, with each vertex
 * transformed by its node's accumulated matrix. Other helpers map a face's index count to an
 * OpenGL primitive type and lazily yield the scene's materials and their texture slots.
 */
using System;
using OpenTK.Graphics.OpenGL;
using Assimp;
using Sybelio.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components
{
    static class SceneExtensions
    {
        public static AxisAlignedBoundingBox GetSceneBoundingBox(this Scene scene)
        {
            // The bounds start inverted at plus and minus 1e10, so the first vertex replaces both;
            // a scene with no vertices returns this inverted box unchanged.
            var minimum = new Vector3D(1e+10f, 1e+10f, 1e+10f);
            var maximum = new Vector3D(-1e+10f, -1e+10f, -1e+10f);
            GetSceneBoundingBox(scene, ref minimum, ref maximum);
            return new AxisAlignedBoundingBox(minimum.ToOpenTKVector(), maximum.ToOpenTKVector());
        }

        static void GetSceneBoundingBox(Scene scene, ref Vector3D sceneMin, ref Vector3D sceneMax)
        {
            // The root's own transform is the starting matrix, and each child's matrix is built
            // onto its parent's during recursion.
            ComputeBoundingBox(scene, scene.RootNode, scene.RootNode.Transform, ref sceneMin, ref sceneMax);
        }

        static void ComputeBoundingBox(Scene scene, Node node, Matrix4x4 thisNodeTransform, ref Vector3D min, ref Vector3D max)
        {
            if (node.HasMeshes)
            {
                foreach (var meshIndex in node.MeshIndices)
                {
                    var mesh = scene.Meshes[meshIndex];
                    for (int i = 0, vertexCount = mesh.VertexCount; i < vertexCount; i++)
                    {
                        var v = mesh.Vertices[i];
                        // Applying the accumulated node matrix puts the box in scene space rather
                        // than mesh-local space.
                        v = thisNodeTransform * v;
                        min.X = Math.Min(min.X, v.X);
                        min.Y = Math.Min(min.Y, v.Y);
                        min.Z = Math.Min(min.Z, v.Z);

                        max.X = Math.Max(max.X, v.X);
                        max.Y = Math.Max(max.Y, v.Y);
                        max.Z = Math.Max(max.Z, v.Z);
                    }
                }
            }

            for (var i = 0; i < node.ChildCount; i++)
            {
                var child = node.Children[i];
                // The child's matrix comes from the parent's accumulated one via MultiplyEx, so
                // nested nodes carry every ancestor's transform.
                var childTransform = thisNodeTransform.MultiplyEx(child.Transform);
                ComputeBoundingBox(scene, child, childTransform, ref min, ref max);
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

                // An index count of 4 or more, such as a quad, maps to Polygon, and so does a
                // count of 0.
                default:
                    return PrimitiveType.Polygon;
            }
        }

        public static IEnumerable<Material> EnumerateMaterials(this Scene scene)
        {
            for(int i = 0; i < scene.Materials.Count; i ++)
            {
                yield return scene.Materials[i];
            }
        }

        public static IEnumerable<TextureSlot> EnumerateTextureSlots(this Scene scene)
        {
            for (int i = 0; i < scene.Materials.Count; i++)
            {
                var mat = scene.Materials[i];
                // There is no deduplication, so a texture used by two materials is yielded twice.
                var texSlot = mat.GetAllMaterialTextures();
                for (int l = 0; l < texSlot.Length; l++)
                {
                    yield return texSlot[l];
                }
            }
        }
    }
}
