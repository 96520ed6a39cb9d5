/*
 * Carries the outcome of validating market resources: separate arrays of category errors and
 * resource package errors, copied once at construction. It offers views over them, such as whether
 * anything failed, which items failed and all errors as one list. Each error pairs the offending
 * web item with an exception describing which property was invalid.
 */
namespace Connecter.Model.WebProducts.DC
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using sybelio.api.Rest.Data.Items;

    internal class WebMarketResourcesValidationResult
    {
        private readonly CategoryValidationError[] mCategoriesValidationErrors;

        private readonly ResourcePackageValidationError[] mResourcePackagesValidationErrors;

        public bool HasInvalidResources
        {
            // True as soon as either array has at least one error; two empty inputs give false.
            get { return mCategoriesValidationErrors.Any() || mResourcePackagesValidationErrors.Any(); }
        }

        /// <summary>
        /// One entry per error, not per category, so a category failing two checks appears twice;
        /// callers needing distinct items must deduplicate.
        /// </summary>
        public IEnumerable<Category> InvalidCategories
        {
            get
            {
                return mCategoriesValidationErrors.Select(e => e.Category).ToArray();
            }
        }

        public IEnumerable<ResourcePackage> InvalidResourcePackages
        {
            get
            {
                return mResourcePackagesValidationErrors.Select(e => e.ResourcePackage).ToArray();
            }
        }

        /// <summary>
        /// Category errors come first, then resource package errors, each in the order the
        /// validator added them.
        /// </summary>
        public IEnumerable<WebResourceValidationError> ValidationErrors
        {
            get
            {
                return mCategoriesValidationErrors.Cast<WebResourceValidationError>().Concat(mResourcePackagesValidationErrors.Cast<WebResourceValidationError>()).ToArray();
            }
        }

        public WebMarketResourcesValidationResult(IEnumerable<CategoryValidationError> categoriesErrors, IEnumerable<ResourcePackageValidationError> resourcePackagesErrors)
        {
            this.mCategoriesValidationErrors = categoriesErrors.ToArray();
            this.mResourcePackagesValidationErrors = resourcePackagesErrors.ToArray();
        }
    }

    /// <summary>
    /// Base for both error kinds, with a protected constructor so it is only created through
    /// CategoryValidationError or ResourcePackageValidationError.
    /// </summary>
    internal class WebResourceValidationError
    {
        public Exception Exception { get; private set; }

        protected WebResourceValidationError(Exception exception)
        {
            this.Exception = exception;
        }
    }

    internal class CategoryValidationError : WebResourceValidationError
    {
        public Category Category { get; private set; }

        public CategoryValidationError(Category category, Exception exception) : base(exception)
        {
            this.Category = category;
        }
    }

    internal class ResourcePackageValidationError : WebResourceValidationError
    {
        public ResourcePackage ResourcePackage { get; private set; }

        public ResourcePackageValidationError(ResourcePackage package, Exception exception) : base(exception)
        {
            this.ResourcePackage = package;
        }
    }
}
