using System;
using System.IO;
using System.Linq;
using Assimp;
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
