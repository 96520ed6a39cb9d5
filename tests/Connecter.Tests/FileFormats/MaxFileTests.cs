using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using OpenMcdf;
using Sybelio.FileFormats.Core;
using Sybelio.FileFormats.Max;
using Xunit;

namespace Connecter.Tests.FileFormats
{
    /// <summary>
    /// The scene file reading MaxFileReader does, run through CompoundFileReader (MaxFileReader
    /// itself has WPF signatures that Mono cannot load).
    /// </summary>
    public class MaxFileTests
    {
        private static readonly string[] SceneDocparts =
        {
            "General", "Mesh Totals:", "Scene Totals:", "3ds Max Version: 21,00",
            "Vertices: 8", "Faces: 12", "Objects: 3", "Shapes: 0", "Lights: 2", "Cameras: 1",
            "Render Data", "Renderer Name=V-Ray Adv 3.60.03", "Animation Start=0"
        };

        private static string WriteMaxFile(params string[] docparts)
        {
            var path = CompoundFiles.TempPath(".max");
            CompoundFiles.Write(path, new Dictionary<string, byte[]>
            {
                { CompoundFiles.DocumentSummaryStreamName, CompoundFiles.DocumentSummaryWithDocparts(docparts) }
            });
            return path;
        }

        [Fact]
        public void ReadsVersionSceneInfoAndRendererOfAMaxFile()
        {
            var path = WriteMaxFile(SceneDocparts);

            MaxFileVersion version;
            Assert.True(CompoundFileReader.TryReadVersionFromProps(CompoundFileReader.GetFirstNDocpartsFromCompoundFile(path, 4), out version));
            Assert.Equal("2019", version.Name);

            var info = CompoundFileReader.ReadMaxFileInfo(CompoundFileReader.GetFirstNDocpartsFromCompoundFile(path, 10));
            Assert.Equal("8", info.Vertices);
            Assert.Equal("12", info.Faces);
            Assert.Equal("3", info.Objects);
            Assert.Equal("2", info.Lights);
            Assert.Equal("1", info.Cameras);

            using (var root = RootStorage.OpenRead(path))
            {
                var renderer = CompoundFileReader.ReadAssignedRenderer(root);
                Assert.Equal(MaxRenderer.VRay, renderer.Renderer);
                Assert.Equal(new System.Version(3, 60, 3), renderer.Version);
            }
        }

        [Fact]
        public void StreamReadLeavesTheCallersStreamOpen()
        {
            var path = WriteMaxFile(SceneDocparts);
            using (var stream = File.OpenRead(path))
            {
                var parts = CompoundFileReader.GetFirstNDocpartsFromCompoundFile(stream, 4);

                Assert.Equal("3ds Max Version: 21,00", parts[3]);
                stream.Position = 0;
                Assert.Equal(0xD0, stream.ReadByte());
            }
        }

        /// <summary>
        /// The previews generator imports every IThumbnailReader export. A reader can't be created
        /// under Mono (the interface has WPF signatures), so the export is read from the type.
        /// </summary>
        [Fact]
        public void TheMaxReaderIsExportedToThePreviewsGeneratorAsAThumbnailReader()
        {
            var export = (ExportAttribute)Assert.Single(typeof(MaxFileReader).GetCustomAttributes(typeof(ExportAttribute), false));

            Assert.Equal(typeof(IThumbnailReader), export.ContractType);
            Assert.True(typeof(IThumbnailReader).IsAssignableFrom(typeof(MaxFileReader)));
        }

        [Fact]
        public void ReadingAFileWithoutDocumentSummaryFails()
        {
            var path = CompoundFiles.TempPath(".max");
            CompoundFiles.Write(path, new Dictionary<string, byte[]> { { "Scene", new byte[] { 1, 2, 3 } } });

            Assert.Throws<FileNotFoundException>(() => CompoundFileReader.GetFirstNDocpartsFromCompoundFile(path, 4));
            using (var root = RootStorage.OpenRead(path))
                Assert.Throws<InvalidDataException>(() => CompoundFileReader.ReadThumbnail(root));
        }
    }

