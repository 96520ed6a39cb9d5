using System;
using System.IO;
using System.Linq;
using Assimp;
using Assimp.Configs;
using FilePreviewGeneratorLibrary;
using Xunit;

namespace Connecter.Tests.Graphics
{
    /// <summary>
    /// Imports through the native assimp library (Debian package libassimp5).
    /// </summary>
    public class AssimpImportTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public AssimpImportTests()
        {
            Directory.CreateDirectory(mDirectory);
            File.WriteAllText(Path.Combine(mDirectory, "quad.mtl"),
                "newmtl red\nKd 1 0 0\nKs 0.5 0.5 0.5\nNs 10\nmap_Kd missing.png\n");
            // A quad in the XY plane, 2 x 1, without normals.
            File.WriteAllText(Path.Combine(mDirectory, "quad.obj"),
                "mtllib quad.mtl\no Quad\nv 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nusemtl red\nf 1/1 2/2 3/3 4/4\n");
        }

        public void Dispose()
        {
            Directory.Delete(mDirectory, true);
        }

        [Fact]
        public void ImportsMeshesNodesAndMaterials()
        {
            Scene scene;
            using (var context = new AssimpContext())
            {
                context.SetConfig(new NormalSmoothingAngleConfig(66));
                scene = context.ImportFile(Path.Combine(mDirectory, "quad.obj"), PostProcessPreset.TargetRealTimeMaximumQuality);
            }

            var mesh = scene.Meshes.Single();
            // Triangulated into two triangles over the four corners, with generated normals.
            Assert.Equal(2, mesh.Faces.Count);
            Assert.All(mesh.Faces, f => Assert.Equal(3, f.IndexCount));
            Assert.Equal(4, mesh.VertexCount);
            Assert.True(mesh.HasNormals);
            Assert.All(mesh.Normals, n => Assert.Equal(1f, Math.Abs(n.Z), 4));
            Assert.True(mesh.HasTextureCoords(0));
            Assert.Equal(PrimitiveType.Triangle, mesh.PrimitiveType);
            Assert.Equal(2f, mesh.Vertices.Max(v => v.X));

            var meshNode = scene.RootNode.Children.Single(n => n.Name == "Quad");
            Assert.Same(scene.RootNode, meshNode.Parent);
            Assert.Equal(mesh, scene.Meshes[meshNode.MeshIndices.Single()]);

            var material = scene.Materials[mesh.MaterialIndex];
            Assert.Equal("red", material.Name);
            Assert.True(material.HasColorDiffuse);
            Assert.Equal(new Color4D(1, 0, 0, 1), material.ColorDiffuse);
            Assert.Equal(10f, material.Shininess);
            var slot = material.GetAllMaterialTextures().Single();
            Assert.Equal("missing.png", slot.FilePath);
            Assert.Equal(TextureType.Diffuse, slot.TextureType);
        }

