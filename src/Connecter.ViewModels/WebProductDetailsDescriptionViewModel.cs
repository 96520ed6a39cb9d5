/*
 * Builds the read-only description section for a web product's details: the base class keeps the
 * product and its containing details view model, and the derived class fills two lists, categories
 * and resource packages, from the product's data. Both lists are filled once in the constructor
 * and exposed through collection views for binding; nothing here refreshes them later. Each list
 * item is wrapped in its own small view model, and the package wrapper reshapes the raw
 * description and file types into display text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Data;

using Connecter.Composition;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Web;
using Connecter.Services;

using sybelio;
using sybelio.IO;
using sybelio.Presentation.WPF.Commands;
using System.Text.RegularExpressions;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Holds only the product and the containing view model, so that subclasses can read them; it
    /// does no work of its own.
    /// </summary>
    internal class WebProductDetailsDescriptionViewModelBase : BaseViewModel
    {
        #region Fields

        protected readonly IWebProduct mWebProduct;
        protected readonly WebProductDetailsViewModel mContainingVM;

        #endregion // Fields

        #region Constructor(s)
        public WebProductDetailsDescriptionViewModelBase(IWebProduct webproduct, WebProductDetailsViewModel containingVM)
        {
            mWebProduct = webproduct;
            mContainingVM = containingVM;
        }
        #endregion // Constructor(s)
    }

    internal class DCWebProductDetailsDescriptionViewModel : WebProductDetailsDescriptionViewModelBase
    {
        #region Fields
        IDCWebProduct mDCWebProduct;
        protected readonly ObservableCollection<DCWebCategoryViewModel> mCategories;
        /// <summary>
        /// No sort or filter is set on these views, so they show items in the order the constructor
        /// adds them.
        /// </summary>
        protected readonly ListCollectionView mCategoriesCollectionView;
        protected readonly ObservableCollection<DCResourcePackageViewModel> mResourcePackages;
        protected readonly ListCollectionView mResourcePackagesCollectionView;
        #endregion // Fields

        #region Properties

        public System.ComponentModel.ICollectionView Categories
        {
            get { return mCategoriesCollectionView; }
        }

        public System.ComponentModel.ICollectionView ResourcePackages
        {
            get { return mResourcePackagesCollectionView; }
        }

        #endregion Properties

        #region Constructor(s)
        public DCWebProductDetailsDescriptionViewModel(IDCWebProduct webproduct, WebProductDetailsViewModel containingVM)
            : base(webproduct, containingVM)
        {
            // The constructor parameter is already an IDCWebProduct; the cast only recovers that
            // type from the base field.
            mDCWebProduct = (IDCWebProduct)mWebProduct;

            mCategories = new ObservableCollection<DCWebCategoryViewModel>();
            mCategoriesCollectionView = new ListCollectionView(mCategories);

            mResourcePackages = new ObservableCollection<DCResourcePackageViewModel>();
            mResourcePackagesCollectionView = new ListCollectionView(mResourcePackages);

            // These calls come after both collections are created; if they ran earlier they would
            // add to null fields.
            InitializeCategories();
            InitializeResourcePackages();
        } 
        #endregion Constructor

        #region Business routines

        private void InitializeCategories()
        {
            // Categories are sorted by FullName before being added, so they always display in name
            // order.
            var categories = mDCWebProduct.Categories.Select(c => new DCWebCategoryViewModel(c));
            // OrderBy on string keys uses the default comparer, which follows the current culture.
            foreach (var cvm in categories.OrderBy(cvm => cvm.FullName))
                mCategories.Add(cvm);
        }

        private void InitializeResourcePackages()
        {
            // Packages and sizes are paired by position; the loop stops at the end of the shorter
            // sequence, so extra items in either one are dropped.
            IEnumerator<IDCResourcePackage> rpe = mDCWebProduct.ResourcePackages.GetEnumerator();
            IEnumerator<string> size = mDCWebProduct.ResourcePackageSizes.GetEnumerator();
            // A skipped .dcm package still uses up its size, which keeps the pairing aligned:
            // packages a.obj, b.dcm, c.fbx with sizes 1, 2, 3 give a.obj with 1 and c.fbx with 3.
            while (rpe.MoveNext() && size.MoveNext())
            {
                // ignore DCM files:
                if (String.Equals(rpe.Current.FileTypes, ".dcm", StringComparison.OrdinalIgnoreCase))
                    continue;
                mResourcePackages.Add(new DCResourcePackageViewModel(rpe.Current, size.Current));
            }
        }

        #endregion Business routines
    }

    /// <summary>
    /// Wraps a category and exposes only FullName, which is both the displayed text and the sort
    /// key.
    /// </summary>
    internal class DCWebCategoryViewModel : BaseViewModel
    {
        readonly IWebCategory mWebCategory;

        public string FullName { get { return mWebCategory.FullName; } }

        public DCWebCategoryViewModel(IWebCategory category)
        {
            mWebCategory = category;
        }
    }

    /// <summary>
    /// Stores the package and its size as given; only FileTypes is formatted up front.
    /// </summary>
    internal class DCResourcePackageViewModel : BaseViewModel
    {
        readonly IDCResourcePackage mResourcePackage;
        readonly string mResourcePackageSize;
        string mFileTypesStr;

        public string Name { get { return mResourcePackage.Name; } }
        /// <summary>
        /// Computed on every read: HTML tags are removed, a "more..." marker is dropped, and two
        /// HTML entities are replaced; any other entity remains as text.
        /// </summary>
        public string Description 
        {
            get 
            {
                // A null description is returned as an empty string, because Regex.Replace throws
                // on null input.
                if (mResourcePackage.Description == null)
                    return string.Empty;
                // For example, "<b>Hi</b> more..." becomes "Hi more..." after tag removal and "Hi
                // " after the marker goes; the marker match is case-sensitive and is removed
                // wherever it appears in the text.
                var temp = Regex.Replace(mResourcePackage.Description, "<[^>]+>", "");
                var description = new StringBuilder(temp)
                                        .Replace("more...", "")
                                        .Replace("&nbsp;", " ")
                                        .Replace("&rsquo;", "'");
                return description.ToString();
            }
        }
        public string FileTypes { get { return mFileTypesStr; } }
        public string Size { get { return mResourcePackageSize; } }

        public DCResourcePackageViewModel(IDCResourcePackage resourcePackage, string resourcePackageSize)
        {
            mResourcePackage = resourcePackage;
            mResourcePackageSize = resourcePackageSize;
            // Computed once, for example ".obj" gives "(.obj)"; a null value gives "()".
            mFileTypesStr = string.Format("({0})", mResourcePackage.FileTypes);
        }
    }
}
