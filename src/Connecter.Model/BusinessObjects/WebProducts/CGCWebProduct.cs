/*
 * Wraps a Product as a web product that offers no files. All three file hooks of WebProduct throw
 * NotSupportedException, so reading ProductFiles fails. A change to the wrapped file collections
 * also fails when it carries items and ProductFilesChanged has a subscriber.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class CGCWebProduct : WebProduct, ICGCWebProduct
    {
        public CGCWebProduct(Product wrapped,Action<WebProduct, string> onPropertyAccessed) :
            base(wrapped,onPropertyAccessed)
        {
            
        }
        protected override IEnumerable<IWebProductFile> GetProductFiles()
        {
            throw new NotSupportedException();
        }

        protected override IEnumerable<IWebProductFile> WrapProductFiles(IEnumerable<ProductFile> files)
        {
            throw new NotSupportedException();
        }

        protected override IEnumerable<IWebProductFile> WrapPhysicalFiles(IEnumerable<Products_UserItems> files)
        {
            throw new NotSupportedException();
        }
    }
}
