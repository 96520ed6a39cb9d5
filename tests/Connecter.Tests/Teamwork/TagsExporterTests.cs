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

        private static Mock<ITag> Tag(string name, params ITag[] children)
        {
            var tag = new Mock<ITag>();
            tag.Setup(t => t.Name).Returns(name);
            tag.Setup(t => t.Children).Returns(children);
            tag.Setup(t => t.GetTaggedItems()).Returns(new IBaseItem[0]);
            return tag;
        }

        [Fact]
        public void TheTagTreeIsWrittenWithItsFilesAndAnEarlierExportIsReplaced()
        {
            var fileSystem = new FileSystem();
            string assetPath = Path.Combine(mRoot, "chair.max");
            File.WriteAllText(assetPath, "model");
            var item = new Mock<IBaseItem>();
            item.Setup(i => i.FileName).Returns(FileName.Create("chair.max"));
            item.Setup(i => i.DirectoryPath).Returns(DirectoryPath.Create(mRoot));
            item.Setup(i => i.Description).Returns("oak chair");
            item.Setup(i => i.FileDescription).Returns(new FileDescription(fileSystem, FilePath.Create(assetPath)));
            item.Setup(i => i.FileFormatData).Returns(new FileFormatData());
            var wood = Tag("Wood");
            wood.Setup(t => t.GetTaggedItems()).Returns(new[] { item.Object });
            var furniture = Tag("Furniture", wood.Object);
            var target = FilePath.Create(Path.Combine(mRoot, "tags.xml"));
            File.WriteAllText(target.FullPath, "<Tags><Tag Name=\"Old\" /></Tags>");

            var action = new ExportTagsToFileAction(fileSystem, new Mock<IItemsManager>().Object,
                new ExportTagsActionParams(target, new[] { furniture.Object }, CancellationToken.None), null);
            action.ExecuteAsync().Wait();

            var root = XDocument.Load(target.FullPath).Root;
            var furnitureNode = Assert.Single(root.Elements("Tag"));
            Assert.Equal("Furniture", (string)furnitureNode.Attribute("Name"));
            var woodNode = Assert.Single(furnitureNode.Elements("Tag"));
            var file = Assert.Single(woodNode.Elements("File"));
            Assert.Equal(new[] { "chair.max", "5", "oak chair" }, new[] { (string)file.Attribute("FileName"), (string)file.Attribute("Size"), (string)file.Attribute("Description") });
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
                new ExportTagsActionParams(target, new[] { Tag("Furniture").Object }, cancelled.Token), null);

            var error = Assert.Throws<AggregateException>(() => action.ExecuteAsync().Wait());
            Assert.IsAssignableFrom<OperationCanceledException>(error.InnerException);
            Assert.Equal("Old", (string)XDocument.Load(target.FullPath).Root.Element("Tag").Attribute("Name"));
        }
    }
}
