/*
 * Holds a market's scalar fields and four child collections (products, sellers, users,
 * categories), and keeps each child's Market back reference in step with the collection it sits
 * in. Every scalar setter raises PropertyChanging before and PropertyChanged after storing a
 * different value. Each collection is created lazily as a FixupCollection whose CollectionChanged
 * event goes to a matching Fixup handler, which sets Market on added items and clears it on
 * removed ones. Replacing a whole collection moves that handler from the old list to the new one.
 */
namespace Connecter.Model.BusinessObjects.WebProducts
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;


    public  class Market : IMarket
    {
    
        #region Primitive Properties
    
        /// <summary>
        /// Setting the same value raises no events; only a different ID sends Changing and then
        /// Changed, both named "ID".
        /// </summary>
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
        /// <summary>
        /// Backing field for ID; 0 until set.
        /// </summary>
        private long _iD;
    
        public virtual string Name
        {
            get { return _name; }
            set
            {
                // The != on strings compares contents, so assigning an equal string instance does
                // nothing, while a change from null to a non-null value counts as a change.
                if (_name != value)
                {
                    OnPropertyChanging("Name");
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private string _name;
    
        public virtual string Website
        {
            get { return _website; }
            set
            {
                if (_website != value)
                {
                    OnPropertyChanging("Website");
                    _website = value;
                    OnPropertyChanged("Website");
                }
            }
        }
        private string _website;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// The getter never returns null. The first read creates an empty FixupCollection and
        /// raises Changing and Changed for Products, so merely reading the property can notify
        /// listeners once.
        /// </summary>
        public virtual IList<Product> Products
        {
            get
            {
                if (_products == null)
                {
                    OnPropertyChanging("Products");
                    _products = new FixupCollection<Product>();
                    ((System.Collections.Specialized.INotifyCollectionChanged)_products).CollectionChanged += FixupProducts;
                    OnPropertyChanged("Products");
                }
                return _products;
            }
            set
            {
                // Assigning the list already held does nothing. Otherwise the old FixupCollection
                // is unhooked first, so it stops rewriting Market on its items once it is
                // detached.
                if (!ReferenceEquals(_products, value))
                {
                    // The as-cast yields null for a null list or one that is not a
                    // FixupCollection, and then there is no handler to remove.
                    var previousValue = _products as FixupCollection<Product>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupProducts;
                    }
                    OnPropertyChanging("Products");
                    _products = value;
                    // Only a FixupCollection gets the fixup handler; any other IList is stored as
                    // it is. Items already in the assigned list do not get Market set here,
                    // because only later adds and removes go through FixupProducts. Assigning null
                    // is allowed, and the next get replaces it with a fresh empty collection.
                    var newValue = value as FixupCollection<Product>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupProducts;
                    }
                    OnPropertyChanged("Products");
                }
            }
        }
        /// <summary>
        /// Backing list for Products; null until the first read, or after null is assigned.
        /// </summary>
        private IList<Product> _products;
    
        /// <summary>
        /// Works like Products, with changes routed to FixupSellers.
        /// </summary>
        public virtual IList<Seller> Sellers
        {
            get
            {
                if (_sellers == null)
                {
                    OnPropertyChanging("Sellers");
                    _sellers = new FixupCollection<Seller>();
                    ((System.Collections.Specialized.INotifyCollectionChanged)_sellers).CollectionChanged += FixupSellers;
                    OnPropertyChanged("Sellers");
                }
                return _sellers;
            }
            set
            {
                if (!ReferenceEquals(_sellers, value))
                {
                    var previousValue = _sellers as FixupCollection<Seller>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupSellers;
                    }
                    OnPropertyChanging("Sellers");
                    _sellers = value;
                    var newValue = value as FixupCollection<Seller>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupSellers;
                    }
                    OnPropertyChanged("Sellers");
                }
            }
        }
        private IList<Seller> _sellers;
    
        /// <summary>
        /// Works like Products, with changes routed to FixupUsers.
        /// </summary>
        public virtual IList<User> Users
        {
            get
            {
                if (_users == null)
                {
                    OnPropertyChanging("Users");
                    _users = new FixupCollection<User>();
                    ((System.Collections.Specialized.INotifyCollectionChanged)_users).CollectionChanged += FixupUsers;
                    OnPropertyChanged("Users");
                }
                return _users;
            }
            set
            {
                if (!ReferenceEquals(_users, value))
                {
                    var previousValue = _users as FixupCollection<User>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupUsers;
                    }
                    OnPropertyChanging("Users");
                    _users = value;
                    var newValue = value as FixupCollection<User>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupUsers;
                    }
                    OnPropertyChanged("Users");
                }
            }
        }
        private IList<User> _users;
    
        /// <summary>
        /// Works like Products, with changes routed to FixupCategories.
        /// </summary>
        public virtual IList<Category> Categories
        {
            get
            {
                if (_categories == null)
                {
                    OnPropertyChanging("Categories");
                    _categories = new FixupCollection<Category>();
                    ((System.Collections.Specialized.INotifyCollectionChanged)_categories).CollectionChanged += FixupCategories;
                    OnPropertyChanged("Categories");
                }
                return _categories;
            }
            set
            {
                if (!ReferenceEquals(_categories, value))
                {
                    var previousValue = _categories as FixupCollection<Category>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupCategories;
                    }
                    OnPropertyChanging("Categories");
                    _categories = value;
                    var newValue = value as FixupCollection<Category>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupCategories;
                    }
                    OnPropertyChanged("Categories");
                }
            }
        }
        private IList<Category> _categories;

        #endregion
        #region Association Fixup
    
        /// <summary>
        /// Added products are pointed at this market, even if they belonged to another one. Removed
        /// products are cleared only while they still point here. For example, a product added to
        /// market B's list gets Market = B, and when market A later drops it, it keeps B.
        /// </summary>
        private void FixupProducts(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Product item in e.NewItems)
                {
                    item.Market = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (Product item in e.OldItems)
                {
                    if (ReferenceEquals(item.Market, this))
                    {
                        item.Market = null;
                    }
                }
            }
        }
    
        /// <summary>
        /// Same rule as FixupProducts for Seller items: Market is set on add and cleared on remove
        /// only while it still refers to this market.
        /// </summary>
        private void FixupSellers(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Seller item in e.NewItems)
                {
                    item.Market = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (Seller item in e.OldItems)
                {
                    if (ReferenceEquals(item.Market, this))
                    {
                        item.Market = null;
                    }
                }
            }
        }
    
        /// <summary>
        /// Same rule as FixupProducts for User items.
        /// </summary>
        private void FixupUsers(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (User item in e.NewItems)
                {
                    item.Market = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (User item in e.OldItems)
                {
                    if (ReferenceEquals(item.Market, this))
                    {
                        item.Market = null;
                    }
                }
            }
        }
    
        /// <summary>
        /// Same rule as FixupProducts for Category items.
        /// </summary>
        private void FixupCategories(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Category item in e.NewItems)
                {
                    item.Market = this;
                }
            }
    
            if (e.OldItems != null)
            {
                foreach (Category item in e.OldItems)
                {
                    if (ReferenceEquals(item.Market, this))
                    {
                        item.Market = null;
                    }
                }
            }
        }

        #endregion
        #region INotifyPropertyChanged
    
        /// <summary>
        /// Raised with the property's name before a scalar value or a collection reference is
        /// replaced.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// Checks for subscribers first, because invoking a null delegate would throw.
        /// </summary>
        protected void OnPropertyChanging(string propertyName)
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    
        /// <summary>
        /// Raised after the change, pairing with the earlier PropertyChanging for the same name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
