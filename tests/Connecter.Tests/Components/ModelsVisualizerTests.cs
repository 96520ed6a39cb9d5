using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Connecter.Components;
using Connecter.Components.ModelsVisualizer;
using Connecter.Components.ModelsVisualizer.Assimp;
using Connecter.Components.ModelsVisualizer.Gltf;
using Connecter.Components.ModelsVisualizer.MaterialVisualizer;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.IO;
using Connecter.Model;
using OpenTK;
using Sybelio.Graphics;
using Xunit;

namespace Connecter.Tests.Components
{
    /// <summary>
    /// The model viewer's UI-free cores: a model file read into the viewer's scene (through the
    /// native assimp library), and the choice of PBR maps from texture file names.
    /// </summary>
    public class ModelsVisualizerTests : IDisposable
    {
        // A tetrahedron 2 wide, 1 high and 0.5 deep, one triangle per face.
        private const string TetrahedronObj = "o Tetra\nv 0 0 0\nv 2 0 0\nv 0 1 0\nv 0 0 0.5\nf 1 3 2\nf 1 2 4\nf 1 4 3\nf 2 3 4\n";

        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public ModelsVisualizerTests()
        {
            Directory.CreateDirectory(mDirectory);
        }

        public void Dispose()
        {
            Directory.Delete(mDirectory, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoadsAModelIntoTheSceneWithCameraFittedToItsBounds(bool fromBytes)
        {
            var path = Path.Combine(mDirectory, "tetra.obj");
            File.WriteAllText(path, TetrahedronObj);
            var source = fromBytes
                ? AssimpSceneSource.ForBytes(File.ReadAllBytes(path), path.ToFilePath().FileExtension)
                : AssimpSceneSource.ForFilePath(path.ToFilePath());

            var loader = new AssimpSceneLoader(new sybelio.IO.FileSystem(), source, new Viewport(400, 300), AssimpSceneLoadOptions.None, CancellationToken.None);
            loader.Run();

            Assert.True(loader.HasScene);
            var scene = loader.Scene;
            var mesh = AllGeometryNodes(scene.RootGeometryNode).SelectMany(n => n.Meshes).Single();
            Assert.Equal(12, mesh.Indices.Count);
            Assert.Equal(2f, scene.BoundingBox.Width, 4);
            Assert.Equal(0.5f, scene.BoundingBox.Depth, 4);

            // Four times the largest side (2) in front of the box, looking at its centre; a model
            // no deeper than one unit gets the near clip plane of small models.
            var camera = scene.Camera;
            Assert.Equal(new Vector3(1f, 0.5f, 8.5f), camera.Position);
            Assert.Equal(0.01f, camera.ClipPlaneNear);
            Assert.True(Vector3.Dot(camera.Direction, -Vector3.UnitZ) > 0.99f);
        }

        [Fact]
        public void TheCameraProjectsWithTheFieldOfViewGivenInDegrees()
        {
            var camera = new CameraGL(new Viewport(400, 300));

            // 45 degrees when nothing is set: 1 / tan(22.5 degrees) on the vertical axis.
            Assert.Equal(2.4142f, camera.ProjectionMatrix.M22, 3);

            camera.FieldOfview = 90;
            Assert.Equal(1f, camera.ProjectionMatrix.M22, 3);
        }

        [Fact]
        public void ModelThatCannotBeImportedFailsTheLoad()
        {
            var path = Path.Combine(mDirectory, "broken.obj");
            File.WriteAllBytes(path, new byte[] { 0, 1, 2, 3 });

            var loader = new AssimpSceneLoader(new sybelio.IO.FileSystem(), AssimpSceneSource.ForFilePath(path.ToFilePath()), new Viewport(400, 300), AssimpSceneLoadOptions.None, CancellationToken.None);

            Assert.ThrowsAny<Exception>(() => loader.Run());
            Assert.False(loader.HasScene);
        }

        [Theory]
        [InlineData(PbrWorkflowType.MetallicRoughness, "wood_basecolor.png", "wood_roughness.png", "wood_metallic.png", "wood_normal.png")]
        [InlineData(PbrWorkflowType.SpecularGlossiness, "brick_diffuse.jpg", "brick_specular.jpg", "brick_glossiness.jpg")]
        [InlineData(PbrWorkflowType.MetallicRoughness, "stone_albedo.png")]
        [InlineData(PbrWorkflowType.None, "readme.txt", "preview.jpg")]
        public void WorkflowIsRecognizedFromTheTextureNames(PbrWorkflowType expected, params string[] fileNames)
        {
            var service = new PbrWorkflowService(fileNames.Select(n => PbrTextureCandidate.FromFilePath(Path.Combine(mDirectory, n).ToFilePath())));

            Assert.Equal(expected, service.WorkflowType);
        }

        [Fact]
        public void EachFileGoesToTheSlotOfItsLongestMapNameBestNamesFirst()
        {
            var fileNames = new[] { "cacao_albedo.png", "cacao_basecolor.png", "cacao_diffuse.png", "cacao_ao.png", "cacao_roughness.png", "notes.txt" };
            var service = new PbrWorkflowService(fileNames.Select(n => PbrTextureCandidate.FromFilePath(Path.Combine(mDirectory, n).ToFilePath())));

            var result = service.SelectCandidatesForSlots(PbrTextureSlotType.BaseColor, PbrTextureSlotType.AmbientOcclusion, PbrTextureSlotType.Metallic);

            // "basecolor" outranks "albedo"; the diffuse map is the synonym's, tried last.
            Assert.Equal(new[] { "cacao_basecolor.png", "cacao_albedo.png", "cacao_diffuse.png" },
                result.Candidates[PbrTextureSlotType.BaseColor].Select(c => c.FileName.Value));
            // "cacao" holds "ao", but only the file whose longest map name is "ao" is an occlusion map.
            Assert.Equal("cacao_ao.png", result.Candidates[PbrTextureSlotType.AmbientOcclusion].Single().FileName.Value);
            Assert.Empty(result.Candidates[PbrTextureSlotType.Metallic]);
            Assert.Equal(new[] { "cacao_roughness.png", "notes.txt" }, result.GetIgnoredFileNames().Select(n => n.Value));
        }

        [Fact]
        public void MaterialLoadStopsWhenNoWorkflowIsRecognized()
        {
            var files = new[] { "readme.txt", "preview.jpg" }.Select(n => Path.Combine(mDirectory, n).ToFilePath()).ToArray();
            var loader = new PbrMaterialFromFilesLoader(null, NoDefaultTextureProvider.Instance,
                new PbrMaterialFromFilesLoaderParams(files, new MaterialLoadOptions(), CancellationToken.None));

            var result = loader.Load();

            Assert.Equal(PbrMaterialLoadStatus.WorkflowNotRecognized, result.Status);
            Assert.Empty(loader.LoadedTextures);
        }

        [Fact]
        public void TextureNamedByAModelIsLookedForInItsFolderAndOneLevelBelow()
        {
            Directory.CreateDirectory(Path.Combine(mDirectory, "textures"));
            File.WriteAllText(Path.Combine(mDirectory, "textures", "wood.png"), "");
            Directory.CreateDirectory(Path.Combine(mDirectory, "a", "b"));
            File.WriteAllText(Path.Combine(mDirectory, "a", "b", "deep.png"), "");
            var root = mDirectory.ToDirectoryPath();

            var found = new Connecter.Components.ModelsVisualizer.Assimp.TexturePathResolver(new sybelio.IO.FileSystem(), new ResolveTexturePathParams("wood.png", root)).Resolve();
            var tooDeep = new Connecter.Components.ModelsVisualizer.Assimp.TexturePathResolver(new sybelio.IO.FileSystem(), new ResolveTexturePathParams("deep.png", root)).Resolve();
            var embedded = new Connecter.Components.ModelsVisualizer.Assimp.TexturePathResolver(new sybelio.IO.FileSystem(), new ResolveTexturePathParams("*2", root)).Resolve();

            Assert.True(found.IsSuccessful);
            Assert.Equal(Path.Combine(mDirectory, "textures", "wood.png"), found.TexturePath.ExternalFilePath.FullPath);
            Assert.True(tooDeep.HasFailed);
            Assert.IsType<TextureFileNotFoundException>(tooDeep.Exception);
            Assert.True(embedded.TexturePath.IsEmbedded);
            Assert.Equal(2, embedded.TexturePath.EmbeddedTextureIndex);
        }

        private const string GltfJson = "{\"asset\":{\"version\":\"2.0\"},\"nodes\":[{\"mesh\":3}],\"materials\":[{\"name\":\"Coat\",\"extensions\":{\"KHR_materials_clearcoat\":{\"clearcoatFactor\":0.75}}}]}";

        [Theory]
        [InlineData(2, ReadGltfMetadataStatus.Successul)]
        [InlineData(1, ReadGltfMetadataStatus.UnsupportedVersion)]
        public void ReadsTheJsonAndBinaryChunksOfAGlbFile(int version, ReadGltfMetadataStatus expected)
        {
            var path = Path.Combine(mDirectory, "box.glb");
            File.WriteAllBytes(path, Glb(version, GltfJson, new byte[] { 1, 2, 3, 4 }));

            var reader = new GlbReader(new sybelio.IO.FileSystem(), path.ToFilePath());
            var result = reader.Read();

            Assert.Equal(expected, result.Status);
            Assert.Equal(version, result.GltfVersion);
            if (result.IsSuccessful)
            {
                Assert.Equal(3, result.GltfMetadata.Nodes.Single().Mesh);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, reader.DataBuffers.Single());
                Assert.Equal(0.75f, result.GltfMetadata.Materials.Single().GetKhrMaterialsClearcoatExtension().ClearcoatFactor);
            }
        }

        [Fact]
        public void GlbFileEndingAfterItsHeaderIsReportedInvalid()
        {
            var path = Path.Combine(mDirectory, "cut.glb");
            File.WriteAllBytes(path, Glb(2, GltfJson, new byte[0]).Take(12).ToArray());

            var result = new GlbReader(new sybelio.IO.FileSystem(), path.ToFilePath()).Read();

            Assert.Equal(ReadGltfMetadataStatus.InvalidFormat, result.Status);
        }

        [Fact]
        public void Version1JsonIsReportedUnsupported()
        {
            // glTF 1.0 keeps its meshes in an object keyed by id, which the 2.0 model cannot read.
            var result = GltfMetadataReader.Read(Encoding.UTF8.GetBytes("{\"asset\":{\"version\":\"1.0\"},\"meshes\":{\"m\":{}}}"));

            Assert.Equal(ReadGltfMetadataStatus.UnsupportedVersion, result.Status);
            Assert.Equal(1, result.GltfVersion);
        }

        [Fact]
        public void TextThatIsNotJsonIsReportedInvalid()
        {
            var result = GltfMetadataReader.Read(Encoding.UTF8.GetBytes("solid cube\nfacet normal 0 0 1\n"));

            Assert.Equal(ReadGltfMetadataStatus.InvalidFormat, result.Status);
        }

        [Fact]
        public void TextureTransformScalesTheUvBeforeItRotatesIt()
        {
            var extension = new GltfKhrTextureTransformExtension { Rotation = (float)(Math.PI / 2), Scale = new[] { 2f, 1f } };
            var create = typeof(Connecter.Components.ModelsVisualizer.Gltf.MaterialLoading.GltfPbrMaterialTextureReader)
                .GetMethod("CreateTexCoordsTransform", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            var transform = (Matrix4)create.Invoke(new Connecter.Components.ModelsVisualizer.Gltf.MaterialLoading.GltfPbrMaterialTextureReader(null), new object[] { extension });

            // The spec's order: u = 1 is scaled to 2, then a quarter turn takes (2, 0) to (0, -2).
            var uv = Vector4.Transform(new Vector4(1f, 0f, 0f, 1f), transform);
            Assert.Equal(0f, uv.X, 4);
            Assert.Equal(-2f, uv.Y, 4);
        }

        private static byte[] Glb(int version, string json, byte[] bin)
        {
            var jsonBytes = Encoding.UTF8.GetBytes(json.PadRight((json.Length + 3) / 4 * 4));
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(0x46546C67);
                writer.Write(version);
                writer.Write(12 + 8 + jsonBytes.Length + 8 + bin.Length);
                writer.Write(jsonBytes.Length);
                writer.Write(0x4E4F534A);
                writer.Write(jsonBytes);
                writer.Write(bin.Length);
                writer.Write(0x004E4942);
                writer.Write(bin);
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static System.Collections.Generic.IEnumerable<GeometryNode> AllGeometryNodes(GeometryNode node)
        {
            return new[] { node }.Concat(node.Children.SelectMany(AllGeometryNodes));
        }
    }
}
