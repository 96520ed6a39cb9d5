/*
 * Checks downloaded market categories and resource packages for missing or out-of-range values and
 * gathers the problems into a WebMarketResourcesValidationResult. ValidateMarketResources runs the
 * category check and the package check independently. Each failing property adds its own error,
 * pairing the offending item with an exception whose message names the type, the item and the
 * property. The value is read back by reflection. Nothing is thrown; the caller decides what to do
 * from the result.
 */
namespace Connecter.Model.WebProducts.DC
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using sybelio.api.Rest.Data.Items;

    internal class DcWebResourcesValidationServiceProvider
    {
        /// <summary>
        /// Both lists are always produced, even when empty, so the result's HasInvalidResources is
        /// false only when every category and package passes.
        /// </summary>
        public WebMarketResourcesValidationResult ValidateMarketResources(DCWebMarketResources resources)
        {
            var categoriesErrors = this.ValidateWebCategories(resources.Categories);
            var resourcePackagesErrors = this.ValidateResourcePackages(resources.ResourcePackages);

            return new WebMarketResourcesValidationResult(categoriesErrors, resourcePackagesErrors);
        }

        /// <summary>
        /// A category that fails several checks yields several errors; for example, an empty name
        /// plus categoryID 0 adds two entries for the same category. An empty input returns an
        /// empty list.
        /// </summary>
        private IEnumerable<CategoryValidationError> ValidateWebCategories(IEnumerable<Category> webCategories)
        {
            var errors = new List<CategoryValidationError>();

            string name;
            foreach (var category in webCategories)
            {
                name = category.name;
                if (string.IsNullOrEmpty(name))
                {
                    errors.Add(this.GetCategoryValidationException(category, "name"));
                }

                if (category.categoryID < 1)
                {
                    errors.Add(this.GetCategoryValidationException(category, "categoryID"));
                }

                if (string.IsNullOrEmpty(category.categoryGUID))
                {
                    errors.Add(this.GetCategoryValidationException(category, "categoryGUID"));
                }
            }

            return errors;
        }

        /// <summary>
        /// The display name "DcCategory" and the category's own name only shape the message text;
        /// propertyName must match a public property of Category for the reflection lookup.
        /// </summary>
        private CategoryValidationError GetCategoryValidationException(Category category, string propertyName)
        {
            var exception = this.GetValidationException(category, "DcCategory", category.name, propertyName);
            return new CategoryValidationError(category, exception);
        }

        /// <summary>
        /// Same pattern as the category check: name, description and extensions must be non-empty
        /// and packageID must be at least 1, each failure adding a separate error.
        /// </summary>
        private IEnumerable<ResourcePackageValidationError> ValidateResourcePackages(IEnumerable<ResourcePackage> ResourcePackages)
        {
            var errors = new List<ResourcePackageValidationError>();

            string name;
            foreach (var package in ResourcePackages)
            {
                name = package.name;
                if (string.IsNullOrEmpty(name))
                {
                    errors.Add(this.GetResourcePackageValidationException(package, "name"));
                }

                if (package.packageID < 1)
                {
                    errors.Add(this.GetResourcePackageValidationException(package, "packageID"));
                }

                if (string.IsNullOrEmpty(package.description))
                {
                    errors.Add(this.GetResourcePackageValidationException(package, "description"));
                }

                if (string.IsNullOrEmpty(package.extensions))
                {
                    errors.Add(this.GetResourcePackageValidationException(package, "extensions"));
                }
            }

            return errors;
        }

        private ResourcePackageValidationError GetResourcePackageValidationException(ResourcePackage resourcePackage, string propertyName)
        {
            var exception = this.GetValidationException(resourcePackage, "DcResourcePackage", resourcePackage.name, propertyName);
            return new ResourcePackageValidationError(resourcePackage, exception);
        }

        /// <summary>
        /// Builds the message only and never throws it. The property is looked up by name on the
        /// runtime type, and null names or values print as the text null. For example, a category
        /// with a null name and an id of 0 gives: "Web Resource of type DcCategory with name 'null'
        /// has invalid properties! 'categoryID' property is invalid! Value: 0".
        /// </summary>
        private Exception GetValidationException(object obj, string objectTypeDisplayName, string objectName, string propertyName)
        {
            var propertyInfo = obj.GetType().GetProperty(propertyName);
            var value = propertyInfo.GetValue(obj, null);

            var message = string.Format(
                "Web Resource of type {0} with name '{1}' has invalid properties! '{2}' property is invalid! Value: {3}",
                objectTypeDisplayName,
                objectName == null ? "null" : objectName,
                propertyName,
                value == null ? "null" : value.ToString());

            return new DataException(message);
        }
    }
}
