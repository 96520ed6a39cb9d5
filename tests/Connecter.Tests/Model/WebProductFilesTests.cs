using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Web;
using Connecter.Model.WebProducts;
using Connecter.Model.WebProducts.DC;
using Moq;
using sybelio;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// A web product's files: catalog files, their local matches and files the user added himself.
    /// </summary>
    public class WebProductFilesTests
    {
        private static Products_UserItems UserAddedFile()
        {
            return new Products_UserItems { ID = 4, FullPath = Path.Combine(Path.GetTempPath(), "chair-extra.max") };
        }

        [Fact]
        public void ACatalogFileWithoutLocalCopyIsNotTheLatestVersion()
        {
            var file = DCWebProductFile.Create(new ProductFile { ID = 3, FileName = "chair.max", FileHash = "a1" });

            Assert.False(file.IsUserAdded);
            Assert.False(file.IsLastVersionMatchedToPhysicalFile);
        }

        [Fact]
        public void ACatalogFileAndAUserAddedFileAreNotEqualWhicheverIsAsked()
        {
            var catalogFile = DCWebProductFile.Create(new ProductFile { ID = 3, FileName = "chair.max" });
            var userAdded = DCWebProductFile.Create(UserAddedFile());

            Assert.False(catalogFile.Equals(userAdded));
            Assert.False(userAdded.Equals(catalogFile));
        }

        [Fact]
        public void ReplacingACatalogFileIsReportedWithTheNewAndTheOldFile()
        {
            var product = new Product { ID = 1, Name = "Chair", IDOnWeb = 12 };
            product.ProductFiles.Add(new ProductFile { ID = 3, FileName = "chair.max" });
            var webProduct = new DCWebProduct(product, null);
            NotifyCollectionChangedEventArgs reported = null;
            webProduct.ProductFilesChanged += (s, e) => reported = e;

            product.ProductFiles[0] = new ProductFile { ID = 5, FileName = "chair-v2.max" };

            Assert.Equal(NotifyCollectionChangedAction.Replace, reported.Action);
            Assert.Equal("chair-v2.max", reported.NewItems.Cast<IWebProductFile>().Single().FileName);
            Assert.Equal("chair.max", reported.OldItems.Cast<IWebProductFile>().Single().FileName);
        }

        [Fact]
        public void TheAutomaticMatcherRestartedDuringAScan_EndsFinished_AndFreesTheLockItSharesWithManualScans()
        {
            var syncLock = new object();
            var scanning = new ManualResetEventSlim();
            var goOn = new ManualResetEventSlim();
            int scans = 0;
            var folder = DirectoryPath.Create(Path.Combine(Path.GetTempPath(), "library"));
            var fileSystem = new Mock<IFileSystem>();
            fileSystem.Setup(f => f.DirectoryExists(folder.FullPath)).Returns(true);
            fileSystem.Setup(f => f.EnumerateFiles(folder.FullPath, "*", SearchOption.TopDirectoryOnly))
                .Returns(() =>
                {
                    // The first scan waits here until the restart has been asked for.
                    if (Interlocked.Increment(ref scans) == 1) { scanning.Set(); goOn.Wait(5000); }
                    return new[] { Path.Combine(folder.FullPath, "table.max"), Path.Combine(folder.FullPath, "lamp.max") };
                });
            fileSystem.Setup(f => f.EnumerateDirectories(folder.FullPath, SearchOption.TopDirectoryOnly)).Returns(new string[0]);
            var updates = new Mock<IDCWebProductsUpdatesManager>();
            var matcher = SignedInMatcher(syncLock, WorkspaceType.Personal, fileSystem.Object, LoadedRepositories(Repository(folder).Object).Object, updates.Object);

            matcher.Initialize();
            Assert.True(scanning.Wait(5000));
            // A product bought during the scan restarts it.
            var newProduct = new Product { ID = 2, Name = "Desk", IDOnWeb = 13 };
            newProduct.ProductFiles.Add(new ProductFile { ID = 4, FileName = "desk.max" });
            updates.Raise(u => u.NewProductsAvailable += null, updates.Object, new NewProductsAvailableEventArgs(new[] { new DCWebProduct(newProduct, null) }));
            goOn.Set();

            var process = (IBackgroundProcess)matcher;
            WaitUntilFinished(process);
            Assert.Equal(BackgroundProcessStatus.Finished, process.GetProgressAsync().Result.Status);
            // A manual scan can take the shared lock now.
            Assert.True(Monitor.TryEnter(syncLock, 1000));
            Monitor.Exit(syncLock);
        }

        [Fact]
        public void ARepositoryRemovedAfterAFinishedScanIsNotScannedWhenANewProductRestartsTheMatcher()
        {
            var folder = DirectoryPath.Create(Path.Combine(Path.GetTempPath(), "library"));
            var fileSystem = new Mock<IFileSystem>();
            fileSystem.Setup(f => f.DirectoryExists(folder.FullPath)).Returns(true);
            fileSystem.Setup(f => f.EnumerateFiles(folder.FullPath, "*", SearchOption.TopDirectoryOnly)).Returns(new[] { Path.Combine(folder.FullPath, "table.max") });
            fileSystem.Setup(f => f.EnumerateDirectories(folder.FullPath, SearchOption.TopDirectoryOnly)).Returns(new string[0]);
            var repository = Repository(folder);
            var repositories = LoadedRepositories(repository.Object);
            var updates = new Mock<IDCWebProductsUpdatesManager>();
            var matcher = SignedInMatcher(new object(), WorkspaceType.Personal, fileSystem.Object, repositories.Object, updates.Object);
            var process = (IBackgroundProcess)matcher;
            matcher.Initialize();
            WaitUntilFinished(process);

            // The only repository goes, then a bought product restarts the matcher: no folder is left to scan.
            repositories.Raise(r => r.RootRepositoriesRemoved += null, repositories.Object, new SingleValueEventArgs<IEnumerable<IRepository>>(new[] { repository.Object }));
            var newProduct = new Product { ID = 2, Name = "Desk", IDOnWeb = 13 };
            updates.Raise(u => u.NewProductsAvailable += null, updates.Object, new NewProductsAvailableEventArgs(new[] { new DCWebProduct(newProduct, null) }));

            var progress = process.GetProgressAsync().Result;
            Assert.Equal(BackgroundProcessStatus.Finished, progress.Status);
            Assert.Equal("No repositories are available", progress.Message);
        }

        [Fact]
        public void ARepositoryAddedWhileAManualMatcherIsFinishedIsScannedAtItsNextStart()
        {
            var library = DirectoryPath.Create(Path.Combine(Path.GetTempPath(), "library"));
            var added = DirectoryPath.Create(Path.Combine(Path.GetTempPath(), "added-library"));
            var fileSystem = new Mock<IFileSystem>();
            foreach (var folder in new[] { library, added })
            {
                fileSystem.Setup(f => f.DirectoryExists(folder.FullPath)).Returns(true);
                fileSystem.Setup(f => f.EnumerateFiles(folder.FullPath, "*", SearchOption.TopDirectoryOnly)).Returns(new string[0]);
                fileSystem.Setup(f => f.EnumerateDirectories(folder.FullPath, SearchOption.TopDirectoryOnly)).Returns(new string[0]);
            }
            var addedRepository = Repository(added);
            var repositories = LoadedRepositories(Repository(library).Object);
            var matcher = SignedInMatcher(new object(), WorkspaceType.Teamwork, fileSystem.Object, repositories.Object, new Mock<IDCWebProductsUpdatesManager>().Object);
            var process = (IBackgroundProcess)matcher;
            matcher.Initialize();

            // A shared workspace's matcher runs when started; a repository added after its run stays for the next one.
            process.StartAsync().Wait();
            WaitUntilFinished(process);
            repositories.Raise(r => r.RootRepositoriesAdded += null, repositories.Object, new SingleValueEventArgs<IEnumerable<IRepository>>(new[] { addedRepository.Object }));
            process.StartAsync().Wait();
            WaitUntilFinished(process);

            fileSystem.Verify(f => f.EnumerateFiles(added.FullPath, "*", SearchOption.TopDirectoryOnly), Times.Once());
        }

        static Mock<IRepository> Repository(DirectoryPath folder)
        {
            var repository = new Mock<IRepository>();
            repository.Setup(r => r.DirectoryPath).Returns(folder);
            return repository;
        }

        static Mock<IRootRepositoriesContainer> LoadedRepositories(IRepository repository)
        {
            var repositories = new Mock<IRootRepositoriesContainer>();
            repositories.Setup(r => r.AreRootRepositoriesLoaded).Returns(true);
            repositories.Setup(r => r.GetEnumerator()).Returns(() => new List<IRepository> { repository }.GetEnumerator());
            return repositories;
        }

        /// <summary>
        /// The matcher of a signed-in user who owns one product, Chair.
        /// </summary>
        static AutomaticProductFilesMatcher SignedInMatcher(object syncLock, WorkspaceType workspaceType, IFileSystem fileSystem,
            IRootRepositoriesContainer repositories, IDCWebProductsUpdatesManager updates)
        {
            var account = new Mock<IDCWebAccountManager>();
            account.Setup(a => a.IsUserLoggedIn).Returns(true);
            account.Setup(a => a.LoggedInUser).Returns(new User());
            var workspace = new Mock<IWorkspace>();
            workspace.Setup(w => w.WorkspaceType).Returns(workspaceType);
            var product = new Product { ID = 1, Name = "Chair", IDOnWeb = 12 };
            product.ProductFiles.Add(new ProductFile { ID = 3, FileName = "chair.max" });
            return new AutomaticProductFilesMatcher(syncLock, workspace.Object, fileSystem, account.Object, repositories,
                updates, new Mock<IWebProductsWorkspaceServiceProvider>().Object, new UserProducts(new DCWebProduct(product, null)));
        }

        static void WaitUntilFinished(IBackgroundProcess process)
        {
            for (int i = 0; i < 500 && process.GetProgressAsync().Result.Status != BackgroundProcessStatus.Finished; i++)
                Thread.Sleep(10);
        }

        /// <summary>
        /// The signed-in user's products, as the service provider hands them out; the test calls
        /// nothing else of it.
        /// </summary>
        class UserProducts : IDCWebProductsServiceProvider
        {
            readonly IWebProduct[] mProducts;
            public UserProducts(params IWebProduct[] products) { mProducts = products; }
            public Task<IEnumerable<IWebProduct>> GetOrDownloadUserProductsAsync(User user) { return Task.FromResult<IEnumerable<IWebProduct>>(mProducts); }
            public string DCRestApiLocale { get { throw new NotSupportedException(); } }
            public DCWebProduct CreateWebProduct(Product product) { throw new NotSupportedException(); }
            public IEnumerable<IWebProduct> CreateWebProducts(IEnumerable<Product> products) { throw new NotSupportedException(); }
            public Task<IEnumerable<IWebProduct>> SaveWebProductsToDBAsync(User user, IEnumerable<DCWebProductPartsHolder> webProductsInfo) { throw new NotSupportedException(); }
            public IEnumerable<IWebProduct> SaveWebProductsToDB(IWorkspaceCommandContext commandContext, User user, IEnumerable<DCWebProductPartsHolder> products) { throw new NotSupportedException(); }
            public Task<IEnumerable<IWebProduct>> GetSampleProductsAsync() { throw new NotSupportedException(); }
            public Task<IEnumerable<IWebProduct>> GetOrDownloadUserProductsAsync(User user, CancellationToken cancellation) { throw new NotSupportedException(); }
            public IEnumerable<DCWebProductPartsHolder> DownloadProductsData(IEnumerable<sybelio.api.Rest.Data.Items.ProductInfo> purchasedProducts, CancellationToken cancellation) { throw new NotSupportedException(); }
        }
    }
}
