/*
 * Builds a web product whose files come from two sources on the wrapped Product. The first is its
 * ProductFiles; the second is its physical files that are not linked to a ProductFile. Both are
 * wrapped by DCWebProductFile.Create. The product's resource package links are also exposed as
 * packages and as sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class DCWebProduct : WebProduct, IDCWebProduct
    {
        public IEnumerable<IDCResourcePackage> ResourcePackages
        {
            get
            {
                // Projects each link row to its package. The projection is lazy, so each
                // enumeration reads the current links, in the same order as ResourcePackageSizes.
                return WrappedProduct.DCResourcePackages.Select(p_rp => p_rp.DCResourcePackage);
            }
        }

        public IEnumerable<string> ResourcePackageSizes
        {
            get
            {
                return WrappedProduct.DCResourcePackages.Select(p_rp => p_rp.DCResourcePackageSize);
            }
        }

        public DCWebProduct(Product wrapped,Action<WebProduct, string> onPropertyAccessed) :
            base(wrapped,onPropertyAccessed)
        {
            
        }
        protected override IEnumerable<IWebProductFile> GetProductFiles()
        {
            var wrappedProductFiles = DCWebProductFile.Create(WrappedProduct.ProductFiles);

            // Physical files that already back a ProductFile are left out, so a file is not listed
            // twice.
            var wrappedPhysicalFiles = WrappedProduct.PhysicalFiles
                .Where(file => file.ProductFile == null);
            var physicalFiles = DCWebProductFile.Create(wrappedPhysicalFiles);

            return wrappedProductFiles.Concat(physicalFiles).ToList();
        }

        protected override IEnumerable<IWebProductFile> WrapProductFiles(IEnumerable<ProductFile> files)
        {
            return DCWebProductFile.Create(files);
        }

        protected override IEnumerable<IWebProductFile> WrapPhysicalFiles(IEnumerable<Products_UserItems> files)
        {
            // Applies the same filter as GetProductFiles, so a change event gets no entries for
            // physical files that are linked to a ProductFile.
            var tmp = files.Where(file => file.ProductFile == null);
            return DCWebProductFile.Create(tmp);
        }

    }
}
