/*
 * Holds the market categories and resource packages received together, enumerating each input
 * sequence once into an array at construction so the fields keep a fixed snapshot.
 */
namespace Connecter.Model.WebProducts.DC
{
    using System.Collections.Generic;
    using System.Linq;

    using sybelio.api.Rest.Data.Items;

    internal class DCWebMarketResources
    {
        public readonly Category[] Categories;

        public readonly ResourcePackage[] ResourcePackages;

        public DCWebMarketResources(IEnumerable<Category> categories, IEnumerable<ResourcePackage> resourcePackages)
        {
            this.Categories = categories.ToArray();
            this.ResourcePackages = resourcePackages.ToArray();
        }
    }
}
