using System;
using System.IO;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Connecter.Authentication;
using Connecter.Components.StorageProviderViewer;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model.Items;
using Connecter.Teamwork;
using Connecter.Teamwork.Components.VersionControlSystem;
using Connecter.Teamwork.Components.VersionControlSystem.Azure;
using Connecter.Teamwork.Components.VersionControlSystem.InFolder;
using Connecter.Teamwork.Components.VersionControlSystem.OneDrive;
using Moq;
using sybelio.IO;
using sybelio.api.Rest.Web;
using sybelio.api.Rest.Web.JSON;
using sybelio.api.Rest.Web.XML;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// Version contents kept by the folder storage provider, one folder per asset.
    /// </summary>
    public class VersionControlStorageTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "vcs-storage-tests-" + Guid.NewGuid().ToString("N"));

        public VersionControlStorageTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        private static HttpListener ListenOnAFreePort(out int port)
        {
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            return listener;
        }

        private class RecordingProgress : IProgress<StoreFileContentProgressData>
        {
            public StoreFileContentProgressData Last;
            public void Report(StoreFileContentProgressData value) { Last = value; }
        }

        [Fact]
        public void AVersionIsStoredCompressedReadBackCopiedToAVariantAndRemovedWithItsAsset()
        {
            var provider = new InFolderStorageProvider(new FileSystem(), new StoragePathProvider(PerAssetStorageSchema.Instance), DirectoryPath.Create(mRoot));
            var asset = Guid.NewGuid();
            var variant = Guid.NewGuid();
            var content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("chair mesh ", 200)));
            var hash = SHA256Hash.FromString("4f1a2b");
            var progress = new RecordingProgress();

            provider.StoreContentAsync(ItemContentData.InRootFolder(asset, hash, ContentStorageOptions.Compressed), new MemoryStream(content), progress).Wait();

            string storedFile = Path.Combine(mRoot, asset.ToString(), hash.ToString());
            Assert.True(File.Exists(storedFile));
            Assert.True(new FileInfo(storedFile).Length < content.Length);
            Assert.Equal(content.Length, progress.Last.TotalSize);
            Assert.True(provider.IsContentAvailableAsync(asset, hash, StorageLocation.RootFolder).Result);
            Assert.Equal(content, provider.GetContentAsync(ItemContentData.InRootFolder(asset, hash, ContentStorageOptions.Compressed)).Result.FileContent);

            provider.CopyContentAsync(asset, CopyContentSource.InRootFolder(hash), StorageLocation.Subfolder(variant)).Wait();
            Assert.Equal(content, provider.GetContentAsync(ItemContentData.InSubfolder(asset, hash, ContentStorageOptions.Compressed, variant)).Result.FileContent);

            provider.DeleteAllStoredContentForItemAsync(asset).Wait();
            Assert.False(provider.IsContentAvailableAsync(asset, hash, StorageLocation.Subfolder(variant)).Result);
            Assert.False(provider.GetContentAsync(ItemContentData.InRootFolder(asset, hash, ContentStorageOptions.Compressed)).Result.IsSuccessful);
        }

        /// <summary>
        /// The storage viewer lists the version control's own data store, here a local folder.
        /// </summary>
        [Fact]
        public void TheStorageViewerListsTheFilesOfTheVersionControlsDataStore()
        {
            File.WriteAllText(Path.Combine(mRoot, "chair.max"), "chair");
            var api = new Mock<IConnecterAppApi>();
            api.Setup(a => a.GetVersionControlAsync(It.IsAny<IHostedTeamworkWorkspace>()))
                .ReturnsAsync(GetVersionControlResult.Available(Guid.NewGuid(), WorkspaceDataStoreInfo.Local(DirectoryPath.Create(mRoot))));
            var state = new Mock<ITeamworkModuleState>();
            state.Setup(s => s.ActiveWorkspace).Returns(Mock.Of<IHostedTeamworkWorkspace>());
            var service = new StorageProviderFoldersService(new FileSystem(), api.Object, state.Object);

            var items = service.GetStorageItemsInFolderAsync(WebDirectoryPath.Empty).Result;

            Assert.Equal("chair.max", Assert.IsType<StorageFile>(Assert.Single(items)).Path.FullPath);
        }

        /// <summary>
        /// A folder listed by the local storage viewer is deleted with its files.
        /// </summary>
        [Fact]
        public void DeletingAListedLocalFolderRemovesIt()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "chairs"));
            File.WriteAllText(Path.Combine(mRoot, "chairs", "chair.max"), "chair");
            var storage = new LocalStorage(new FileSystem(), DirectoryPath.Create(mRoot));
            var folder = Assert.IsType<StorageFolder>(Assert.Single(storage.GetStorageItemsInFolderAsync(WebDirectoryPath.Empty, GetStorageItemsOptions.None).Result));

            storage.DeleteItemAsync(folder).Wait();

            Assert.False(Directory.Exists(Path.Combine(mRoot, "chairs")));
        }

        /// <summary>
        /// Content above 4 MB goes to an Azure blob container as blocks, then one block list commits
        /// them in order; a listener on 127.0.0.1 answers the REST calls as the service would.
        /// </summary>
        [Fact]
        public void ALargeContentIsUploadedToAzureAsBlocksAndCommittedInOrder()
        {
            var listener = ListenOnAFreePort(out var port);
            var blocks = new ConcurrentDictionary<string, byte[]>();
            byte[] committed = null;
            string authorization = null;
            var server = Task.Run(() =>
            {
                while (committed == null)
                {
                    var ctx = listener.GetContext();
                    var body = new MemoryStream();
                    ctx.Request.InputStream.CopyTo(body);
                    authorization = ctx.Request.Headers["Authorization"];
                    if (ctx.Request.HttpMethod == "PUT" && ctx.Request.Url.AbsolutePath == "/vcs/asset/4f1a2b" && ctx.Request.QueryString["comp"] == "block")
                        blocks[ctx.Request.QueryString["blockid"]] = body.ToArray();
                    else if (ctx.Request.HttpMethod == "PUT" && ctx.Request.QueryString["comp"] == "blocklist")
                        committed = XElement.Parse(Encoding.UTF8.GetString(body.ToArray())).Elements("Latest").SelectMany(e => blocks[e.Value]).ToArray();
                    ctx.Response.StatusCode = 201;
                    ctx.Response.Close();
                }
            });
            var content = new byte[5 * 1024 * 1024 + 17];
            new Random(7).NextBytes(content);
            var stream = new MemoryStream();
            stream.Write(content, 0, content.Length);

            try
            {
                new UploadBlobInBlocksAction(HttpWebRequestFactoryXML.Instance, new AzureBlobStoreUrlProvider($"http://127.0.0.1:{port}/vcs"),
                    new AzureBlobStoreRequestService(null, "sas-token", null), new UploadBlobActionParams(new WebFilePath("asset/4f1a2b"), stream)).ExecuteAsync().Wait();
                Assert.True(server.Wait(5000));
            }
            finally
            {
                listener.Close();
            }

            Assert.Equal(2, blocks.Count);
            Assert.Equal(content, committed);
            Assert.Equal("Bearer sas-token", authorization);
        }

        /// <summary>
        /// Listing a OneDrive folder that is not there: the folder's id lookup gets a 404 (from a
        /// listener on 127.0.0.1 in place of the service), and the listing reports FolderNotFound.
        /// </summary>
        [Fact]
        public void ListingAMissingOneDriveFolderReportsFolderNotFound()
        {
            var listener = ListenOnAFreePort(out var port);
            Task.Run(() =>
            {
                var ctx = listener.GetContext();
                ctx.Response.StatusCode = 404;
                ctx.Response.Close();
            });
            var factory = new Mock<IWebRequestFactory>();
            factory.Setup(f => f.CreateGetRequest(It.IsAny<string>()))
                .Returns((string url) => HttpWebRequestFactoryJSON.Instance.CreateGetRequest(url.Replace("https://graph.microsoft.com", $"http://127.0.0.1:{port}")));
            var api = new OneDriveApi(null, null, null);
            typeof(OneDriveApi).GetField("mWebRequestFactory", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(api, factory.Object);

            try
            {
                Assert.Equal(ListOneDriveItemsStatus.FolderNotFound, api.ListItemsAsync(WebDirectoryPath.Create("Missing")).Result.Status);
            }
            finally
            {
                listener.Close();
            }
        }

        /// <summary>
        /// A credentials refresh that failed once is run again on the next expired request,
        /// instead of that request getting the old failure.
        /// </summary>
        [Fact]
        public void AFailedCredentialsRefreshIsRunAgainOnTheNextExpiredRequest()
        {
            var refreshes = 0;
            RequestService service = null;
            service = new RequestService(null, (AccessTokenData)null, workspace => Task.FromResult(++refreshes == 1
                ? RefreshDataStorageTokenResult.Failed(RefreshDataStorageTokenStatus.Failed, "refused")
                : RefreshDataStorageTokenResult.Successful(DataStorageCredentials.WithAccessToken("fresh-token"))));
            Func<Task<string>> request = () => service.AccessTokenData == null
                ? Task.FromException<string>(new AuthenticationException())
                : Task.FromResult(service.AccessTokenData.Token);

            Assert.ThrowsAny<Exception>(() => service.MakeRequestAsync(request).Wait());
            var result = service.MakeRequestAsync(request).Result;

            Assert.Equal(2, refreshes);
            Assert.Equal("fresh-token", result);
        }
    }
}
