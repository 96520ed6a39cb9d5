using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Moq;
using sybelio.IO;
using Xunit;
using PersonalItemsManager = Connecter.Personal.Items.ItemsManager;

namespace Connecter.Tests.Personal
{
    /// <summary>
    /// The personal workspace's items manager (ItemsManagerBase): the version and renderer of a max
    /// file come from the file cache while it still matches the file, else from the file itself,
    /// and are then cached again.
    /// </summary>
    public class PersonalItemsManagerTests : IDisposable
    {
        private readonly string mFolder;
        private readonly FilePath mMaxFile;
        private readonly FileIdentity mIdentity;
        private readonly Mock<ICachedFileInfoDataProvider> mCache = new Mock<ICachedFileInfoDataProvider>();
        private readonly Mock<IMaxFilesManager> mMaxFiles = new Mock<IMaxFilesManager>();
        private readonly ItemsFactory mFactory;
        private readonly PersonalItemsManager mManager;

        public PersonalItemsManagerTests()
        {
            mFolder = Path.Combine(Path.GetTempPath(), "personal-items-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(mFolder);
            File.WriteAllBytes(Path.Combine(mFolder, "chair.max"), new byte[] { 1, 2, 3 });
            mMaxFile = Path.Combine(mFolder, "chair.max").ToFilePath();

            var fileSystem = new FileSystem();
            mIdentity = fileSystem.GetFileIdentity(mMaxFile.FullPath, false);
            var workspace = new Mock<IWorkspaceServiceProvider>();
            var cache = new ItemsCache();
            var itemAttributes = new ItemAttributesContainer();
            mFactory = new ItemsFactory(cache, fileSystem, new Mock<IItemTypeSystem> { DefaultValue = DefaultValue.Mock }.Object, itemAttributes, workspace.Object);
            mManager = new PersonalItemsManager(cache, fileSystem, mFactory, new Mock<IPermissionsManager>().Object, mCache.Object,
                mMaxFiles.Object, workspace.Object, new TransactionManager(), itemAttributes, new CataloguedItemsContainer(),
                new Mock<IConcurrencyManager>().Object,
                new ItemsActionExecutionManager(new Mock<IDispatcherService>().Object, Array.Empty<IItemsActionExecutionPolicy>()),
                new Mock<IItemPathChangeService>().Object);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private void Cached(FileIdentity identity, string version, string rendererInitials)
        {
            mCache.Setup(c => c.GetMaxFileInfoAsync(mMaxFile, It.IsAny<CancellationToken>()))
                .ReturnsAsync(new MaxCachedFileInfo(true, identity, true, true, version, rendererInitials));
        }

        [Fact]
        public async Task A_max_file_takes_version_and_renderer_from_a_matching_cache_else_reads_and_caches_them()
        {
            var item = new BaseItemFactory(new FileSystem()).CreateBaseItemFor(mMaxFile);
            Cached(mIdentity, "2019", Renderers.VRay.Initials);

            await mManager.UpdateFileFormatDataAsync(item, CancellationToken.None);

            var data = (MaxFileFormatData)item.FileFormatData;
            Assert.Equal("2019", data.MaxVersion);
            Assert.Equal(Renderers.VRay, data.Renderer);
            mMaxFiles.Verify(m => m.GetMaxFileVersionAsync(It.IsAny<FilePath>(), It.IsAny<CancellationToken>()), Times.Never);

            // the file changed since it was cached
            Cached(new FileIdentity(mIdentity.FileSize + 1, mIdentity.LastWriteTime, "other"), "2019", Renderers.VRay.Initials);
            mMaxFiles.Setup(m => m.GetMaxFileVersionAsync(mMaxFile, It.IsAny<CancellationToken>())).ReturnsAsync(ReadMetadataFromFileResult.Successful("2021"));
            mMaxFiles.Setup(m => m.GetMaxFileRendererAsync(mMaxFile, It.IsAny<CancellationToken>())).ReturnsAsync(ReadMetadataFromFileResult.Successful(Renderers.Corona));

            await mManager.UpdateFileFormatDataAsync(item, CancellationToken.None);

            Assert.Equal("2021", data.MaxVersion);
            Assert.Equal(Renderers.Corona, data.Renderer);
            mCache.Verify(c => c.UpdateMaxFileInfoAsync(mMaxFile, mIdentity, "2021", Renderers.Corona.Initials));
        }
    }
}
