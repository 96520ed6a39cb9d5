/*
 * Pairs local categories with web categories by web ID and name, and decides which matched pairs
 * differ in name, GUID or parent GUID.
 */
namespace Connecter.Model.WebProducts.DC.Utility
{
    using System.Collections.Generic;
    using System;

    using Connecter.Model.BusinessObjects.WebProducts;

    internal class CategoryWebCategoryPairsCollection : EntityWebObjectPairCollectionBase<Category, sybelio.api.Rest.Data.Items.Category, Key>
    {
        public CategoryWebCategoryPairsCollection(IEnumerable<Category> categories, IEnumerable<sybelio.api.Rest.Data.Items.Category> webCategories)
            : base(
                categories,
                webCategories,
                cat => new Key(cat.IDOnWeb, cat.Name),
                webCat => new Key(webCat.categoryID, webCat.name),
                cat => cat.IDOnWeb)
        {
        }

        public Category GetCategory(long webID)
        {
            return this.GetEntity(webID);
        }

        /// <summary>
        /// Pairs are keyed by ID plus a case-insensitive name, but this check uses case-sensitive
        /// !=. So local (5,"Shoes") and web (5,"shoes") share a pair and count as changed, while
        /// (5,"Shoes") and (5,"Boots") form two one-sided pairs and are never compared here.
        /// </summary>
        protected override bool HasChangesInProperties(Category entity, sybelio.api.Rest.Data.Items.Category webObject)
        {
            return entity.Name != webObject.name
                || entity.Guid != webObject.categoryGUID
                || entity.Parent_Guid != webObject.parentGUID;
        }
    }
}
