/*
 * Holds a product's scalar values and its links to previews, files, user items, users, categories,
 * resource packages, attributes, a Market and a Seller, and keeps both ends of each link in step.
 * Each scalar setter raises PropertyChanging before the write and PropertyChanged after it, and
 * only when the value differs. Each collection property lazily creates a FixupCollection and
 * subscribes a Fixup handler to its CollectionChanged event. Adding or removing an item then
 * updates the item's side of the link: one-to-many items get their Product set or cleared, while
 * Users and Categories get this product added to or removed from their own Products list. The
 * Market and Seller setters move the product between the old and new owner's Products list.
 */
namespace Connecter.Model.BusinessObjects.WebProducts
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Every fixup checks Contains or ReferenceEquals before it writes, so repeating a call with
    /// the same values changes nothing and adds no duplicates. Keep those checks when adding a new
    /// association, because mirrored updates between the two ends stop only at them.
    /// </summary>
    public class Product : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region Scalar Properties
    
        /// <summary>
        /// The members are virtual, so a derived type can override the accessors; the attribute
        /// silences the CA2214 analysis warning about calling overridable members from
        /// constructors.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual long ID
        {
            get
            {
                return _iD;
            }
            set
            {
                // The comparison is on long values, so assigning the current ID again raises no
                // events at all.
                if (_iD != value)
                {
                    // PropertyChanging fires while the field still holds the old value, so its
                    // handlers can read it; PropertyChanged fires after the write, when the getter
                    // already returns the new value.
                    OnPropertyChanging("ID");
                    _iD = value;
                    OnPropertyChanged("ID");
                }
            }
        }
        private long _iD;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual string Guid
        {
            get
            {
                return _guid;
            }
            set
            {
                // String != compares contents, not references, so assigning an equal string built
                // elsewhere raises no events; changing null to an empty string does count as a
                // change.
                if (_guid != value)
                {
                    OnPropertyChanging("Guid");
                    _guid = value;
                    OnPropertyChanged("Guid");
                }
            }
        }
        private string _guid;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Same guard as Guid: only a different string content raises the two events.
                if (_name != value)
                {
                    OnPropertyChanging("Name");
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private string _name;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual long IDOnWeb
        {
            get
            {
                return _iDOnWeb;
            }
            set
            {
                // Same long comparison and event order as ID; the two IDs are stored and notified
                // independently.
                if (_iDOnWeb != value)
                {
                    OnPropertyChanging("IDOnWeb");
                    _iDOnWeb = value;
                    OnPropertyChanged("IDOnWeb");
                }
            }
        }
        private long _iDOnWeb;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual string Link
        {
            get
            {
                return _link;
            }
            set
            {
                // Same content comparison as the other string properties.
                if (_link != value)
                {
                    OnPropertyChanging("Link");
                    _link = value;
                    OnPropertyChanged("Link");
                }
            }
        }
        private string _link;

        #endregion

        #region Navigation Properties
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual IList<ProductPreview> ProductPreviews
        {
            get
            {
                // The getter never returns null: a null field, whether it was never set or was set
                // to null, is replaced with a new FixupCollection. Because the getter assigns the
                // field, the first read raises PropertyChanging and PropertyChanged for
                // ProductPreviews.
                if (_productPreviews == null)
                {
                    OnPropertyChanging("ProductPreviews");
                    var newCollection = new FixupCollection<ProductPreview>();
                    // The handler is attached before the field is published, so every Add or
                    // Remove on the returned list reaches FixupProductPreviews.
                    newCollection.CollectionChanged += FixupProductPreviews;
                    _productPreviews = newCollection;
                    OnPropertyChanged("ProductPreviews");
                }
                return _productPreviews;
            }
            set
            {
                // This is a reference check, so assigning the same list instance again does
                // nothing, even if its contents have changed in the meantime.
                if (!ReferenceEquals(_productPreviews, value))
                {
                    var previousValue = _productPreviews as FixupCollection<ProductPreview>;
                    if (previousValue != null)
                    {
                        // Unhooking the old list stops its later edits from touching this product.
                        // Items already in it keep their Product pointing here, because the setter
                        // does not rewrite them.
                        previousValue.CollectionChanged -= FixupProductPreviews;
                    }
                    OnPropertyChanging("ProductPreviews");
                    _productPreviews = value;
                    // Only a FixupCollection gets the handler. Any other IList, for example a
                    // List<ProductPreview>, is stored as it is, and later edits to it leave the
                    // items' Product untouched. Null is stored too, and the next read of the
                    // getter replaces it.
                    var newValue = value as FixupCollection<ProductPreview>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupProductPreviews;
                    }
                    OnPropertyChanged("ProductPreviews");
                }
            }
        }
        private IList<ProductPreview> _productPreviews;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual IList<ProductFile> ProductFiles
        {
            get
            {
                // Same lazy creation and rehooking as ProductPreviews, with FixupProductFiles as
                // the handler, which sets or clears ProductFile.Product.
                if (_productFiles == null)
                {
                    OnPropertyChanging("ProductFiles");
                    var newCollection = new FixupCollection<ProductFile>();
                    newCollection.CollectionChanged += FixupProductFiles;
                    _productFiles = newCollection;
                    OnPropertyChanged("ProductFiles");
                }
                return _productFiles;
            }
            set
            {
                if (!ReferenceEquals(_productFiles, value))
                {
                    var previousValue = _productFiles as FixupCollection<ProductFile>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupProductFiles;
                    }
                    OnPropertyChanging("ProductFiles");
                    _productFiles = value;
                    var newValue = value as FixupCollection<ProductFile>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupProductFiles;
                    }
                    OnPropertyChanged("ProductFiles");
                }
            }
        }
        private IList<ProductFile> _productFiles;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual IList<Products_UserItems> PhysicalFiles
        {
            get
            {
                // Same pattern again; the items are Products_UserItems, and FixupPhysicalFiles
                // sets or clears their Product.
                if (_physicalFiles == null)
                {
                    OnPropertyChanging("PhysicalFiles");
                    var newCollection = new FixupCollection<Products_UserItems>();
                    newCollection.CollectionChanged += FixupPhysicalFiles;
                    _physicalFiles = newCollection;
                    OnPropertyChanged("PhysicalFiles");
                }
                return _physicalFiles;
            }
            set
            {
                if (!ReferenceEquals(_physicalFiles, value))
                {
                    var previousValue = _physicalFiles as FixupCollection<Products_UserItems>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupPhysicalFiles;
                    }
                    OnPropertyChanging("PhysicalFiles");
                    _physicalFiles = value;
                    var newValue = value as FixupCollection<Products_UserItems>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupPhysicalFiles;
                    }
                    OnPropertyChanged("PhysicalFiles");
                }
            }
        }
        private IList<Products_UserItems> _physicalFiles;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual IList<User> Users
        {
            get
            {
                // Users is a many-to-many link. Its handler edits each User's Products list
                // instead of setting a single back-reference.
                if (_users == null)
                {
                    OnPropertyChanging("Users");
                    var newCollection = new FixupCollection<User>();
                    newCollection.CollectionChanged += FixupUsers;
                    _users = newCollection;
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
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual Market Market
        {
            get
            {
                return _market;
            }
            set
            {
                // Assigning the same Market instance again is a no-op.
                if (!ReferenceEquals(_market, value))
                {
                    var previousValue = _market;
                    // The field is written before FixupMarket runs, so inside FixupMarket the
                    // Market getter returns the new owner while previousValue holds the old one.
                    // Unlike the scalar properties, this setter raises no PropertyChanging or
                    // PropertyChanged events.
                    _market = value;
                    FixupMarket(previousValue);
                }
            }
        }
        private Market _market;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual Seller Seller
        {
            get
            {
                return _seller;
            }
            set
            {
                // Same reference guard and write-then-fixup order as Market, with no change events
                // raised.
                if (!ReferenceEquals(_seller, value))
                {
                    var previousValue = _seller;
                    _seller = value;
                    FixupSeller(previousValue);
                }
            }
        }
        private Seller _seller;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual IList<Category> Categories
        {
            get
            {
                // Categories is the other many-to-many link. FixupCategories mirrors membership
                // into each Category's Products list.
                if (_categories == null)
                {
                    OnPropertyChanging("Categories");
                    var newCollection = new FixupCollection<Category>();
                    newCollection.CollectionChanged += FixupCategories;
                    _categories = newCollection;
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
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual IList<Products_DCResourcePackages> DCResourcePackages
        {
            get
            {
                // Same lazy creation and rehooking pattern; FixupDCResourcePackages sets or clears
                // Product on each Products_DCResourcePackages item.
                if (_dCResourcePackages == null)
                {
                    OnPropertyChanging("DCResourcePackages");
                    var newCollection = new FixupCollection<Products_DCResourcePackages>();
                    newCollection.CollectionChanged += FixupDCResourcePackages;
                    _dCResourcePackages = newCollection;
                    OnPropertyChanged("DCResourcePackages");
                }
                return _dCResourcePackages;
            }
            set
            {
                if (!ReferenceEquals(_dCResourcePackages, value))
                {
                    var previousValue = _dCResourcePackages as FixupCollection<Products_DCResourcePackages>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupDCResourcePackages;
                    }
                    OnPropertyChanging("DCResourcePackages");
                    _dCResourcePackages = value;
                    var newValue = value as FixupCollection<Products_DCResourcePackages>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupDCResourcePackages;
                    }
                    OnPropertyChanged("DCResourcePackages");
                }
            }
        }
        private IList<Products_DCResourcePackages> _dCResourcePackages;
    
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual IList<ProductAttribute> ProductAttributes
        {
            get
            {
                // ProductAttribute's own FixupProduct also adds to this list, so the link can be
                // made from either end.
                if (_productAttributes == null)
                {
                    OnPropertyChanging("ProductAttributes");
                    var newCollection = new FixupCollection<ProductAttribute>();
                    newCollection.CollectionChanged += FixupProductAttributes;
                    _productAttributes = newCollection;
                    OnPropertyChanged("ProductAttributes");
                }
                return _productAttributes;
            }
            set
            {
                if (!ReferenceEquals(_productAttributes, value))
                {
                    var previousValue = _productAttributes as FixupCollection<ProductAttribute>;
                    if (previousValue != null)
                    {
                        previousValue.CollectionChanged -= FixupProductAttributes;
                    }
                    OnPropertyChanging("ProductAttributes");
                    _productAttributes = value;
                    var newValue = value as FixupCollection<ProductAttribute>;
                    if (newValue != null)
                    {
                        newValue.CollectionChanged += FixupProductAttributes;
                    }
                    OnPropertyChanged("ProductAttributes");
                }
            }
        }
        private IList<ProductAttribute> _productAttributes;

        #endregion

        #region Association Fixup
    
        /// <summary>
        /// Example: when Market changes from A to B, this product is removed from A.Products if it
        /// is listed there and added to B.Products if it is missing. Setting Market to null only
        /// removes it from A, and setting it from null only adds it to B.
        /// </summary>
        private void FixupMarket(Market previousValue)
        {
            if (previousValue != null && previousValue.Products.Contains(this))
            {
                previousValue.Products.Remove(this);
            }
            if (Market != null && !Market.Products.Contains(this))
            {
                Market.Products.Add(this);
            }
        }
    
        /// <summary>
        /// Same two steps as FixupMarket, applied to Seller.Products.
        /// </summary>
        private void FixupSeller(Seller previousValue)
        {
            if (previousValue != null && previousValue.Products.Contains(this))
            {
                previousValue.Products.Remove(this);
            }
            if (Seller != null && !Seller.Products.Contains(this))
            {
                Seller.Products.Add(this);
            }
        }
    
        /// <summary>
        /// Runs for each CollectionChanged raised by the hooked ProductPreviews list. NewItems and
        /// OldItems are each checked for null, so an event carrying only one of them is handled.
        /// </summary>
        private void FixupProductPreviews(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ProductPreview item in e.NewItems)
                {
                    // An added preview is pointed at this product even if it pointed at another
                    // one before.
                    item.Product = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (ProductPreview item in e.OldItems)
                {
                    // A removed preview is cleared only if it still points here. A preview already
                    // moved to another product, whose setter wrote the new owner before this
                    // event, keeps that link.
                    if (ReferenceEquals(item.Product, this))
                    {
                        item.Product = null;
                    }
                }
            }
        }
    
        /// <summary>
        /// Same rules as FixupProductPreviews, applied to ProductFile.Product. Together with
        /// ProductFile.FixupProduct this keeps the file's Product and this list in agreement.
        /// </summary>
        private void FixupProductFiles(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ProductFile item in e.NewItems)
                {
                    item.Product = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (ProductFile item in e.OldItems)
                {
                    if (ReferenceEquals(item.Product, this))
                    {
                        item.Product = null;
                    }
                }
            }
        }
    
        /// <summary>
        /// Same set-on-add, clear-only-if-still-here rule, applied to Products_UserItems.Product.
        /// </summary>
        private void FixupPhysicalFiles(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Products_UserItems item in e.NewItems)
                {
                    item.Product = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (Products_UserItems item in e.OldItems)
                {
                    if (ReferenceEquals(item.Product, this))
                    {
                        item.Product = null;
                    }
                }
            }
        }
    
        /// <summary>
        /// For each added User, this product is added to that User's Products list if it is
        /// missing. For each removed User, it is taken out of that list if it is present. The
        /// Contains checks make the update a no-op when the User's side is already correct.
        /// </summary>
        private void FixupUsers(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (User item in e.NewItems)
                {
                    if (!item.Products.Contains(this))
                    {
                        item.Products.Add(this);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (User item in e.OldItems)
                {
                    if (item.Products.Contains(this))
                    {
                        item.Products.Remove(this);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same membership mirroring as FixupUsers, applied to each Category's Products list.
        /// </summary>
        private void FixupCategories(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Category item in e.NewItems)
                {
                    if (!item.Products.Contains(this))
                    {
                        item.Products.Add(this);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (Category item in e.OldItems)
                {
                    if (item.Products.Contains(this))
                    {
                        item.Products.Remove(this);
                    }
                }
            }
        }
    
        /// <summary>
        /// Same one-to-many rule as the other list handlers, applied to
        /// Products_DCResourcePackages.Product.
        /// </summary>
        private void FixupDCResourcePackages(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Products_DCResourcePackages item in e.NewItems)
                {
                    item.Product = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (Products_DCResourcePackages item in e.OldItems)
                {
                    if (ReferenceEquals(item.Product, this))
                    {
                        item.Product = null;
                    }
                }
            }
        }
    
        /// <summary>
        /// Trace with ProductAttribute: a.Product = p stores p and calls a.FixupProduct, which adds
        /// a to p.ProductAttributes. When the list raises CollectionChanged for that Add, this
        /// handler assigns a.Product = p again, and ProductAttribute's ReferenceEquals guard makes
        /// that assignment a no-op, so the round trip ends.
        /// </summary>
        private void FixupProductAttributes(object sender, global::System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ProductAttribute item in e.NewItems)
                {
                    item.Product = this;
                }
            }

            if (e.OldItems != null)
            {
                foreach (ProductAttribute item in e.OldItems)
                {
                    if (ReferenceEquals(item.Product, this))
                    {
                        item.Product = null;
                    }
                }
            }
        }

        #endregion

        #region Change Notification

        /// <summary>
        /// Raised by OnPropertyChanging before a value changes, including the first lazy read of a
        /// collection property.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        protected void OnPropertyChanging(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            var handler = PropertyChanging;
            if (handler != null)
            {
                handler(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raised after the new value is stored. Market and Seller never raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Same local-copy pattern as OnPropertyChanging.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }

}