    public class MatFileTests
    {
        private static readonly Guid Diffuse = new Guid("11111111-2222-3333-4444-555555555555");
        private static readonly Guid Bump = new Guid("66666666-7777-8888-9999-000000000000");

        private static string WriteMatFile()
        {
            var path = CompoundFiles.TempPath(".mat");
            CompoundFiles.Write(path, new Dictionary<string, byte[]>
            {
                { "FileAssetMetaData3", CompoundFiles.Concat(
                    CompoundFiles.AssetEntry(Diffuse, "Bitmap", @"C:\maps\wood.jpg", @"C:\maps\wood.jpg"),
                    CompoundFiles.AssetEntry(Bump, "Bitmap", @"C:\maps\bump.png", @"C:\maps\bump.png")) },
                { "Config", new byte[] { 0 } }
            });
            return path;
        }

        [Fact]
        public void ReadsTheAssetsOfAMatFile()
        {
            var assets = new MatFileReader().ReadAssets(WriteMatFile()).ToList();

            Assert.Equal(new[] { Diffuse, Bump }, assets.Select(a => a.Guid));
            Assert.Equal(@"C:\maps\bump.png", assets[1].FileName);
            Assert.Equal(@"C:\maps\bump.png", ((AssetMetaData3)assets[1]).ResolvedFileName);
        }

        [Fact]
        public void UpdateRewritesChangedFileNamesInPlaceAndDeleteBlanksEntries()
        {
            var path = WriteMatFile();
            var reader = new MatFileReader();
            var bump = reader.ReadAssets(path).Single(a => a.Guid == Bump);
            bump.ChangeFullPath(@"D:\library\bump.png");

            reader.UpdateAssetsInFile(path, new[] { bump });
            var updated = reader.ReadAssets(path).ToList();

            Assert.Equal(@"C:\maps\wood.jpg", updated[0].FileName);
            Assert.Equal(@"D:\library\bump.png", updated[1].FileName);
            Assert.Equal(@"D:\library\bump.png", ((AssetMetaData3)updated[1]).ResolvedFileName);

            reader.DeleteAssetsFromFile(path, new[] { updated[0] });
            var afterDelete = reader.ReadAssets(path).ToList();

            Assert.Equal(2, afterDelete.Count);
            Assert.Equal(Guid.Empty, afterDelete[0].Guid);
            Assert.Equal(string.Empty, afterDelete[0].FileName);
            Assert.Equal(Bump, afterDelete[1].Guid);
        }

        [Fact]
        public void RejectsOtherExtensionsAndFilesWithoutAssetStream()
        {
            var reader = new MatFileReader();
            Assert.Throws<ArgumentException>(() => reader.ReadAssets(CompoundFiles.TempPath(".max")));

            var path = CompoundFiles.TempPath(".mat");
            CompoundFiles.Write(path, new Dictionary<string, byte[]> { { "Config", new byte[] { 0 } } });

            Assert.Empty(reader.ReadAssets(path));
            var ex = Assert.Throws<Exception>(() => reader.UpdateAssetsInFile(path, new AssetMetaData[0]));
            Assert.Contains("Cannot find assets stream", ex.Message);
        }

        [Fact]
        public void ACorruptStringSizeIsReportedAsInvalidData()
        {
            var entry = CompoundFiles.AssetEntry(Diffuse, "Bitmap", "a.jpg", "a.jpg");
            BitConverter.GetBytes(5000).CopyTo(entry, 16 + 4 + 14);   // the file name's size
            var path = CompoundFiles.TempPath(".mat");
            CompoundFiles.Write(path, new Dictionary<string, byte[]> { { "FileAssetMetaData3", entry } });

            Assert.Throws<InvalidDataException>(() => new MatFileReader().ReadAssets(path).ToList());
        }
    }
}
