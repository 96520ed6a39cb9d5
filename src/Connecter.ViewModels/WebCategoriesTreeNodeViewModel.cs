/*
 * Wraps one web category as a tree node and builds view models for its whole subtree, recursively,
 * at construction. Each child is created with this node as its parent and is selected if its ID
 * matches the stored selected category. It is then added to a collection handed to the base class
 * and connected to both this node and the container tree. The node passes the category's
 * ProductsCount changes on to the UI, detaches that handler on dispose, and sorts its children
 * view with WebCategoriesTreeNodeComparer.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using sybelio.Collections;

namespace Connecter.ViewModels
{
    public class WebCategoriesTreeNodeViewModel : TreeNodeBaseViewModel<IWebCategory>
    {
        private readonly ICurrentStateService mCurrentStateService;

        public string Name
        {
            // The name is formatted on every read, not cached.
            get { return mWrappedObject.Name.FirstLetterToUpper(); }
        }

        public override bool CanExpand
        {
            // Always reports the node as expandable, even for categories with no children.
            get { return true; }
        }

        public int ProductsCount
        {
            get { return mWrappedObject.ProductsCount; }
        }

        #region Constructors

        protected WebCategoriesTreeNodeViewModel(WebCategoriesTreeViewModel containerTree,
                                                 WebCategoriesTreeNodeViewModel parent,
                                                 IWebCategory category,
                                                 ITreeAdapter<IWebCategory> categoryTreeAdapter,
                                                 ICurrentStateService stateService)
                                            : base(containerTree, parent, category, categoryTreeAdapter)
        {
            mCurrentStateService = stateService;

            // Runs inside the constructor, so building the root eagerly builds the entire category
            // tree; the recursion stops at categories with no elements.
            WrapChildCategories();

            category.PropertyChanged += OnCategoryPropertyChangedEventHandler;
        }
        public WebCategoriesTreeNodeViewModel(WebCategoriesTreeViewModel containerTree,
                                              IWebCategory category,
                                              ITreeAdapter<IWebCategory> categoryTreeAdapter,
                                              ICurrentStateService stateService)
            : this(containerTree, null, category, categoryTreeAdapter, stateService)
        {
        }

        #endregion

        internal IEnumerable<WebCategoriesTreeNodeViewModel> GetTypedChildren()
        {
            return mChildren.Cast<WebCategoriesTreeNodeViewModel>();
        }

        protected override void SetupChildrenCollectionView()
        {
            base.SetupChildrenCollectionView();

            // The custom comparer applies to the children view used for display; GetTypedChildren
            // reads mChildren directly.
            mChildrenCollectionView.CustomSort = new WebCategoriesTreeNodeComparer();
        }

        private void WrapChildCategories()
        {
            // Read once per node; any child whose ID equals this value is selected as it is
            // created.
            long selectedCatId = mCurrentStateService.SelectedWebCategoryID;

            var children = new ObservableCollectionEx<TreeNodeBaseViewModel<IWebCategory>>();
            foreach (var childCategory in mWrappedObject.Elements())
            {
                var categoryVM = new WebCategoriesTreeNodeViewModel((WebCategoriesTreeViewModel)mContainerTree, this,
                    childCategory, mWrappedObjectTreeAdapter, mCurrentStateService);

                if (childCategory.ID == selectedCatId)
                {
                    categoryVM.IsSelected = true;
                }

                children.Add(categoryVM);
            }
            // The children are handed to the base class before they are connected, so the loop
            // below walks the collection the base now holds.
            SetChildrenCollection(children);

            foreach (TreeNodeBaseViewModel<IWebCategory> childVM in mChildren)
            {
                ConnectChildNode(childVM);
                mContainerTree.ConnectMe(childVM);
            }
        }

        private void OnCategoryPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only ProductsCount is passed on; no other property change on the category, including
            // Name, is raised for this node.
            if (e.PropertyName == "ProductsCount")
            {
                OnPropertyChanged("ProductsCount");
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // Detaching stops the wrapped category's event from keeping a reference to this
            // disposed node.
            WrappedObject.PropertyChanged -= OnCategoryPropertyChangedEventHandler;
        }
    }
}
