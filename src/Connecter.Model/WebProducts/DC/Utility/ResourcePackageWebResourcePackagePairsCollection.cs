/*
 * Pairs local resource packages with web resource packages by web ID alone, and decides which
 * matched pairs differ in name, description or extensions.
 */
namespace Connecter.Model.WebProducts.DC.Utility
{
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects.WebProducts;

    internal class ResourcePackageWebResourcePackagePairsCollection : EntityWebObjectPairCollectionBase<DCResourcePackage, sybelio.api.Rest.Data.Items.ResourcePackage, long>
    {
        public ResourcePackageWebResourcePackagePairsCollection(IEnumerable<DCResourcePackage> resourcePackages, IEnumerable<sybelio.api.Rest.Data.Items.ResourcePackage> webResourcePackages)
            : base(
                resourcePackages,
                webResourcePackages,
                rp => rp.IDOnWeb,
                wrp => wrp.packageID,
                rp => rp.IDOnWeb)
        {
        }

        /// <summary>
        /// The description is compared with the value from
        /// WebResourcePackageExtensions.GetDescription rather than the raw web field. All
        /// comparisons are case-sensitive, so a change in case alone counts as a change.
        /// </summary>
        protected override bool HasChangesInProperties(DCResourcePackage entity, sybelio.api.Rest.Data.Items.ResourcePackage webObject)
        {
            return entity.Name != webObject.name
                   || entity.Description != WebResourcePackageExtensions.GetDescription(webObject)
                   || entity.Extensions != webObject.extensions;
        }
    }
}
