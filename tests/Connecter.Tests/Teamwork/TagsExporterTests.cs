using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Connecter.Components.TagsExporter;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    public class TagsExporterTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "tags-export-tests-" + Guid.NewGuid().ToString("N"));

        public TagsExporterTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        [Fact]
        public void TheTagTreeIsWrittenWithItsFilesAndAnEarlierExportIsReplaced()
        {
            var fileSystem = new FileSystem();
            string assetPath = Path.Combine(mRoot, "chair.max");
            File.WriteAllText(assetPath, "model");
            var chair = new BaseItemFactory(fileSystem).CreateBaseItemFor(FilePath.Create(assetPath));
            var wood = new Tag(2, Guid.NewGuid(), "Wood", 0, new[] { chair }, new Tag[0]);
            var furniture = new Tag(1, Guid.NewGuid(), "Furniture", 0, new BaseItem[0], new[] { wood });
            var target = FilePath.Create(Path.Combine(mRoot, "tags.xml"));
            File.WriteAllText(target.FullPath, "<Tags><Tag Name=\"Old\" /></Tags>");

            var action = new ExportTagsToFileAction(fileSystem, new Mock<IItemsManager>().Object,
                new ExportTagsActionParams(target, new[] { furniture }, CancellationToken.None), null);
            action.ExecuteAsync().Wait();

            var root = XDocument.Load(target.FullPath).Root;
            var furnitureNode = Assert.Single(root.Elements("Tag"));
            Assert.Equal("Furniture", (string)furnitureNode.Attribute("Name"));
            var woodNode = Assert.Single(furnitureNode.Elements("Tag"));
            var file = Assert.Single(woodNode.Elements("File"));
            Assert.Equal(new[] { "chair.max", "5", mRoot }, new[] { (string)file.Attribute("FileName"), (string)file.Attribute("Size"), (string)file.Attribute("Location") });
            Assert.Equal(new[] { 2, 1 }, new[] { action.ProcessingStatus.AllTagsCount, action.ProcessingStatus.AllItemsCount });
        }

        [Fact]
        public void ACancelledExportLeavesTheFileAsItWas()
        {
            var target = FilePath.Create(Path.Combine(mRoot, "tags.xml"));
            File.WriteAllText(target.FullPath, "<Tags><Tag Name=\"Old\" /></Tags>");
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();

            var action = new ExportTagsToFileAction(new FileSystem(), new Mock<IItemsManager>().Object,
                new ExportTagsActionParams(target, new[] { new Tag(1, Guid.NewGuid(), "Furniture", 0) }, cancelled.Token), null);

            var error = Assert.Throws<AggregateException>(() => action.ExecuteAsync().Wait());
            Assert.IsAssignableFrom<OperationCanceledException>(error.InnerException);
            Assert.Equal("Old", (string)XDocument.Load(target.FullPath).Root.Element("Tag").Attribute("Name"));
        }
    }
}
