using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Teamwork.Components.VersionControlSystem;
using Connecter.Teamwork.Components.VersionControlSystem.InFolder;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// Getting a version back: the download action run by the version-control batch executor
    /// against the folder storage provider.
    /// </summary>
    public class VersionControlBatchTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "vcs-batch-tests-" + Guid.NewGuid().ToString("N"));
        private readonly FileSystem mFileSystem = new FileSystem();
        private readonly List<IPopupNotification> mNotifications = new List<IPopupNotification>();
        private readonly Mock<IPermissionsManager> mPermissions = new Mock<IPermissionsManager>();
        private readonly VersionControlActionsBatchExecutor mExecutor;

        public VersionControlBatchTests()
        {
            Directory.CreateDirectory(mRoot);
            var notifications = new Mock<IPopupNotificationsQueue>();
            notifications.Setup(n => n.PushNotification(It.IsAny<IPopupNotification>())).Callback<IPopupNotification>(mNotifications.Add);
            mExecutor = new VersionControlActionsBatchExecutor(mPermissions.Object, notifications.Object);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        private DownloadFileContentForVersionAction DownloadAction(bool storeContent, out byte[] content, out FilePath target)
        {
            var provider = new InFolderStorageProvider(mFileSystem, new StoragePathProvider(PerAssetStorageSchema.Instance), DirectoryPath.Create(Path.Combine(mRoot, "store")));
            var assetPath = Path.Combine(mRoot, "chair.max");
            content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("chair mesh ", 100)));
            File.WriteAllBytes(assetPath, content);
            var item = new BaseItemFactory(mFileSystem).CreateBaseItemFor(FilePath.Create(assetPath));
            var hash = SHA256Hash.FromString("4f1a2b");
            if (storeContent)
                provider.StoreContentAsync(ItemContentData.InRootFolder(item.Guid, hash, ContentStoragePolicy.GetStorageOptions(item.Extension)), new MemoryStream(content), new Progress<StoreFileContentProgressData>()).Wait();

            var version = new Mock<IRevisionDetails>();
            version.Setup(v => v.Hash).Returns(hash);
            version.Setup(v => v.RevisionType).Returns(RevisionType.Version);
            version.Setup(v => v.StorageLocation).Returns(StorageLocation.RootFolder);
            target = FilePath.Create(Path.Combine(mRoot, "downloads", "chair_v1.max"));
            return new DownloadFileContentForVersionAction(mFileSystem, provider, new DownloadFileContentForVersionActionParams(item, version.Object, target));
        }

        [Fact]
        public void AStoredVersionIsWrittenBackAndTheActionFinishesSuccessfully()
        {
            var action = DownloadAction(true, out var content, out var target);
            IVersionControlItemAction finished = null;
            mExecutor.ActionFinished += (s, e) => finished = e.Value;

            var result = mExecutor.ExecuteAsync<DownloadVersionFileContentResult>(action).Result;

            Assert.True(result.IsSuccessful);
            Assert.Equal(content, File.ReadAllBytes(target.FullPath));
            Assert.Equal(content.Length, action.FileSize);
            Assert.Equal(ActionExecutionStatus.Successful, action.Status);
            Assert.Same(action, finished);
            mPermissions.Verify(p => p.VerifyPermissions("a56b086c-7441-431c-b79a-5808971d8d99"));
            Assert.Equal("Successfully downloaded content for review.", mNotifications.Last().Message);
        }

        [Fact]
        public void AVersionWithoutStoredContentFailsWithMissingContentAndAnErrorNotice()
        {
            var action = DownloadAction(false, out _, out var target);

            var result = mExecutor.ExecuteAsync<DownloadVersionFileContentResult>(action).Result;

            Assert.Equal(DownloadVersionFileContentStatus.MissingFileContent, result.Status);
            Assert.False(File.Exists(target.FullPath));
            Assert.Equal(ActionExecutionStatus.Failed, action.Status);
            Assert.Equal("Content is missing", action.StatusMessage);
            Assert.StartsWith("An error occurred while downloading content for review.", mNotifications.Last().Message);
        }

        [Fact]
        public void AnActionWithoutThePermissionIsNeitherQueuedNorRun()
        {
            var action = DownloadAction(true, out _, out var target);
            mPermissions.Setup(p => p.VerifyPermissions(It.IsAny<string>())).Throws(new UnauthorizedAccessException());

            Assert.ThrowsAny<Exception>(() => mExecutor.ExecuteAsync<DownloadVersionFileContentResult>(action).Wait());

            Assert.Empty(mExecutor.Actions);
            Assert.Equal(ActionExecutionStatus.NotRunning, action.Status);
            Assert.False(File.Exists(target.FullPath));
        }

        /// <summary>
        /// The version-control system's permission check before an action (HasPermissionsForAction)
        /// asks for the same permission the action itself verifies when it runs.
        /// </summary>
        [Fact]
        public void ThePermissionCheckedForAnActionTypeIsTheOneTheActionVerifies()
        {
            var download = DownloadAction(false, out _, out _);
            var item = (BaseItem)download.Item;
            var actions = new VersionControlItemAction[]
            {
                download,
                new RemoveFromVersionControlAction(mFileSystem, null, null, null, new RemoveFromVersionControlActionParams(item, DirectoryPath.Create(mRoot))),
                new RollbackToVersionAction(null, null, new RollbackToVersionActionParams(item, null, "", null)),
                new UpdateFileContentToLatestVersionAction(mFileSystem, null, new UpdateFileContentToLatestVersionActionParams(item, null)),
            };

            foreach (var action in actions)
                Assert.Equal(action.Permissions, VersionControlActionPermissionsResolver.GetPermissionsForActionType(action.Type));
        }
    }
}
