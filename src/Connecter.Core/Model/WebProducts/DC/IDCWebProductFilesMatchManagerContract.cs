/*
 * An abstract IDCWebProductFilesMatchManager whose single match method returns without reading the
 * subscription, products or directory and without pushing any result.
 */
using System.Collections.Generic;
using sybelio;
using sybelio.Threading;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.IO;

namespace Connecter.Model.WebProducts.DC
{
    internal abstract class IDCWebProductFilesMatchManagerContract
        : IDCWebProductFilesMatchManager
    {
        public void MatchFilesFromFileSystem(SupplySubscription<ProductFilesMatchResult> subscription, IEnumerable<IWebProduct> products, DirectoryPath directoryPath)
        {
        }
    }
}
