using System;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.IO;
using System.Linq;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Personal;
using Connecter.Personal;
using Connecter.Services;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Personal
{
    // Every start sets up the web products database (PersonalWorkspaceManager.Initialize). A missing
    // file is extracted from the bundled template and then opened through WebProductsDatabaseContext,
    // an EF4 ObjectContext: that step cannot run under Mono, whose System.Data.Entity carries none of
    // the schema files EF4 checks a model against (it has no embedded resources at all). So the
    // template is put where the extraction puts it, the start then takes it as an existing database,
    // and the embedded model is read over it with Entity Framework 6, which loads the same
    // csdl/ssdl/msl files and POCO classes the same way.
    public class WebProductsDatabaseTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "webproducts-tests-" + Guid.NewGuid().ToString("N"));

        public WebProductsDatabaseTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            try { Directory.Delete(mRoot, true); } catch (IOException) { }
        }

        [Fact]
        public void TheBundledDatabaseNeedsNoUpdateAndStoresProductsThroughTheEmbeddedModel()
        {
            var fileSystem = new FileSystem();
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(s => s.LocalPersonalDataDirectory).Returns(DirectoryPath.Create(Path.Combine(mRoot, "settings")));
            settingsManager.Setup(s => s.ApplicationDataDirectory).Returns(DirectoryPath.Create(Path.Combine(mRoot, "appdata")));
            settingsManager.SetupProperty(s => s.ActiveWebProductsWorkspace);
            var settingsProviders = new Mock<IWorkspaceSettingsProviderFactory>();
            settingsProviders.Setup(f => f.CreateProvider()).Returns(() => new Mock<IWorkspaceSettingsProvider>().Object);
            var manager = new PersonalWorkspaceManager(fileSystem, new Mock<IDispatcherService>().Object, new Mock<IPersonalModuleState>().Object,
                settingsManager.Object, new Mock<IMessageMediator>().Object, new CommonSettingsProvider(fileSystem), settingsProviders.Object);
            string database = Path.Combine(mRoot, "appdata", "webproducts", "webproducts.dcdb");
            Directory.CreateDirectory(Path.GetDirectoryName(database));
            File.WriteAllBytes(database, Connecter.Personal.Core.Properties.Resources.webproducts_db);

            // An update step would drop the DBSettings table, which the current database no longer has.
            manager.Initialize();

            Assert.Equal(database, ((IPersonalWebProductsWorkspace)settingsManager.Object.ActiveWebProductsWorkspace).WebProductsDatabasePath.FullPath);
            Assert.Equal(2, SQLiteUtil.GetDBUserVersion(database));

            // Entity Framework 6 takes the program's configuration (SQLiteDbConfiguration) as its
            // database contexts do, not the default one that would then hold for the whole run.
            DbConfiguration.LoadConfiguration(typeof(Product).Assembly);
            using (var context = new WebProductsContext(database))
            {
                var product = new Product { Guid = "p-1", Name = "Chair", IDOnWeb = 12 };
                product.ProductFiles.Add(new ProductFile { FileName = "chair.max", FileSize = 2048 });
                product.Categories.Add(new Category { Guid = "c-1", Name = "Furniture", IDOnWeb = 3 });
                context.CreateObjectSet<Product>("Products").AddObject(product);
                context.SaveChanges();
            }
            using (var context = new WebProductsContext(database))
            {
                var product = context.CreateObjectSet<Product>("Products").Include("Categories").Include("ProductFiles").Single();

                Assert.Equal("Furniture", product.Categories.Single().Name);
                Assert.Equal(2048, product.ProductFiles.Single().FileSize);
            }
        }

        private class WebProductsContext : ObjectContext
        {
            private const string Model = "res://*/WebProducts.EFWebProductsDatabaseModel";

            public WebProductsContext(string database)
                : base(new EntityConnection($"metadata={Model}.csdl|{Model}.ssdl|{Model}.msl;provider=System.Data.SQLite;provider connection string='Data Source={database};Foreign Keys=True'"), "EFWebProductsContainer")
            {
            }
        }
    }
}
