/*
 * Matches files under a directory to the given web products. Results are delivered as
 * ProductFilesMatchResult values through the subscription, and the method returns nothing.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.IO;

namespace Connecter.Model.WebProducts.DC
{
    public interface IDCWebProductFilesMatchManager
    {
        void MatchFilesFromFileSystem(SupplySubscription<ProductFilesMatchResult> subscription, IEnumerable<IWebProduct> products, DirectoryPath directoryPath);
    }
}
