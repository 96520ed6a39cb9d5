// Stand-in for AssimpNet: copies a native aiScene into the managed classes before it is released.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Assimp
{
    internal static class SceneReader
    {
        public static Scene Read(IntPtr scenePtr)
        {
            var native = Marshal.PtrToStructure<NativeMethods.AiScene>(scenePtr);
            var scene = new Scene();

            foreach (var meshPtr in ReadPointers(native.Meshes, native.NumMeshes))
            {
                scene.Meshes.Add(ReadMesh(meshPtr));
            }
            foreach (var materialPtr in ReadPointers(native.Materials, native.NumMaterials))
            {
                scene.Materials.Add(ReadMaterial(materialPtr));
            }
            foreach (var texturePtr in ReadPointers(native.Textures, native.NumTextures))
            {
                scene.Textures.Add(ReadTexture(texturePtr));
            }
            foreach (var animationPtr in ReadPointers(native.Animations, native.NumAnimations))
            {
                scene.Animations.Add(ReadAnimation(animationPtr));
            }

            if (native.RootNode != IntPtr.Zero)
            {
                scene.RootNode = ReadNode(native.RootNode, null);
            }

            return scene;
        }

        private static IntPtr[] ReadPointers(IntPtr array, uint count)
        {
            var pointers = new IntPtr[count];
            for (var i = 0; i < count; i++)
            {
                pointers[i] = Marshal.ReadIntPtr(array, i * IntPtr.Size);
            }
            return pointers;
        }

        private static T[] ReadArray<T>(IntPtr array, uint count) where T : struct
        {
            var items = new T[count];
            if (array == IntPtr.Zero)
            {
                return new T[0];
            }
            var size = Marshal.SizeOf<T>();
            for (var i = 0; i < count; i++)
            {
                items[i] = Marshal.PtrToStructure<T>(array + (i * size));
            }
            return items;
        }

        private static Node ReadNode(IntPtr nodePtr, Node parent)
        {
            var native = Marshal.PtrToStructure<NativeMethods.AiNode>(nodePtr);
            var node = new Node(native.Name.GetString(), parent) { Transform = native.Transformation };

            if (native.NumMeshes > 0)
            {
                var indices = new int[native.NumMeshes];
                Marshal.Copy(native.Meshes, indices, 0, indices.Length);
                node.MeshIndices.AddRange(indices);
            }

            foreach (var childPtr in ReadPointers(native.Children, native.NumChildren))
            {
                node.Children.Add(ReadNode(childPtr, node));
            }

            return node;
        }

        private static Mesh ReadMesh(IntPtr meshPtr)
        {
            var native = Marshal.PtrToStructure<NativeMethods.AiMesh>(meshPtr);
            var mesh = new Mesh
            {
                Name = native.Name.GetString(),
                PrimitiveType = (PrimitiveType)native.PrimitiveTypes,
                MaterialIndex = (int)native.MaterialIndex,
            };

            var vertexCount = native.NumVertices;
            mesh.Vertices.AddRange(ReadArray<Vector3D>(native.Vertices, vertexCount));
            mesh.Normals.AddRange(ReadArray<Vector3D>(native.Normals, vertexCount));

            for (var c = 0; c < Mesh.MaxVertexColorChannels; c++)
            {
                mesh.VertexColorChannels[c].AddRange(ReadArray<Color4D>(native.Colors[c], vertexCount));
            }
            for (var t = 0; t < Mesh.MaxTextureCoordinateChannels; t++)
            {
                mesh.TextureCoordinateChannels[t].AddRange(ReadArray<Vector3D>(native.TextureCoords[t], vertexCount));
            }

            foreach (var nativeFace in ReadArray<NativeMethods.AiFace>(native.Faces, native.NumFaces))
            {
                var face = new Face();
                if (nativeFace.NumIndices > 0)
                {
                    var indices = new int[nativeFace.NumIndices];
                    Marshal.Copy(nativeFace.Indices, indices, 0, indices.Length);
                    face.Indices.AddRange(indices);
                }
                mesh.Faces.Add(face);
            }

            foreach (var bonePtr in ReadPointers(native.Bones, native.NumBones))
            {
                var nativeBone = Marshal.PtrToStructure<NativeMethods.AiBone>(bonePtr);
                var bone = new Bone { Name = nativeBone.Name.GetString(), OffsetMatrix = nativeBone.OffsetMatrix };
                foreach (var w in ReadArray<NativeMethods.AiVertexWeight>(nativeBone.Weights, nativeBone.NumWeights))
                {
                    bone.VertexWeights.Add(new VertexWeight((int)w.VertexId, w.Weight));
                }
                mesh.Bones.Add(bone);
            }

            return mesh;
        }

        private static Material ReadMaterial(IntPtr materialPtr)
        {
            var material = new Material();

            var name = new NativeMethods.AiString();
            if (NativeMethods.aiGetMaterialString(materialPtr, "?mat.name", 0, 0, ref name) == NativeMethods.AiReturnSuccess)
            {
                material.Name = name.GetString();
            }

            Color4D color;
            if (NativeMethods.aiGetMaterialColor(materialPtr, "$clr.diffuse", 0, 0, out color) == NativeMethods.AiReturnSuccess)
            {
                material.ColorDiffuse = color;
            }
            if (NativeMethods.aiGetMaterialColor(materialPtr, "$clr.ambient", 0, 0, out color) == NativeMethods.AiReturnSuccess)
            {
                material.ColorAmbient = color;
            }
            if (NativeMethods.aiGetMaterialColor(materialPtr, "$clr.specular", 0, 0, out color) == NativeMethods.AiReturnSuccess)
            {
                material.ColorSpecular = color;
            }
            if (NativeMethods.aiGetMaterialColor(materialPtr, "$clr.emissive", 0, 0, out color) == NativeMethods.AiReturnSuccess)
            {
                material.ColorEmissive = color;
            }

            float value;
            if (NativeMethods.aiGetMaterialFloatArray(materialPtr, "$mat.shininess", 0, 0, out value, IntPtr.Zero) == NativeMethods.AiReturnSuccess)
            {
                material.Shininess = value;
            }
            if (NativeMethods.aiGetMaterialFloatArray(materialPtr, "$mat.shinpercent", 0, 0, out value, IntPtr.Zero) == NativeMethods.AiReturnSuccess)
            {
                material.ShininessStrength = value;
            }
            if (NativeMethods.aiGetMaterialFloatArray(materialPtr, "$mat.opacity", 0, 0, out value, IntPtr.Zero) == NativeMethods.AiReturnSuccess)
            {
                material.Opacity = value;
            }

            foreach (TextureType type in Enum.GetValues(typeof(TextureType)))
            {
                if (type == TextureType.None)
                {
                    continue;
                }

                var count = NativeMethods.aiGetMaterialTextureCount(materialPtr, (int)type);
                for (uint i = 0; i < count; i++)
                {
                    var path = new NativeMethods.AiString();
                    var mapModes = new int[3];
                    int mapping, op;
                    uint uvIndex, flags;
                    float blend;
                    if (NativeMethods.aiGetMaterialTexture(materialPtr, (int)type, i, ref path, out mapping, out uvIndex,
                            out blend, out op, mapModes, out flags) == NativeMethods.AiReturnSuccess)
                    {
                        material.AddMaterialTexture(new TextureSlot(path.GetString(), type));
                    }
                }
            }

            return material;
        }

        /// <summary>
        /// A height of 0 marks a compressed texture whose width is its size in bytes.
        /// </summary>
        private static EmbeddedTexture ReadTexture(IntPtr texturePtr)
        {
            var native = Marshal.PtrToStructure<NativeMethods.AiTexture>(texturePtr);
            var texture = new EmbeddedTexture();

            if (native.Height == 0)
            {
                texture.IsCompressed = true;
                texture.CompressedFormatHint = Encoding.ASCII.GetString(native.FormatHint).TrimEnd('\0');
                texture.CompressedData = new byte[native.Width];
                Marshal.Copy(native.Data, texture.CompressedData, 0, texture.CompressedData.Length);
            }
            else
            {
                texture.Width = (int)native.Width;
                texture.Height = (int)native.Height;
                texture.NonCompressedData = ReadArray<Texel>(native.Data, native.Width * native.Height);
            }

            return texture;
        }

        private static Animation ReadAnimation(IntPtr animationPtr)
        {
            var native = Marshal.PtrToStructure<NativeMethods.AiAnimation>(animationPtr);
            var animation = new Animation
            {
                Name = native.Name.GetString(),
                DurationInTicks = native.Duration,
                TicksPerSecond = native.TicksPerSecond,
            };

            foreach (var channelPtr in ReadPointers(native.Channels, native.NumChannels))
            {
                var nativeChannel = Marshal.PtrToStructure<NativeMethods.AiNodeAnim>(channelPtr);
                var channel = new NodeAnimationChannel { NodeName = nativeChannel.NodeName.GetString() };

                foreach (var key in ReadArray<NativeMethods.AiVectorKey>(nativeChannel.PositionKeys, nativeChannel.NumPositionKeys))
                {
                    channel.PositionKeys.Add(new VectorKey(key.Time, key.Value));
                }
                foreach (var key in ReadArray<NativeMethods.AiQuatKey>(nativeChannel.RotationKeys, nativeChannel.NumRotationKeys))
                {
                    channel.RotationKeys.Add(new QuaternionKey(key.Time, key.Value));
                }
                foreach (var key in ReadArray<NativeMethods.AiVectorKey>(nativeChannel.ScalingKeys, nativeChannel.NumScalingKeys))
                {
                    channel.ScalingKeys.Add(new VectorKey(key.Time, key.Value));
                }

                animation.NodeAnimationChannels.Add(channel);
            }

            return animation;
        }
    }
}