        /// <summary>
        /// A glTF triangle skinned to one joint ("Bone", inverse bind matrix moving x by -1) whose
        /// animation "Move" translates it up by 2 and turns it 90 degrees about Z over one second.
        /// </summary>
        private const string SkinnedGltf = @"{""asset"":{""version"":""2.0""},""scene"":0,""scenes"":[{""nodes"":[0,1]}],""nodes"":[{""name"":""Mesh"",""mesh"":0,""skin"":0},{""name"":""Bone"",""translation"":[0,0,0]}],""meshes"":[{""primitives"":[{""attributes"":{""POSITION"":0,""JOINTS_0"":4,""WEIGHTS_0"":5}}]}],""skins"":[{""joints"":[1],""inverseBindMatrices"":6}],""animations"":[{""name"":""Move"",""samplers"":[{""input"":1,""output"":2},{""input"":1,""output"":3}],""channels"":[{""sampler"":0,""target"":{""node"":1,""path"":""translation""}},{""sampler"":1,""target"":{""node"":1,""path"":""rotation""}}]}],""buffers"":[{""byteLength"":224,""uri"":""data:application/octet-stream;base64,AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAAAAAAAAAAgD8AAAAAAAAAAAAAAAAAAAAAAAAAQAAAAAAAAAAAAAAAAAAAAAAAAIA/AAAAAAAAAADzBDU/8wQ1PwAAAAAAAAAAAAAAAAAAgD8AAAAAAAAAAAAAAAAAAIA/AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAgD8AAAAAAAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAAAAAAAAAAAAAIA/AAAAAAAAgL8AAAAAAAAAAAAAgD8=""}],""bufferViews"":[{""buffer"":0,""byteOffset"":0,""byteLength"":36},{""buffer"":0,""byteOffset"":36,""byteLength"":8},{""buffer"":0,""byteOffset"":44,""byteLength"":24},{""buffer"":0,""byteOffset"":68,""byteLength"":32},{""buffer"":0,""byteOffset"":100,""byteLength"":12},{""buffer"":0,""byteOffset"":112,""byteLength"":48},{""buffer"":0,""byteOffset"":160,""byteLength"":64}],""accessors"":[{""bufferView"":0,""componentType"":5126,""count"":3,""type"":""VEC3"",""min"":[0,0,0],""max"":[1,1,0]},{""bufferView"":1,""componentType"":5126,""count"":2,""type"":""SCALAR"",""min"":[0],""max"":[1]},{""bufferView"":2,""componentType"":5126,""count"":2,""type"":""VEC3""},{""bufferView"":3,""componentType"":5126,""count"":2,""type"":""VEC4""},{""bufferView"":4,""componentType"":5121,""count"":3,""type"":""VEC4""},{""bufferView"":5,""componentType"":5126,""count"":3,""type"":""VEC4""},{""bufferView"":6,""componentType"":5126,""count"":1,""type"":""MAT4""}]}";

        [Fact]
        public void ImportsBonesAndNodeAnimations()
        {
            var path = Path.Combine(mDirectory, "skinned.gltf");
            File.WriteAllText(path, SkinnedGltf);

            Scene scene;
            using (var context = new AssimpContext())
            {
                scene = context.ImportFile(path, PostProcessSteps.None);
            }

            var bone = scene.Meshes.Single().Bones.Single();
            Assert.Equal("Bone", bone.Name);
            Assert.Equal(new[] { 0, 1, 2 }, bone.VertexWeights.Select(w => w.VertexID));
            Assert.All(bone.VertexWeights, w => Assert.Equal(1f, w.Weight));
            // Row-major: the translation is in the fourth column.
            Assert.Equal(-1f, bone.OffsetMatrix.A4);
            Assert.Equal(1f, bone.OffsetMatrix.D4);

            var animation = scene.Animations.Single();
            Assert.Equal("Move", animation.Name);
            Assert.True(animation.TicksPerSecond > 0);
            Assert.Equal(animation.TicksPerSecond, animation.DurationInTicks);
            var channel = animation.NodeAnimationChannels.Single();
            Assert.Equal("Bone", channel.NodeName);
            Assert.Equal(2f, channel.PositionKeys.Last().Value.Y);
            Assert.Equal(animation.DurationInTicks, channel.PositionKeys.Last().Time);
            var turn = channel.RotationKeys.Last().Value;
            Assert.Equal(0.7071f, turn.W, 3);
            Assert.Equal(0.7071f, turn.Z, 3);
        }

        [Fact]
        public void ImportFailuresAreReported()
        {
            using (var context = new AssimpContext())
            {
                Assert.Throws<FileNotFoundException>(() => context.ImportFile(Path.Combine(mDirectory, "none.obj"), PostProcessSteps.None));
                Assert.Throws<AssimpException>(() =>
                    context.ImportFileFromStream(new MemoryStream(new byte[] { 1, 2, 3 }), PostProcessSteps.None, "obj"));
            }
        }

        [Fact]
        public void PreviewMaterialsCollectMissingTexturesWithoutFailing()
        {
            var scenePath = Path.Combine(mDirectory, "quad.obj");
            Scene scene;
            using (var context = new AssimpContext())
            {
                scene = context.ImportFile(scenePath, PostProcessSteps.Triangulate);
            }

            using (var materials = new MaterialManager(scene))
            {
                var result = materials.LoadMaterials(scenePath);

                Assert.True(result.HasTextures);
                var error = Assert.IsType<FileNotFoundException>(result.Exceptions.Single());
                Assert.Equal(Path.Combine(mDirectory, "missing.png"), error.FileName);
                Assert.False(materials.HasTextures);
            }
        }
    }
}
