/*
 * Web product category in a tree under a market, kept consistent on both sides of each relation.
 * Setting Market or Parent adds this category to the new owner's collection and removes it from
 * the old one. Adding to or removing from Children or Products updates the other side through
 * CollectionChanged handlers on the FixupCollection instances. The category also listens to its
 * own property notifications so it always watches the current Products list. FullName and
 * ProductsCount are computed on first read and cached, and a change to a Products list clears the
 * count on this category and every ancestor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Connecter.Model.Web;
using Connecter.Services;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class Category : IWebCategory, INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// Cache for FullName; it is null until the first read, and nothing in this class clears it
		/// afterwards.
		/// </summary>
		private string mFullName;
		/// <summary>
		/// A negative value means the count is not computed yet; the constructor starts it at -1.
		/// </summary>
		private int mProductsCount;
		private long _iD;
		private string _name;
		private string _guid;
		private long _iDOnWeb;
		private string _parent_Guid;
		private Connecter.Model.BusinessObjects.WebProducts.Market _market;
		private IList<Connecter.Model.BusinessObjects.WebProducts.Category> _children;
		private Connecter.Model.BusinessObjects.WebProducts.Category _parent;
		private IList<Connecter.Model.BusinessObjects.WebProducts.Product> _products;

        #region POCO Properties
	
		public virtual long ID
		{
			get { return _iD; }
			set
			{
				if (_iD != value)
				{
					OnPropertyChanging("ID");
					_iD = value;
					OnPropertyChanged("ID");
				}
			}
		}
		
		public virtual string Name
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					OnPropertyChanging("Name");
					_name = value;
					OnPropertyChanged("Name");
				}
			}
		}
		
		public virtual string Guid
		{
			get { return _guid; }
			set
			{
				if (_guid != value)
				{
					OnPropertyChanging("Guid");
					_guid = value;
					OnPropertyChanged("Guid");
				}
			}
		}
		
		public virtual long IDOnWeb
		{
			get { return _iDOnWeb; }
			set
			{
				if (_iDOnWeb != value)
				{
					OnPropertyChanging("IDOnWeb");
					_iDOnWeb = value;
					OnPropertyChanged("IDOnWeb");
				}
			}
		}
		
		public virtual string Parent_Guid
		{
			get { return _parent_Guid; }
			set
			{
				if (_parent_Guid != value)
				{
					OnPropertyChanging("Parent_Guid");
					_parent_Guid = value;
					OnPropertyChanged("Parent_Guid");
				}
			}
		}
		
		public virtual Connecter.Model.BusinessObjects.WebProducts.Market Market
		{
			get { return _market; }
			set
			{
				if (!ReferenceEquals(_market, value))
				{
					var previousValue = _market;
					_market = value;
					FixupMarket(previousValue);
				}
			}
		}
		
		public virtual IList<Connecter.Model.BusinessObjects.WebProducts.Category> Children
		{
			get
			{
				if (_children == null)
				{
					// Creating the list on first read raises PropertyChanging and PropertyChanged.
					// For Products, that PropertyChanged is what hooks the count invalidation onto
					// the new list.
					OnPropertyChanging("Children");
					var newCollection = new FixupCollection<Connecter.Model.BusinessObjects.WebProducts.Category>();
					newCollection.CollectionChanged += FixupChildren;
					_children = newCollection;
					OnPropertyChanged("Children");
				}
				return _children;
			}
			set
			{
				if (!ReferenceEquals(_children, value))
				{
					// Only FixupCollection instances are hooked, so if another IList is assigned
					// here, adding to it does not set the child's Parent.
					var previousValue = _children as FixupCollection<Connecter.Model.BusinessObjects.WebProducts.Category>;
					if (previousValue != null)
					{
						previousValue.CollectionChanged -= FixupChildren;
					}
					OnPropertyChanging("Children");
					_children = value;
					var newValue = value as FixupCollection<Connecter.Model.BusinessObjects.WebProducts.Category>;
					if (newValue != null)
					{
						newValue.CollectionChanged += FixupChildren;
					}
					OnPropertyChanged("Children");
				}
			}
		}
		
		public virtual Connecter.Model.BusinessObjects.WebProducts.Category Parent
		{
			get { return _parent; }
			set
			{
				// This reference check ends the fixup round trip: setting child.Parent to p adds
				// child to p.Children, and FixupChildren then sets child.Parent to p again, which
				// stops here.
				if (!ReferenceEquals(_parent, value))
				{
					var previousValue = _parent;
					_parent = value;
					FixupParent(previousValue);
				}
			}
		}
		
		public virtual IList<Connecter.Model.BusinessObjects.WebProducts.Product> Products
		{
			get
			{
				if (_products == null)
				{
					OnPropertyChanging("Products");
					var newCollection = new FixupCollection<Connecter.Model.BusinessObjects.WebProducts.Product>();
					newCollection.CollectionChanged += FixupProducts;
					_products = newCollection;
					OnPropertyChanged("Products");
				}
				return _products;
			}
			set
			{
				if (!ReferenceEquals(_products, value))
				{
					var previousValue = _products as FixupCollection<Connecter.Model.BusinessObjects.WebProducts.Product>;
					if (previousValue != null)
					{
						previousValue.CollectionChanged -= FixupProducts;
					}
					OnPropertyChanging("Products");
					_products = value;
					var newValue = value as FixupCollection<Connecter.Model.BusinessObjects.WebProducts.Product>;
					if (newValue != null)
					{
						newValue.CollectionChanged += FixupProducts;
					}
					OnPropertyChanged("Products");
				}
			}
		}

        #endregion
	
		#region Association Fixup
	
		private void FixupMarket(Connecter.Model.BusinessObjects.WebProducts.Market previousValue)
		{
			// The Contains checks make the fixup repeatable without harm, so calls coming back
			// from the other side find nothing left to do.
			if (previousValue != null && previousValue.Categories.Contains(this))
			{
				previousValue.Categories.Remove(this);
			}

			if (Market != null)
			{
				if (!Market.Categories.Contains(this))
				{
					Market.Categories.Add(this);
				}
			}
		}
	
		private void FixupParent(Connecter.Model.BusinessObjects.WebProducts.Category previousValue)
		{
			if (previousValue != null && previousValue.Children.Contains(this))
			{
				previousValue.Children.Remove(this);
			}

			if (Parent != null)
			{
				if (!Parent.Children.Contains(this))
				{
					Parent.Children.Add(this);
				}
			}
		}
	
		private void FixupChildren(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (Connecter.Model.BusinessObjects.WebProducts.Category item in e.NewItems)
				{
					item.Parent = this;
				}
			}
	
			if (e.OldItems != null)
			{
				foreach (Connecter.Model.BusinessObjects.WebProducts.Category item in e.OldItems)
				{
					// The Parent is cleared only while it still points here. When a child moves
					// from p to q, _parent is already q before FixupParent removes it from
					// p.Children, so p's handler leaves q in place.
					if (ReferenceEquals(item.Parent, this))
					{
						item.Parent = null;
					}
				}
			}
		}
	
		/// <summary>
		/// Keeps the product's Categories list in step with this category's Products list. The
		/// Contains checks stop repeated adds and guard removals.
		/// </summary>
		private void FixupProducts(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (Connecter.Model.BusinessObjects.WebProducts.Product item in e.NewItems)
				{
					if (!item.Categories.Contains(this))
					{
						item.Categories.Add(this);
					}
				}
			}
	
			if (e.OldItems != null)
			{
				foreach (Connecter.Model.BusinessObjects.WebProducts.Product item in e.OldItems)
				{
					if (item.Categories.Contains(this))
					{
						item.Categories.Remove(this);
					}
				}
			}
		}

        #endregion

        #region INotifyPropertyChanging

        public event PropertyChangingEventHandler PropertyChanging;

        protected void OnPropertyChanging(String propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion
	
		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		#endregion

        #region IWebCategory implementation

        IWebCategory IWebCategory.GetChild(int index)
        {
            return Children[index];
        }

        IWebCategory IWebCategory.Parent
        {
            get { return Parent; }
        }

        IEnumerable<IWebCategory> IWebCategory.Children
        {
            get { return Children; }
        }

        public string FullName
        {
            get {
                if (mFullName == null) {
                    // Joins the names from AncestorsAndSelf, in reverse order, after passing each
                    // through FirstLetterToUpper, with " » " between them. A later rename or
                    // reparenting does not rebuild the cached text.
                    var ancestors = from c in this.AncestorsAndSelf().Reverse()
                                    select c.Name.FirstLetterToUpper();
                    mFullName = string.Join(" » ", ancestors);
                }
                return mFullName;
            }
        }

        /// <summary>
        /// Static and lazy, so every category shares one lookup from the composition container, and
        /// the lookup happens only on first use.
        /// </summary>
        private static readonly Lazy<Connecter.Model.Web.IDCWebAccountManager> mDcWebAccountManager =
            new Lazy<Connecter.Model.Web.IDCWebAccountManager>(Composition.CompositionCore.Get<Connecter.Model.Web.IDCWebAccountManager>);
        private static readonly Lazy<IDispatcherService> mDispatcherService = new Lazy<IDispatcherService>(Composition.CompositionCore.Get<IDispatcherService>);

        private IDCWebAccountManager DcWebAccountManager
        {
            get { return mDcWebAccountManager.Value; }
        }
        private IDispatcherService DispatcherService
        {
            get { return mDispatcherService.Value; }
        }
        public long LoggedInUserID
        {
            get
            {
                // Returns -1 when there is no account manager or no logged-in user; ProductsCount
                // then filters products by that ID. The cast below requires LoggedInUser to be a
                // User.
                if (DcWebAccountManager != null && DcWebAccountManager.IsUserLoggedIn)
                {
                    return ((User)DcWebAccountManager.LoggedInUser).ID;
                }
                else
                {
                    return -1;
                }
            }
        }

        public Category()
        {
            mProductsCount = -1;
            // Subscribing to its own change events lets the category move its collection-changed
            // hook whenever the Products list is created or replaced.
            PropertyChanging += OnThisCategoryPropertyChanging;
            PropertyChanged += OnThisCategoryPropertyChanged;
        }
        
        public int ProductsCount
        {
            get
            {
                // Counts products in this category and every descendant that are assigned to the
                // logged-in user, distinct by product ID. A product listed in both a category and
                // its child is therefore counted once. The value stays cached until
                // InvalidateCachedProductsCount resets it, and a change of logged-in user does not
                // reset it.
                if (mProductsCount < 0) {
                    var products = from c in this.DescendantsAndSelf()
                                   from p in ((Category)c).Products
                                   where p.Users.Any(u => u.ID == LoggedInUserID)
                                   select p.ID;
                    mProductsCount = (from p in products.Distinct()
                                      select p).Count();
               }
                return mProductsCount;
            }
        }

        private void OnThisCategoryPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            if (e.PropertyName == "Products")
            {
                // Unhooks the outgoing list before it is replaced, so edits to the old list stop
                // invalidating the count.
                var observableProducts = this._products as INotifyCollectionChanged;
                if (observableProducts != null)
                {
                    observableProducts.CollectionChanged -= OnThisCategoryProductsChangedCollectionChanged;
                }
            }
        }

        private void OnThisCategoryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Products")
            {
                var observableProducts = this._products as INotifyCollectionChanged;
                if (observableProducts != null)
                {
                    observableProducts.CollectionChanged += OnThisCategoryProductsChangedCollectionChanged;
                }
            }
        }

        private void OnThisCategoryProductsChangedCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Ancestors are invalidated too, because their counts include the products of their
            // descendants.
            foreach (Category cat in this.AncestorsAndSelf().Cast<Category>()) {
                cat.InvalidateCachedProductsCount();
            }
        }

        private void InvalidateCachedProductsCount()
        {
            // Invalidates only when a value is cached, so a burst of changes raises a single
            // notification until the count is read again. The notification is posted through the
            // dispatcher instead of being raised inside the collection change.
            if (mProductsCount >= 0) {
                mProductsCount = -1;
                DispatcherService.BeginInvoke(() => OnPropertyChanged("ProductsCount"));
            }
        }

        public int ChildrenCount
        {
            // Reading this creates the Children list if it does not exist yet.
            get { return Children.Count; }
        }

        #endregion
	}
}
