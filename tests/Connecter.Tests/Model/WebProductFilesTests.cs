using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Connecter.Model.BusinessObjects.WebProducts;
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
    }
}
